/*
 * Maps URL patterns to (service id, reference id) pairs. Each key is a tuple of a string, optional
 * flags held as an int and a Regex, and is tested against a URL through
 * RegularExpressionUtility.IsMatch. A lookup scans every key and yields the pairs of each key that
 * matches. Keys are compared by the tuple's text form. The monitor table shows each key as
 * string-flags-pattern.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceDetailsUrlRegexLookup : InternetServiceDetailsLookupAbstract<ValueTuple<string, int?, Regex>, int, string> {
    public void AppendMonitorContent(HtmlWriter writer, int maxItemsToShow) {
        if (CountSystem == 0)
            return;

        var job = FeederInternetServiceJob.Instance;
        writer.Table().Tr().Th("Host").Th("Service-Ids").TrEnd();
        // Casting Item2 to the nullable RegexFlags makes interpolation print the enum name instead
        // of a number, and a null prints as empty text.
        foreach (var match in (IEnumerable<KeyValuePair<(string,int?,Regex), List<(int serviceId,int referenceId)>>>)_systemDictionary.Take(maxItemsToShow))
            writer.Tr().Td($"{match.Key.Item1}-{(RegularExpressionUtility.RegexFlags?)match.Key.Item2}-{match.Key.Item3}").Td(string.Join(",", match.Value.Select(id => MonitorQuerySingleton.GetMonitorAnchor(job, id.serviceId, DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId))))).TrEnd();
        writer.TableEnd();
    }

    protected override Dictionary<ValueTuple<string, int?, Regex>, List<(int, int referenceId)>> CreateDictionary() {
        return new Dictionary<(string, int?, Regex), List<(int, int)>>(UrlRegexComparer.Instance);
    }

    protected override IEnumerable<(int serviceId, int referenceId)> LookupServices(Dictionary<(string, int?, Regex), List<(int, int referenceId)>> dictionary, string url) {
        if (dictionary != null) {
            foreach (var keyValue in dictionary) {
                var key = keyValue.Key;
                // The URL, the regex, the string and the flags are passed to IsMatch in that
                // order.
                if (!RegularExpressionUtility.IsMatch(url, key.Item3, key.Item1, key.Item2))
                    continue;
                foreach (var value in keyValue.Value)
                    yield return value;
            }
        }
    }

    public class UrlRegexComparer : IEqualityComparer<(string, int?, Regex)> {
        public static readonly UrlRegexComparer Instance = new();

        public bool Equals((string, int?, Regex) x, (string, int?, Regex) y) {
            // ValueTuple.ToString prints each item, and Regex prints as its pattern. For example,
            // ("x", 1, new Regex("a.b")) becomes "(x, 1, a.b)", so keys are equal when all three
            // items print the same.
            return string.Equals(x.ToString(), y.ToString());
        }


        public int GetHashCode((string, int?, Regex) obj) {
            return obj.ToString().GetHashCode();
        }
    }
}
