/*
 * Loads agent monitor error records from the Hawk database into a dictionary keyed by ushort,
 * writes them to a gzip feeder file and sends that file to other servers. Processes that read the
 * file rebuild two lookup tables from the dictionary. The same happens after a write that loaded
 * new records, when the dictionary is in use. Find resolves an error by monitor type plus either
 * its upper-cased name or its error code, using whichever tables were last published. Init must be
 * called exactly once per process, and a second call throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data.EF;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederAgentMonitorErrorJob : DictionaryFeederJob<ushort, FeederAgentMonitorError>
    {
        #region Constants

        public const string ClassName = "FeederAgentMonitorErrorJob";

        private const string FeederFileName = "feeder_agent_monitor_error.dat.gz";

        /// <summary>
        /// The single placeholder {0} appears three times and is filled with "AgentMonitorError",
        /// formatted with the invariant culture.
        /// </summary>
        private static readonly string MonitorDescriptionStatic = string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                                                                                                               " via the parameter 'id', provided that the process is not a feeder process.\n" +
                                                                                                               "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
                                                                                                               "provided the class type possesses an 'IName' interface.\n" +
                                                                                                               "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "AgentMonitorError");

        #endregion

        #region Public Methods & Properties

        public static FeederAgentMonitorErrorJob Instance { get; private set; }

        public override string MonitorName => "agent-monitor-error";

        public override string MonitorDescription => MonitorDescriptionStatic;

        #endregion

        #region Private Members

        /// <summary>
        /// Static lock that guards creation of the singleton in Init, so two threads cannot both
        /// create and register an instance.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Cleared at the start of each write and set by DoWorkWritingQuery when it loads records,
        /// so the lookup tables are rebuilt only when that run loaded data.
        /// </summary>
        private bool _hasNewDataToWrite;

        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Lookup by monitor type and upper-cased name, and below it by monitor type and error
        /// code. Each table stays null until data exists, and is swapped whole rather than edited
        /// in place.
        /// </summary>
        private Dictionary<ValueTuple<AvailableMonitorType, string>, FeederAgentMonitorError> _dictionaryMonitorErrorStrings;
        private Dictionary<ValueTuple<AvailableMonitorType, ushort>, FeederAgentMonitorError> _dictionaryMonitorErrorCodes;

        #endregion


        #region Constructor & Init

        protected FeederAgentMonitorErrorJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // One day, which is 86400 seconds.
            RunFrequencySec = (int)TimeSpan.FromDays(1.0).TotalSeconds;  // day
        }

        public static FeederAgentMonitorErrorJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the instance and registers it with MonitorQuerySingleton so it can be queried as
        /// a monitor; if Instance is already set, it throws SingletonAlreadyInitializedException
        /// instead.
        /// </summary>
        public static FeederAgentMonitorErrorJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (Instance == default)
                {
                    Instance = new FeederAgentMonitorErrorJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(Instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return Instance;
        }

        #endregion

        #region Public Methods

        public override void SetDictionaryForUnitTest(Dictionary<ushort, FeederAgentMonitorError> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Injecting a dictionary bypasses reading, so the lookup tables are rebuilt here;
            // otherwise Find would keep answering from stale tables.
            UpdateErrorsDictionary();
        }

        /// <summary>
        /// Returns default for a null or empty string, or when no tables have been published yet.
        /// Upper-casing the input matches the keys built in UpdateErrorsDictionary, so "timeout"
        /// and "TIMEOUT" find the same item.
        /// </summary>
        public FeederAgentMonitorError Find(AvailableMonitorType monitorType, string errorString)
        {
            FeederAgentMonitorError result = default;
            if (! string.IsNullOrEmpty(errorString))
            {
                Dictionary<ValueTuple<AvailableMonitorType, string>, FeederAgentMonitorError> dictionaryMonitorErrorStrings = null;
                // Copies the field into a local once, so the lookup uses a single table even if
                // UpdateErrorsDictionary swaps it concurrently.
                Interlocked.Exchange(ref dictionaryMonitorErrorStrings, _dictionaryMonitorErrorStrings);
                dictionaryMonitorErrorStrings?.TryGetValue(new ValueTuple<AvailableMonitorType, string>(monitorType, errorString.ToUpperInvariant()), out result);
            }
            return result;
        }

        /// <summary>
        /// Same snapshot-and-lookup as the string overload, keyed by error code; returns default
        /// when the pair is absent.
        /// </summary>
        public FeederAgentMonitorError Find(AvailableMonitorType monitorType, ushort errorCode)
        {
            FeederAgentMonitorError result = default;
            Dictionary<ValueTuple<AvailableMonitorType, ushort>, FeederAgentMonitorError> dictionaryMonitorErrorCodes = null;
            Interlocked.Exchange(ref dictionaryMonitorErrorCodes, _dictionaryMonitorErrorCodes);
            dictionaryMonitorErrorCodes?.TryGetValue(new ValueTuple<AvailableMonitorType, ushort>(monitorType, errorCode), out result);
            return result;
        }

        #endregion

        #region Protected Methods

        protected override void Initialize()
        {
            // Captured before base initialization for later use by DoWorkWriting, which tolerates
            // it being null.
            _feederMachineJob = FeederMachineJob.Instance; // get singleton
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(1);
        }

        protected override bool DoWorkWriting()
        {
            // If validation against the machine job fails, nothing is written and the run reports
            // false.
            if (! MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            _hasNewDataToWrite = false;

            var result = base.DoWorkWriting();

            if (result && _feederMachineJob != null)
            {
                // The file is sent to the other servers only after a successful write.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            // Rebuilding is skipped when no records were loaded, or when this process does not
            // keep the dictionary.
            if (result && _hasNewDataToWrite && UseConnectionWithDictionary)
                UpdateErrorsDictionary();

            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            var loggerTimer = new LoggerTimer(Log);

            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var agentMonitorErrors = hawkDataContext.AgentMonitorError;
            // Records load only on a full-feed cycle, or when the dictionary is used and still
            // empty. Otherwise nothing is added and _hasNewDataToWrite stays false.
            if (IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0))
            {
                var query = agentMonitorErrors.Select(c => c);
                foreach (var record in query)
                {
                    var item = new FeederAgentMonitorError(record);
                    Add(item);
                }
                // Logs the number of list entries after loading.
                loggerTimer.Counter = CountList;
                _hasNewDataToWrite = true;
            }

            loggerTimer.Stop();
        }

        protected override bool DoWorkReading()
        {
            var result = base.DoWorkReading();
            if (result)
                UpdateErrorsDictionary();
            return result;
        }

        protected override object GetMonitorItem(long id)
        {
            // The monitor id is narrowed to the dictionary's ushort key type.
            return this[(ushort)id];
        }

        /// <summary>
        /// Adds an "Error-Type" column header to the monitor HTML table;
        /// GetMonitorContentAdditionalContent below supplies the matching cell for each item.
        /// </summary>
        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return HtmlUtility.Th("Error-Type");
        }

        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederAgentMonitorError item)
        {
            return HtmlUtility.Td(item.ErrorType);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds both lookup tables from the main dictionary while holding its lock, so the
        /// snapshot matches a single state of the dictionary.
        /// </summary>
        private void UpdateErrorsDictionary()
        {
            var loggerTimer = new LoggerTimer(Log);

            lock (_lockDictionary)
            {
                // A null or empty dictionary leaves both tables null, so every Find returns
                // default.
                var countDictionary = _dictionary?.Count ?? 0;

                Dictionary<ValueTuple<AvailableMonitorType, string>, FeederAgentMonitorError> dictionaryMonitorErrorStrings = null;
                Dictionary<ValueTuple<AvailableMonitorType, ushort>, FeederAgentMonitorError> dictionaryMonitorErrorCodes = null;

                if (0 < countDictionary)
                {
                    dictionaryMonitorErrorStrings = new Dictionary<ValueTuple<AvailableMonitorType, string>, FeederAgentMonitorError>(countDictionary);
                    dictionaryMonitorErrorCodes = new Dictionary<ValueTuple<AvailableMonitorType, ushort>, FeederAgentMonitorError>(countDictionary);

                    foreach (var pair in _dictionary)
                    {
                        var item = pair.Value;
                        var monitorType = item.MonitorType;
                        // Keys that collide overwrite each other, and the last one enumerated
                        // wins. For example, names "Timeout" and "TIMEOUT" with the same monitor
                        // type share one key, as do two items with equal type and code.
                        dictionaryMonitorErrorStrings[new ValueTuple<AvailableMonitorType, string>(monitorType, item.Name.ToUpperInvariant())] = item;
                        dictionaryMonitorErrorCodes[new ValueTuple<AvailableMonitorType, ushort>(monitorType, item.ErrorCode)] = item;
                    }

                    loggerTimer.Counter = countDictionary;
                }

                // The tables are assigned only after they are fully built, so concurrent Find
                // calls see either the old tables or the complete new ones.
                _dictionaryMonitorErrorStrings = dictionaryMonitorErrorStrings;
                _dictionaryMonitorErrorCodes = dictionaryMonitorErrorCodes;
            }

            loggerTimer.Stop();
        }

        #endregion
    }
}
