/*
 * Loads agent-monitor error rows from the database into a keyed collection, writes them as a
 * compressed feeder file, sends that file to partition updater servers, and keeps two lookup
 * indexes that find an error by monitor type plus either its name or its code. Init creates the
 * single instance under a lock and registers it with the monitor query registry, and any later
 * call throws. After a successful write that loaded new rows, or after a successful read, the
 * indexes are rebuilt from the current dictionary. Find copies the index reference into a local
 * first, so each lookup uses one whole index, old or new.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederAgentMonitorErrorJob : DictionaryFeederJob<ushort, FeederAgentMonitorError>
    {
        /// <summary>
        /// Passed as the message argument when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederAgentMonitorErrorJob";

        private const string FeederFileName = "feeder_agent_monitor_error.dat.gz";
        /// <summary>
        /// {0} is filled with the name AgentMonitorError, so the text names that type in both
        /// places.
        /// </summary>
        private static readonly string MonitorDescriptionStatic = string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                                                                                                               " via the parameter 'id', provided that the process is not a feeder process.\n" +
                                                                                                               "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                                                                                                               "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", nameof(AgentMonitorError));

        /// <summary>
        /// Guards only singleton creation in Init; the index rebuild locks _lockDictionary instead.
        /// </summary>
        private static object _lockObject = new object();

        #region object 

        public static FeederAgentMonitorErrorJob Instance
        {
            get;
            private set;
        }

        public override string MonitorName => "agent-monitor-error";

        public override string MonitorDescription => MonitorDescriptionStatic;

        #endregion

        #region Constructor

        protected FeederAgentMonitorErrorJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // 86400 seconds, so the job is scheduled once a day.
            RunFrequencySec = 86400;
        }

        public static FeederAgentMonitorErrorJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creation and registration happen inside the lock, so two racing callers cannot both
        /// build an instance; the loser gets SingletonAlreadyInitializedException rather than the
        /// existing instance.
        /// </summary>
        public static FeederAgentMonitorErrorJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (Instance == null)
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

        #region Virtual & 1 level 

        public override void SetDictionaryForUnitTest(Dictionary<ushort, FeederAgentMonitorError> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            // Rebuilds the name and code indexes so Find works against the injected test data.
            UpdateErrorsDictionary();
        }

        #endregion

        #region Protected & Internal & 2 level

        protected override void Initialize()
        {
            // Stored before base initialisation; DoWorkWriting validates this reference and skips
            // sending the file when it is null.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // File header at version 1.
            return new BaseFileHeader(1);
        }

        protected override bool DoWorkWriting()
        {
            // A failed validation stops the pass before any flag is reset or file written.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // Cleared before the base write so that afterwards it is true only if the query step
            // loaded rows during this pass.
            _hasNewDataToWrite = false;
            var doWorkWritingResult = base.DoWorkWriting();

            if (doWorkWritingResult && _feederMachineJob != null)
            {
                // Send to partition writer
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            // Update errors dictionary (only if have written any variants - i.e. some changes - for the previous step)
            if (doWorkWritingResult && _hasNewDataToWrite && UseConnectionWithDictionary)
            {
                 // Needs all three: a successful write, rows loaded in this pass, and the
                 // dictionary-backed connection mode.
                 UpdateErrorsDictionary();
            }

            return doWorkWritingResult;
        }

        protected override void DoWorkWritingQuery()
        {
            var loggerTimer = new LoggerTimer(Log);

            var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);
            // Rows are read only when the condition below holds; otherwise nothing is added and
            // the flag stays false.
            var rows = dataContext.AgentMonitorError;
            // Add Element(s) to List
            if (IsTimeToDoFullFeed() || (UseConnectionWithDictionary && CountDictionary == 0))
            {
                var localResult = rows.Select(c => c);
                foreach (var row in localResult)
                {
                    var feederAgentMonitorError = new FeederAgentMonitorError(row);
                    Add(feederAgentMonitorError);
                }

                // Logs the total list size after the additions, not just the rows added here.
                loggerTimer.Counter = CountList;
                _hasNewDataToWrite = true;
            }

            loggerTimer.Stop();
        }

        protected override bool DoWorkReading()
        {
            var doWorkReadingResult = base.DoWorkReading();
            if (doWorkReadingResult)
            {
                // The indexes are rebuilt only when the base read reports success, so a failed
                // read keeps the previous indexes.
                UpdateErrorsDictionary();
            }

            return doWorkReadingResult;
        }

        protected override object GetMonitorItem(long id)
        {
            // The long id is cast to ushort; in an unchecked context 65537 becomes 1.
            return this[(ushort)id];
        }

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return HtmlUtility.Th("Error-Type");
        }

        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederAgentMonitorError item)
        {
            return HtmlUtility.Td(item.ErrorType);
        }

        #endregion

        #region Public 

        /// <summary>
        /// The key is the upper-cased string, matching how names are stored, so the lookup ignores
        /// case; "timeout" finds an entry stored from "Timeout". A null or empty string, or indexes
        /// not yet built, gives null.
        /// </summary>
        public FeederAgentMonitorError Find(AvailableMonitorType monitorType, string errorString)
        {
            FeederAgentMonitorError result = null;
            if (!string.IsNullOrEmpty(errorString))
            {
                var localDictionaryMonitorErrorStrings = _dictionaryMonitorErrorStrings;
                localDictionaryMonitorErrorStrings?.TryGetValue((monitorType, errorString.ToUpperInvariant()), out result);
            }

            return result;
        }

        /// <summary>
        /// Gives null when no index has been built yet or no error has this monitor type and code.
        /// </summary>
        public FeederAgentMonitorError Find(AvailableMonitorType monitorType, ushort errorCode)
        {
            FeederAgentMonitorError result = null;
            var localDictionaryMonitorErrorCodes = _dictionaryMonitorErrorCodes;
            localDictionaryMonitorErrorCodes?.TryGetValue((monitorType, errorCode), out result);

            return result;
        }

        #endregion

        #region Private 

        /// <summary>
        /// Builds fresh indexes from the dictionary while holding _lockDictionary, then swaps them
        /// in as whole objects. When two items share a key, such as the same monitor type with
        /// names "Timeout" and "TIMEOUT", the one enumerated later overwrites the earlier. An empty
        /// or null dictionary sets both indexes to null, so every Find returns null.
        /// </summary>
        private void UpdateErrorsDictionary()
        {
            var loggerTimer = new LoggerTimer(Log);

            lock (_lockDictionary)
            {
                var count = _dictionary?.Count ?? 0;
                Dictionary<(AvailableMonitorType monitorType, string monitorString), FeederAgentMonitorError>
                    localDictionaryMonitorErrorStrings = null;
                Dictionary<(AvailableMonitorType monitorType, ushort monitorErrorCode), FeederAgentMonitorError>
                    localDictionaryMonitorErrorCodes = null;

                if (0 < count)
                {
                    // Sized to the item count because each item adds at most one entry to each
                    // index.
                    localDictionaryMonitorErrorStrings = new Dictionary<(AvailableMonitorType monitorType, string monitorString), FeederAgentMonitorError>(count);
                    localDictionaryMonitorErrorCodes = new Dictionary<(AvailableMonitorType monitorType, ushort monitorErrorCode), FeederAgentMonitorError>(count);
                    foreach (var item in _dictionary)
                    {
                        var feederAgentMonitorError = item.Value;
                        var monitorType = feederAgentMonitorError.MonitorType;
                        localDictionaryMonitorErrorStrings[(monitorType, feederAgentMonitorError.Name.ToUpperInvariant())] = feederAgentMonitorError;
                        localDictionaryMonitorErrorCodes[(monitorType, feederAgentMonitorError.ErrorCode)] = feederAgentMonitorError;
                    }

                    loggerTimer.Counter = count;
                }

                // Assigned only after both are fully filled, so a concurrent Find never sees a
                // half-built index.
                _dictionaryMonitorErrorStrings = localDictionaryMonitorErrorStrings;
                _dictionaryMonitorErrorCodes = localDictionaryMonitorErrorCodes;
            }

            loggerTimer.Stop();
        }

        #endregion

        #region Fields

        private bool _hasNewDataToWrite;
        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Keys hold names upper-cased with the invariant culture.
        /// </summary>
        private Dictionary<(AvailableMonitorType monitorType, string monitorString), FeederAgentMonitorError> _dictionaryMonitorErrorStrings;
        private Dictionary<(AvailableMonitorType monitorType, ushort monitorErrorCode), FeederAgentMonitorError> _dictionaryMonitorErrorCodes;

        #endregion
    }
}
