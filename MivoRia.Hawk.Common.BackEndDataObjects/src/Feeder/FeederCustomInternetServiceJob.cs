using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeds the divisions' custom internet services with their details; per division it builds
    /// (on first use after each read) the lookup group of that division's active services.
    /// </summary>
    public class FeederCustomInternetServiceJob : DictionaryDeltaFullFeederJob<int, FeederCustomInternetService>
    {
        public const string ClassName = "FeederCustomInternetServiceJob";
        private const string FeederJobType = "CustomInternetService";
        private const string FeederFileName = "feeder_custom_internet_service.dat.gz";

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly object _lockInstance = new object();
        private static FeederCustomInternetServiceJob _instance;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// Groups are built lazily per division. After each successful read the whole dictionary is
        /// replaced rather than cleared.
        /// </summary>
        private ConcurrentDictionary<int, InternetServiceDetailsLookupGroup> _dictionaryLookupGroupByDivision = new ConcurrentDictionary<int, InternetServiceDetailsLookupGroup>();

        protected FeederCustomInternetServiceJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        public static FeederCustomInternetServiceJob Instance => _instance;

        public override string MonitorName => "custom-internet-service";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", FeederJobType);

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached custom-internet-service feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static FeederCustomInternetServiceJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockInstance)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new FeederCustomInternetServiceJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// The lookup tables of the division's active custom services (as system entries of that
        /// division); null while nothing is loaded.
        /// </summary>
        public InternetServiceDetailsLookupGroup FindInternetServiceDetailsLookupGroupByDivision(int divisionId)
        {
            // Nothing is built or cached before data is loaded, so a group built from an empty
            // dictionary is never kept.
            if (!HasDataLoaded)
                return null;
            // Under concurrent calls GetOrAdd may run the factory more than once for the same
            // division, but only one result is kept.
            return _dictionaryLookupGroupByDivision.GetOrAdd(divisionId, id =>
            {
                var lookupGroup = new InternetServiceDetailsLookupGroup(true);
                // A null values list is treated as empty, which gives an empty group.
                foreach (FeederCustomInternetService service in GetDictionaryValuesList() ?? new List<FeederCustomInternetService>())
                {
                    if (service.IsActive && service.DivisionId == id)
                        FeederInternetServiceJob.UpdateDetailsLookup(lookupGroup, service.Id, service.ListDetails, true, null);
                }
                return lookupGroup;
            });
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederCustomInternetService> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Drops the groups built from the previous test dictionary.
            _dictionaryLookupGroupByDivision = new ConcurrentDictionary<int, InternetServiceDetailsLookupGroup>();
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

        protected override bool DoWorkReading()
        {
            bool result = base.DoWorkReading();
            // Only a successful read discards the cached groups.
            if (result)
                _dictionaryLookupGroupByDivision = new ConcurrentDictionary<int, InternetServiceDetailsLookupGroup>();
            return result;
        }

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        /// <summary>
        /// Always feeds the active custom services with their details (the table is small).
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log, "(" + (CurrentIsDelta ? "delta" : "full") + ")");
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            // Delta feeds also query every active service, so each feed carries the full active
            // set. Inactive services are never fed.
            List<CustomInternetService> services = context.CustomInternetService.Where(s => s.StatusTypeId == (byte)AvailableStatusType.Active).ToList();
            List<int> ids = services.Select(s => s.Id).ToList();
            // Details for all services come from one query filtered by the id list and are then
            // grouped by service id.
            ILookup<int, InternetServiceDetails> details = context.InternetServiceDetails
                .Where(d => d.CustomInternetServiceId != null && ids.Contains(d.CustomInternetServiceId.Value))
                .ToList()
                .ToLookup(d => d.CustomInternetServiceId.Value);
            foreach (CustomInternetService record in services)
            {
                var service = new FeederCustomInternetService(record);
                // A lookup yields an empty sequence for an id without details, which leaves
                // ListDetails null.
                foreach (InternetServiceDetails item in details[record.Id])
                    service.AddServiceDetails(item);
                Add(service);
            }
            timer.Counter = CountList;
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederCustomInternetService value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }
    }
}
