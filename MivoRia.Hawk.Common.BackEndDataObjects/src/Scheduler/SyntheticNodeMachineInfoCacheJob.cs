using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// The schedule server's cache of the synthetic-node machines (configuration and recent health
    /// data by machine name), queried by the node-health job of other servers under the monitor
    /// name "synthetic-node-machine-info" ("fmt=json" returns the list as JSON).
    /// </summary>
    public class SyntheticNodeMachineInfoCacheJob : Job, IMonitorQuery
    {
        public const string ClassName = "SyntheticNodeMachineInfoCacheJob";
        public const string MonitorNameFixed = "synthetic-node-machine-info";

        private static readonly object _lockInstance = new object();
        private static SyntheticNodeMachineInfoCacheJob _instance;

        /// <summary>
        /// Machine names compare case-insensitively.
        /// </summary>
        private readonly ConcurrentDictionary<string, SyntheticNodeMachineInfo> _dictionaryMachineInfo = new ConcurrentDictionary<string, SyntheticNodeMachineInfo>(StringComparer.OrdinalIgnoreCase);

        public static SyntheticNodeMachineInfoCacheJob Instance => _instance;

        public string MonitorName => MonitorNameFixed;

        public string MonitorDescription => "Displays the synthetic-node machines with their configuration and most recent health data; use 'fmt=json' for JSON, 'lb' (minutes) to limit the look-back.";

        public int Count => _dictionaryMachineInfo.Count;

        public static SyntheticNodeMachineInfoCacheJob Init()
        {
            lock (_lockInstance)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new SyntheticNodeMachineInfoCacheJob();
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// The query URL asking a schedule server (url ends with the query's "parameters=") for the
        /// machines seen in the last maxLookbackMinutes, as JSON.
        /// </summary>
        public static string GetJsonMachineHealthUrl(string url, DateTime utcNow, int maxLookbackMinutes, AvailableDateAggregationType dateAggregationType)
        {
            // All options travel as one '|'-joined value that is URL-encoded after "parameters=".
            // With lookback 10 and aggregation 1, the value starts "fmt=json|lb=10|da=1|now=" and
            // is encoded as "fmt%3djson%7clb%3d10…".
            string parameters = string.Format(CultureInfo.InvariantCulture, "fmt=json|lb={0}|da={1}|now={2}", maxLookbackMinutes, (int)dateAggregationType, DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.Timestamp));
            return url + HttpUtility.UrlEncode(parameters);
        }

        /// <summary>
        /// Keeps the newer record of a machine.
        /// </summary>
        public void AddOrUpdate(SyntheticNodeMachineInfo info)
        {
            // A null record or one with no machine name is ignored.
            if (string.IsNullOrEmpty(info?.MachineName))
                return;
            // A tie goes to the incoming record; an older record never replaces a newer one.
            _dictionaryMachineInfo.AddOrUpdate(info.MachineName, info, (_, old) => old.LastChangeDateUtc <= info.LastChangeDateUtc ? info : old);
        }

        public SyntheticNodeMachineInfo this[string machineName] => machineName != null && _dictionaryMachineInfo.TryGetValue(machineName, out var info) ? info : null;

        public string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord("Count-Machines", Count);
            return writer.ToString();
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            DateTime minChangeDateUtc = DateTime.MinValue;
            // Without a parseable 'lb', every machine is returned. Otherwise the look-back counts
            // from this server's clock: lb=15 keeps machines changed in the last 15 minutes.
            if (parameters != null && parameters.TryGetValue("lb", out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int lookbackMinutes))
                minChangeDateUtc = DateTime.UtcNow.AddMinutes(-lookbackMinutes);
            List<SyntheticNodeMachineInfo> list = _dictionaryMachineInfo.Values.Where(info => info.LastChangeDateUtc >= minChangeDateUtc).OrderBy(info => info.MachineName, StringComparer.OrdinalIgnoreCase).ToList();
            if (parameters != null && parameters.TryGetValue("fmt", out value) && string.Equals(value, "json", StringComparison.OrdinalIgnoreCase))
                return JsonObject.ConvertListToJsonObject(list).ToString();
            // Any format other than fmt=json gets HTML.
            return MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, list, -1);
        }

        public override bool DoWork()
        {
            // Nothing runs periodically; the cache fills only through AddOrUpdate.
            return true;
        }
    }
}
