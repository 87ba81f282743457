/*
 * Builds a compressed feed file of emulated-plus user-agent type records, keyed by short id and
 * read from the Hawk database through Entity Framework. Init creates a single instance and
 * registers it for monitor queries. The run frequency comes from a configuration parameter whose
 * handler updates a static value, which the constructor then copies. On each writing pass the job
 * validates itself against the feeder machine job and writes through the base class. On success it
 * sends the file to several server groups, while the query step reloads every row when a full feed
 * is due.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederEmulatedPlusUserAgentTypeJob : DictionaryFeederJob<short, FeederEmulatedPlusUserAgentType>
    {
        public const string ClassName = "FeederEmulatedPlusUserAgentTypeJob";

        private const string                       FeederFileName = "feeder_emulated_plus_user_agent_type.dat.gz";

        protected static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits
            = new ConfigParameterIntegerLimits(3600, 300, 86400);

        private static          object                     _lockObject                                  = new object();
        /// <summary>
        /// Starts at the limits' default and is overwritten each time the configuration parameter
        /// is set. The constructor copies it only once, so a value set after Init is not applied by
        /// this class.
        /// </summary>
        private static          int                        _feederEmulatedPlusUserAgentTypeJobRunFrequencySec = ParameterRunFreqSecLimits.DefaultInt;

        private const           string                     ParameterRunFreqSec                          = "EmulatedPlusUserAgentTypeRunFreqSec";
        private const           string                     ParameterRunFreqSecDescription
            = "Specifies the frequency of the 'FeederEmulatedPlusUserAgentTypeJob' feeder.";

        private static FeederEmulatedPlusUserAgentTypeJob _instance;

        public static FeederEmulatedPlusUserAgentTypeJob Instance { get { return _instance; } }

        private FeederMachineJob _feederMachineJob;

        public override string MonitorName { get { return "emulated-plus-user-agent-type"; } }

        public override string MonitorDescription
            => string.Format(CultureInfo.InvariantCulture,
                             "Displays either the {0} totals or a specific {0}'s detailed information " +
                             " via the parameter 'id', provided that the process is not a feeder process.\n" +
                             "Alternatively, you can also search by name via the case-insensitive, regular-expression " +
                             "parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                             "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                             "EmulatedPlusUserAgentType");

        /// <summary>
        /// Constructed only through Init. Compression is switched on to match the gzip file name
        /// passed to the base class.
        /// </summary>
        protected FeederEmulatedPlusUserAgentTypeJob(bool useConnection, bool useConnectionWithDictionary) :
            base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed     = true;
            RunFrequencySec  = _feederEmulatedPlusUserAgentTypeJobRunFrequencySec;
        }

        /// <summary>
        /// Call this before Init: the handler only updates the static frequency, and the
        /// constructor reads that value just once.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var paramTriggerFeederBlackDuckRunFreqSec
                = new ConfigParameter(ParameterRunFreqSec,
                                      ParameterRunFreqSecDescription,
                                      ParameterRunFreqSecLimits);

            // The sender is cast back to ConfigParameter so that the handler reads the newly set
            // integer value.
            paramTriggerFeederBlackDuckRunFreqSec.OnSetValue += delegate(object sender, EventArgs args)
                                                                {
                                                                    _feederEmulatedPlusUserAgentTypeJobRunFrequencySec =
                                                                        ((ConfigParameter)sender).ValueInt;
                                                                };

            parameters.Add(paramTriggerFeederBlackDuckRunFreqSec);
        }

        public static FeederEmulatedPlusUserAgentTypeJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// The lock makes concurrent calls create at most one instance. A second call throws
        /// instead of returning the existing instance, and only the first instance is added to the
        /// monitor query singleton.
        /// </summary>
        public static FeederEmulatedPlusUserAgentTypeJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new FeederEmulatedPlusUserAgentTypeJob(useConnection, useConnectionWithDictionary);

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        protected override void Initialize()
        {
            // The machine job is captured before base initialization. It may be null, which
            // DoWorkWriting allows for when it decides whether to send the file.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(1);
        }

        protected override bool DoWorkWriting()
        {
            // If validation fails, nothing is written and nothing is sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var didSuccess = base.DoWorkWriting();

            // The file is sent only after a successful write and only when a machine job exists. A
            // write with no machine job still reports success.
            if (didSuccess && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
                                                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                                                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return didSuccess;
        }

        protected override void DoWorkWritingQuery()
        {
            var loggerTimer = new LoggerTimer(Log);

            FeederEmulatedPlusUserAgentType emulatedPlusUserAgentType;

            var hawkContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var query       = hawkContext.EmulatedPlusUserAgentType;
            IQueryable<EmulatedPlusUserAgentType>    cursor;

            // Everything is reloaded on the first feed and whenever a full feed is due. Otherwise
            // the change date decides what happens below.
            var isFeedingAll = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            var maxChange    = DateTime.MinValue;

            if (!isFeedingAll)
            {
                // With no recorded change date the incremental check is skipped, so nothing is
                // loaded on this pass. Any row newer than the recorded date turns the pass into a
                // full reload. For example, with a recorded date of 10:00 and one row changed at
                // 10:05, Count returns 1 and every row is reloaded.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    cursor = query.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    isFeedingAll = 0 < cursor.Count();
                }
            }

            if (isFeedingAll)
            {
                cursor = query.Select(c => c);

                // While loading, the job keeps the newest ChangeDate seen. That date becomes the
                // baseline for the next incremental check. An empty table leaves it at
                // DateTime.MinValue, which disables incremental checks until a full feed runs
                // again.
                foreach (var row in cursor)
                {
                    if (row.ChangeDate > maxChange)
                    {
                        maxChange = row.ChangeDate;
                    }
                    emulatedPlusUserAgentType = new FeederEmulatedPlusUserAgentType(row);
                    Add(emulatedPlusUserAgentType);
                }

                MaxChangeDateUtc = maxChange;
                // The number of loaded items is recorded on the timer before it stops and logs.
                loggerTimer.Counter = CountList;
            }

            loggerTimer.Stop();
        }

        protected override object GetMonitorItem(long id)
        {
            // The monitor passes a long id, which is narrowed to the dictionary's short key type
            // for the lookup.
            return this[(short)id];
        }
    }
}
