/*
 * Runs as a single feeder job that loads bandwidth throttle settings rows from the database into a
 * dictionary keyed by id, writes them to a compressed feeder file, and then sends that file to the
 * schedule servers. Init creates the one instance under a lock and registers it with the monitor
 * query singleton. On each run, DoWorkWritingQuery chooses between reloading every row and doing
 * nothing, based on the highest change date seen so far. DoWorkWriting checks the job against the
 * feeder machine job, lets the base write the file, and sends it only when the base reports that
 * work was done.
 */
using System;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederBandwidthThrottleSettingsJob : DictionaryFeederJob<int, FeederBandwidthThrottleSettings>
    {

        #region Public Methods

        #region Static And Singleton Members

        public const string ClassName = "FeederBandwidthThrottleSettingsJob";
        private const string FeederFileName = "feeder_bandwidth_throttle_settings.dat.gz";

        /// <summary>
        /// This stays null until Init has run.
        /// </summary>
        public static FeederBandwidthThrottleSettingsJob Instance { get { return (_instance); } }

        private static readonly object _lockSynthetic = new object();

        private static FeederBandwidthThrottleSettingsJob _instance;


        public static FeederBandwidthThrottleSettingsJob Init(bool useConnection)
        {
            return (Init(useConnection, false));
        }

        public static FeederBandwidthThrottleSettingsJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockSynthetic)
            {
                // Calling Init a second time throws rather than replacing the existing instance.
                if (_instance != null) throw (new SingletonAlreadyInitializedException(ClassName));
                _instance = new FeederBandwidthThrottleSettingsJob(useConnection, useConnectionWithDictionary);
                // Registration happens inside the lock, so the instance is listed with the monitor
                // once, right after it is created.
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return (_instance);
        }

        #endregion
        #region Implementation : IMonitorQuery


        public override string MonitorName { get { return ("bandwidth-throttle-settings"); } }

        public override string MonitorDescription
        {
            get
            {
                string entityDescription = string.Format(CultureInfo.InvariantCulture, "{0}", "BandwidthThrottleSettings");
                string description = string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information" +
                    "  via the parameter 'id', provided that the process is not a feeder process." +
                    "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name'," +
                    " provided the class type possesses an 'IName' interface." +
                    "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip"
                    , entityDescription);
                return (description);
            }
        }

        #endregion
        #region Overrides of DictionaryFeederJob<int,FeederBandwidthThrottleSettings>

        protected FeederBandwidthThrottleSettingsJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // The base is asked to compress output and to run once a day (86,400 seconds).
            RunFrequencySec = 24 * 60 * 60; //24 hours
        }


        /// <summary>
        /// The feeder machine job singleton is captured before the base initialization runs.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return (new BaseFileHeader(FeederBandwidthThrottleSettings.CurrentVersionValue));
        }

        /// <summary>
        /// If validation against the feeder machine job fails, nothing is written or sent.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return (false);
            }
            bool didWork = base.DoWorkWriting();
            if (didWork && _feederMachineJob != null)
            {
                // The file is sent only after a write that did work, and only when a feeder
                // machine job exists.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);
            }
            return (didWork);
        }


        protected override void DoWorkWritingQuery()
        {
            var stopWatch = new LoggerTimer(Log);
            FeederBandwidthThrottleSettings bandwidthThrottleSettings;

            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);

            IQueryable<BandwidthThrottleSettings> queryBandwidthThrottleSettings = dataContext.BandwidthThrottleSettings;
            // A full load is forced when the first feed has not finished or the base reports that
            // a full feed is due.
            bool full = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            var newMaxDateTime = DateTime.MinValue;
            if (!full)
            {
                // With no recorded max change date, an incremental run does not query at all and
                // adds nothing.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    // Rows are found by the change date, so rows that were only updated also
                    // trigger a refresh.
                    IQueryable<BandwidthThrottleSettings> changeDateList = queryBandwidthThrottleSettings.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    // Any row newer than the stored max turns this into a full reload. For
                    // example, with a stored max of 10:00 and one row changed at 10:05, the count
                    // is 1, so every row is reloaded.
                    full = 0 < changeDateList.Count();
                }
            }
            if (full)
            {
                IQueryable<BandwidthThrottleSettings> listBandwidthThrottleSettings = queryBandwidthThrottleSettings.Select(c => c);
                foreach (BandwidthThrottleSettings bandwidthThrottleSettingsDB in listBandwidthThrottleSettings)
                {
                    // Tracks the highest change date across all rows so the next incremental run
                    // compares against it.
                    if (bandwidthThrottleSettingsDB.ChangeDate > newMaxDateTime)
                        newMaxDateTime = bandwidthThrottleSettingsDB.ChangeDate;
                    bandwidthThrottleSettings = new FeederBandwidthThrottleSettings(bandwidthThrottleSettingsDB);
                    Add(bandwidthThrottleSettings);
                }
                // After a full pass this is the newest change date read; if the table is empty, it
                // becomes DateTime.MinValue.
                MaxChangeDateUtc = newMaxDateTime;
                stopWatch.Counter = CountList;
            }
            stopWatch.Stop();
        }
        /// <summary>
        /// The monitor passes a long id, which is cast to int for the int-keyed indexer.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return (this[(int)id]);
        }

        #endregion

        #endregion

        #region Private Members

        private FeederMachineJob _feederMachineJob;

        #endregion
    }
}
