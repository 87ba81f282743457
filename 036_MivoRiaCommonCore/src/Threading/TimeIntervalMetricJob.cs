using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// Process-wide collector of TimeIntervalMetric counters: one TimeIntervalMetricContainerList per cause
    /// name, each aggregated by minute/hour/day/month. Created by Init, reached through Instance.
    /// </summary>
    public class TimeIntervalMetricJob : Job
    {
        public const int MaxIds = 1000;
        public const int MaxHours = 48;
        public const int MaxDays = 62;
        public const int MaxMonths = 24;

        private const string ParameterCollectMinuteData = "TimeIntervalMetricCollectMinuteData";
        private static readonly object LockInstance = new object();
        private static bool _collectMinuteData;

        private readonly Dictionary<string, TimeIntervalMetricContainerList> _metrics = new Dictionary<string, TimeIntervalMetricContainerList>();
        private readonly Dictionary<string, string> _descriptions = new Dictionary<string, string>();

        public static TimeIntervalMetricJob Instance { get; private set; }

        public string MonitorName { get; set; } = "time-interval-metrics";

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters?.Add(new ConfigParameter(ParameterCollectMinuteData, "Also collects the time interval metrics by minute.", false));
        }

        /// <summary>
        /// Creates the single instance (once) and returns it; the caller starts it (or adds it to a job pool).
        /// </summary>
        public static TimeIntervalMetricJob Init(ILogger log = null)
        {
            lock (LockInstance)
            {
                if (null == Instance)
                {
                    Instance = new TimeIntervalMetricJob { Log = log, Name = nameof(TimeIntervalMetricJob), RunFrequencySec = 60 };
                    var value = ConfigParameterContainerSingleton.Parameters?[ParameterCollectMinuteData];
                    _collectMinuteData = null != value && value.ValueBool;
                }
                else if (null != log && null == Instance.Log)
                {
                    Instance.Log = log;
                }
                return Instance;
            }
        }

        public ICollection<string> MetricNames
        {
            get { lock (_metrics) { return _metrics.Keys.ToList(); } }
        }

        public TimeIntervalMetricContainerList GetMetric(string causeName)
        {
            lock (_metrics)
            {
                _metrics.TryGetValue(causeName, out var list);
                return list;
            }
        }

        public string GetDescription(string causeName)
        {
            lock (_metrics)
            {
                _descriptions.TryGetValue(causeName, out var description);
                return description;
            }
        }

        /// <summary>
        /// Counts one success or failure of causeName for id at collectedDateTime; value is averaged over the interval.
        /// </summary>
        public void AddMetric(string causeName, DateTime collectedDateTime, long id, bool boolSuccess, long value = 0,
            bool consoleOutput = false, string path = null, string pathType = null, string description = null)
        {
            if (string.IsNullOrEmpty(causeName))
            {
                throw new ArgumentNullException(nameof(causeName));
            }
            TimeIntervalMetricContainerList list;
            lock (_metrics)
            {
                if (!_metrics.TryGetValue(causeName, out list))
                {
                    list = new TimeIntervalMetricContainerList();
                    _metrics[causeName] = list;
                }
                if (null != description)
                {
                    _descriptions[causeName] = description;
                }
            }
            list.AddMetric(collectedDateTime.Kind == DateTimeKind.Local ? collectedDateTime.ToUniversalTime() : collectedDateTime,
                id, boolSuccess, value, _collectMinuteData, null);
            if (consoleOutput)
            {
                Console.WriteLine("{0:u} {1} id={2} success={3} value={4}{5}", collectedDateTime, causeName, id, boolSuccess, value,
                    null != path ? " " + (pathType ?? "path") + "=" + path : string.Empty);
            }
        }

        /// <summary>
        /// A sampled gauge (e.g. a pool size once a minute): the value is kept as the interval's average.
        /// </summary>
        public void AddMetric(string causeName, DateTime collectedDateTime, long intervalSeconds, bool averageOverInterval, double value,
            bool consoleOutput, string path, string pathType, string description)
        {
            AddMetric(causeName, collectedDateTime, intervalSeconds, averageOverInterval, (long)Math.Round(value), consoleOutput, path, pathType, description);
        }

        /// <summary>
        /// Counts one success or failure of causeName at now with value (isPerSec: the value is already a rate; it is stored as given).
        /// </summary>
        public void AddMetric(string causeName, DateTime now, bool isPerSec, bool isSuccess, long value, string description = null)
        {
            AddMetric(causeName, now, 0, isSuccess, value, description: description);
        }

        /// <summary>
        /// The current and previous hour of the metrics named in keys (the value: skip copying non-aggregated metrics),
        /// or null when none of them has data.
        /// </summary>
        public HourlyData GetMostRecentHourlyData(IDictionary<string, bool> keys)
        {
            var utcNowHour = DateTimeUtility.TruncateToHour(DateTime.UtcNow);
            var result = new HourlyData();
            foreach (var key in keys)
            {
                var copy = GetMetric(key.Key)?.GetMostRecentHourlyData(utcNowHour, key.Value);
                if (null != copy)
                {
                    result.Metrics[key.Key] = copy;
                }
            }
            return 0 < result.Metrics.Count ? result : null;
        }

        /// <summary>
        /// Hourly metrics by name, written as a JSON dictionary of the metric lists.
        /// </summary>
        public class HourlyData : IJsonWriter
        {
            public Dictionary<string, TimeIntervalMetricContainerList> Metrics { get; } = new Dictionary<string, TimeIntervalMetricContainerList>();

            public void Write(out JsonObject writer)
            {
                var dictionary = new Dictionary<string, JsonObject>(Metrics.Count);
                foreach (var metric in Metrics)
                {
                    metric.Value.Write(out var json);
                    dictionary[metric.Key] = json;
                }
                writer = new JsonObject(dictionary);
            }
        }

        /// <summary>
        /// Counts one success of causeName whose value is count.
        /// </summary>
        public void AddMetric(string causeName, DateTime collectedDateTime, long count, string description)
        {
            AddMetric(causeName, collectedDateTime, 0, true, count, false, null, null, description);
        }

        public override bool DoWork()
        {
            return true;
        }
    }
}
