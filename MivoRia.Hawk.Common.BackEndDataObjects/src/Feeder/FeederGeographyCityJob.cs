/*
 * Keeps an in-memory collection of FeederGeographyCity records keyed by int and writes it to a
 * compressed feed file, which is then sent to other servers. Init creates the single instance
 * under a lock and registers it for monitor queries; Initialize then picks up the machine job used
 * for validation and sending. On the writing side, DoWorkWritingQuery uses change dates to decide
 * whether to reload every city from the database or load nothing, and DoWorkWriting validates the
 * job, writes the file and ships it. On the reading side, a successful read refreshes the
 * dictionary held by FeederLocationFromRttJob.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    ///     FeederGeographyCityJob
    /// </summary>
    public class FeederGeographyCityJob :
        DictionaryFeederJob<int, FeederGeographyCity> {
        public const string ClassName = "FeederGeographyCityJob";
        /// <summary>FeedFileName</summary>
        private const string FeederFileName = "feeder_geography_city.dat.gz";

        private const string FeederJobType = "GeographyCity";
        /// <summary>Singleton instance</summary>
        private static FeederGeographyCityJob _instance;

        /// <summary>
        /// Guards the check-and-create in Init so that two threads cannot both build an instance.
        /// </summary>
        private static readonly object _lockGeographyCity = new object();

        /// <summary>FeederMachineJob</summary>
        [SuppressMessage("Microsoft.Design", "CA1051")] protected FeederMachineJob _feederMachineJob;

        #region Properties

        public static FeederGeographyCityJob Instance {
            // Null until Init has run.
            get { return _instance; }
        }

        public IList<FeederGeographyCity> ListData {
            // Returns the base class's list itself, not a copy.
            get { return _list; }
        }

        public override string MonitorName {
            get { return "geography-city"; }
        }

        public override string MonitorDescription {
            get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
        }
        #endregion

        #region Constructor

        protected FeederGeographyCityJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName) {
            // Marks the feed as compressed, in line with the .gz file name.
            IsCompressed = true;
        }
        #endregion

        #region Singleton Initialization

        public static FeederGeographyCityJob Init(bool useConnection) {
            return Init(useConnection, false);
        }

        public static FeederGeographyCityJob Init(bool useConnection, bool useConnectionWithDictionary) {
            lock (_lockGeographyCity) {
                // A second Init call throws instead of returning the existing instance, so Init
                // must run exactly once per process.
                if (_instance == null) {
                    _instance = new FeederGeographyCityJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }
        #endregion

        #region Process Overrides

        protected override void Initialize() {
            // Captured before base.Initialize runs; DoWorkWriting checks it for null before
            // sending the file.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }
        #endregion

        #region Methods Overrides

        protected override IBinaryReaderWriter CreateHeader() {
            return new BaseFileHeader(3);
        }
        #endregion

        #region Do Work Overrides

        /// <summary>
        ///     Read the data.
        ///     If no errors then update the RttLocation Dictionary.
        /// </summary>
        /// <returns></returns>
        protected override bool DoWorkReading() {
            var result = base.DoWorkReading();
            if (result) {
                // Note when reading in the file, we need to update the RttLocation's Dictionary.
                FeederLocationFromRttJob.Instance?.UpdateLocationDictionary();
            }
            return result;
        }

        protected override bool DoWorkWriting() {
            // Stops before writing anything when MachineJobUtility rejects this job together with
            // the current machine job.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var result = base.DoWorkWriting();

            if (result && _feederMachineJob != null) {
                // The file is sent only after a successful write and only when a machine job is
                // available.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }
            return result;
        }

        protected override void DoWorkWritingQuery() {
            var sw = new LoggerTimer(Log);
            FeederGeographyCity item;

            var exec = FeederUtilityEF.GetHawkDataContextEF(Connection);
            var queryable = exec.GeographyCity;
            IQueryable<GeographyCity> query;
            // A full feed is due when the schedule says so, or when the connection-with-dictionary
            // mode starts with an empty dictionary.
            var isFullFeed = IsTimeToDoFullFeed() || (UseConnectionWithDictionary && 0 == CountDictionary);
            var maxChangeDate = DateTime.MinValue;
            if (!isFullFeed) {
                // With no stored change date and no full feed due, no query runs and nothing is
                // loaded this round.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue)) {
                    query = queryable.Where(o => o.ChangeDate > MaxChangeDateUtc);
                    // Any row changed after the stored date triggers a reload of every row, not a
                    // partial update. For example, with a stored date of 10:00 and one row changed
                    // at 10:05, the count is 1 and all cities are read again.
                    isFullFeed = (0 < query.Count());
                }
            }
            if (isFullFeed) {
                query = queryable.Select(o => o);
                foreach (var item1 in query) {
                    // Tracks the newest change date seen. In the example above, MaxChangeDateUtc
                    // becomes 10:05 if that row is the latest.
                    if (item1.ChangeDate > maxChangeDate) {
                        maxChangeDate = item1.ChangeDate;
                    }
                    item = new FeederGeographyCity(item1);
                    // Go ahead and update the dictionary and list.
                    // if a feeder process has it's memory constrained then we can turn-off both the list and a dictionary in the database's connection.
                    Add(item);
                }
                // An empty table leaves this at DateTime.MinValue, so the next round skips the
                // change check unless a full feed is due.
                MaxChangeDateUtc = maxChangeDate;
                // The timer's counter is set from CountList after the adds.
                sw.Counter = CountList;
            }
            sw.Stop("/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/BackEndDataObjects/Feeder/FeederGeographyCityJob.cs", "DoWorkWritingQuery");
        }

        protected override object GetMonitorItem(long id) {
            // Casts the monitor's long id to the int dictionary key.
            return this[(int)id];
        }
        #endregion
    }
}
