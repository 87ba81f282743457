/*
 * Exact-key lookup: each key maps to its stored (service id, reference id) pairs and is found with
 * a single dictionary probe. The group uses it for ASNs, host names and is-down names. It can also
 * render the system entries as a monitor table whose key column is labelled by keyName.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceDetailsLookup<K> : InternetServiceDetailsLookupAbstract<K, int, K> {
    public void AppendMonitorContent(HtmlWriter writer, string keyName, int maxItemsToShow) {
        if (CountSystem == 0)
            return;

        var job = FeederInternetServiceJob.Instance;
        writer.Table().Tr().Th(keyName).Th("Service-Ids").TrEnd();
        // Only the first maxItemsToShow keys in enumeration order are shown, each with all of its
        // service ids as monitor links.
        foreach (var match in (IEnumerable<KeyValuePair<K, List<(int serviceId, int referenceId)>>>)_systemDictionary.Take(maxItemsToShow)) 
            writer.Tr().Td(match.Key).Td(string.Join(",", match.Value.Select(id => MonitorQuerySingleton.GetMonitorAnchor(job, id.serviceId, DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId))))).TrEnd();        
                 
        writer.TableEnd();
    }

    protected override IEnumerable<(int serviceId, int referenceId)> LookupServices(Dictionary<K, List<(int, int referenceId)>> dictionary, K lookup) {
        List<(int, int referenceId)> services = null;
        // On a miss or a null dictionary, services stays null, so the method returns null rather
        // than an empty sequence and callers must handle null.
        dictionary?.TryGetValue(lookup, out services);
        return services;
    }
}
