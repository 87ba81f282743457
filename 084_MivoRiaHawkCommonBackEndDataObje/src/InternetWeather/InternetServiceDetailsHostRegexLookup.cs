/*
 * Maps host regular expressions to lists of (service id, reference id) pairs. A host lookup tests
 * every stored pattern in turn and yields the pairs of each pattern that matches, so one host can
 * hit several entries. Keys are compared by pattern text, so separately built Regex objects with
 * the same pattern share one entry. AppendMonitorContent renders at most maxItemsToShow system
 * entries as an HTML table, with a monitor link per service id.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceDetailsHostRegexLookup : InternetServiceDetailsLookupAbstract<Regex, int, string> {
    public void AppendMonitorContent(HtmlWriter writer, int maxItemsToShow) {
        if (CountSystem == 0)
            return;

        var job = FeederInternetServiceJob.Instance;
        writer.Table().Tr().Th("Host").Th("Service-Ids").TrEnd();
        // Take keeps the first entries in the dictionary's enumeration order. The cast only
        // restores the tuple element names used in the lambda.
        foreach (var match in (IEnumerable<KeyValuePair<Regex, List<(int serviceId, int referenceId)>>>)_systemDictionary.Take(maxItemsToShow))
            writer.Tr().Td(match.Key).Td(string.Join(",", match.Value.Select(id => MonitorQuerySingleton.GetMonitorAnchor(job, id.serviceId, DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId))))).TrEnd();
        writer.TableEnd();
    }

    protected override Dictionary<Regex, List<(int, int referenceId)>> CreateDictionary() {
        return new Dictionary<Regex, List<(int, int)>>(RegexComparer.Instance);
    }

    protected override IEnumerable<(int serviceId, int referenceId)> LookupServices(Dictionary<Regex, List<(int, int referenceId)>> dictionary, string host) {
        if (dictionary != null) {
            // This is a linear scan: every lookup runs IsMatch once per stored pattern, with no
            // early exit after the first match.
            foreach (var keyValue in dictionary) {
                if (!keyValue.Key.IsMatch(host))
                    continue;
                foreach (var value in keyValue.Value)
                    yield return value;
            }
        }
    }

    public class RegexComparer : IEqualityComparer<Regex> {
        public static readonly RegexComparer Instance = new();

        // Compare using the regex pattern
        public bool Equals(Regex x, Regex y) {
            // Regex.ToString returns the pattern only, so two regexes with the same pattern but
            // different RegexOptions count as the same key.
            return string.Equals(x.ToString(), y.ToString());
        }

        public int GetHashCode(Regex obj) {
            return obj.ToString().GetHashCode();
        }
    }
}
