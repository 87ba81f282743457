using System;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeds the internet-weather configuration (which objects take part), always in full: the
    /// table is small.
    /// </summary>
    public class FeederInternetWeatherConfigJob : DictionaryDeltaFullFeederJob<int, FeederInternetWeatherConfig>
    {
        public const string ClassName = "FeederInternetWeatherConfigJob";
        private const string FeederFileName = "feeder_internet_weather_config.dat.gz";
        /// <summary>
        /// Yields the config parameter name "MaxCachedFeederMetricsInternetWeatherConfig".
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", "InternetWeatherConfig");

        private static readonly object _lockInstance = new object();
        private static FeederInternetWeatherConfigJob _instance;
        /// <summary>
        /// Written by the parameter's OnSetValue handler and copied into MaxCachedMetrics only in
        /// Initialize, so a later change reaches the job at its next Initialize.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        protected FeederInternetWeatherConfigJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        public static FeederInternetWeatherConfigJob Instance => _instance;

        public override string MonitorName => "internet-weather-config";

        public override string MonitorDescription => "Displays either the internet-weather configuration totals or a specific entry via the parameter 'id'.";

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached internet-weather-config feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static FeederInternetWeatherConfigJob Init(bool useConnection, bool useConnectionWithDictionary = false)
        {
            // Creation and monitor registration share the lock, so only one instance is ever built
            // and registered; a second Init throws.
            lock (_lockInstance)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new FeederInternetWeatherConfigJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkWriting()
        {
            // When validation fails nothing is written and the run reports false.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            // The file goes to the partition-updater servers only after a successful write; with
            // no FeederMachineJob instance it is written but not sent.
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log);
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            // Only active rows are fed, and as every run is full, a row that stops being active
            // drops out of the next file.
            foreach (InternetWeatherConfig record in context.InternetWeatherConfig.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active))
            {
                Add(new FeederInternetWeatherConfig(record));
            }
            timer.Counter = CountList;
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederInternetWeatherConfig value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long, while the dictionary key is int.
            return this[(int)id];
        }
    }
}
