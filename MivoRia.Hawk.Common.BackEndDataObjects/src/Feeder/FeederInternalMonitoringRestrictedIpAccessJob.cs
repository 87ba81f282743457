/*
 * Loads accepted restricted IP access entries for one collector object from the database, parses
 * each CIDR or domain string into RestrictedIPData, and keeps them in the base job's store. It
 * hands the same list to the WCF and web monitor services. The job exists once, created by Init
 * and registered with the monitor query singleton, and runs every hour. On each write run it
 * reloads when needed, and after a successful base write it sends the output file through
 * FeederMachineJob to a wide set of server groups. A reload happens on the first feed, on a
 * scheduled full feed, or when any matching row changed after the stored max change date.
 * Otherwise nothing is written or sent.
 */
using MivoRia.Common.Core.Log;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Server.WebMonitor;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederInternalMonitoringRestrictedIpAccessJob : RestrictedIPFeederJobReadOnly
    {
        // class name
        public const string ClassName = "FeederInternalMonitoringRestrictedIpAccessJob";

        /// <summary>
        /// Guards singleton creation in Init.
        /// </summary>
        private static object _lockFeeder = new object();

        private static FeederInternalMonitoringRestrictedIpAccessJob _instance;
        private FeederMachineJob _feederMachineJob;

        #region Properties

        public static FeederInternalMonitoringRestrictedIpAccessJob Instance { get { return _instance; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        protected FeederInternalMonitoringRestrictedIpAccessJob(bool useConnection) : base(useConnection)
        {
            // 3600 sec = 1 hour
            this.RunFrequencySec = 3600;
        }

        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException rather than returning the
        /// existing instance.
        /// </summary>
        public static FeederInternalMonitoringRestrictedIpAccessJob Init(bool useConnection)
        {
            lock (_lockFeeder)
            {
                if (_instance == null)
                {
                    _instance = new FeederInternalMonitoringRestrictedIpAccessJob(useConnection);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion

        #region Initialize

        protected override void Initialize()
        {
            // Captured before base.Initialize. It may be null, in which case DoWorkWriting skips
            // sending files.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion

        #region DoWorkWriting

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            // Stays true when the query found nothing, so an unchanged run reports success without
            // writing or sending.
            bool ret = true;

            if (DoQueryRestrictedIpAccess())
            {
                ret = base.DoWorkWriting();
                if (ret && _feederMachineJob != null)
                {
                    _feederMachineJob.SendFileToServers(
                        DirectoryOutputFileName,
                        FileName,
                        FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
                        FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                        FeederMachineJob.SendToMachineFlags.AutoInstallPublishingServers |
                        FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                        FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                        FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                        FeederMachineJob.SendToMachineFlags.LogServersBgp |
                        FeederMachineJob.SendToMachineFlags.LogServersWpt |
                        FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser
                    );
                }
            }

            return ret;
        }

        #endregion
        #region DoWork Query

        private bool DoQueryRestrictedIpAccess()
        {
            // The timer's Counter carries the number of parsed entries and becomes the method's
            // result.
            LoggerTimer t = new LoggerTimer(Log);
            RestrictedIPData restrictedIPData = new RestrictedIPData();
            RestrictedIPData data = null;
            List<RestrictedIPData> list = new List<RestrictedIPData>();
            int numTotal = 0;

            HawkDataContext context = new HawkDataContext(Connection);

            IQueryable<RestrictedIPAccess> queryRestrictedIPAccess = context.RestrictedIPAccess;
            IQueryable<Machine> queryMachine = context.Machine;

            // Removes duplicate CIDR strings within one reload, so a string seen twice is parsed
            // and stored once.
            Dictionary<string, bool> dict = new Dictionary<string, bool>(1001);
            string cidr;
            IQueryable<RestrictedIPAccess> queryResult;

            // A full reload is forced before the first completed feed and whenever a scheduled
            // full feed is due.
            bool doAllData = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            DateTime maxChangeDate = DateTime.MinValue;

            context.CommandTimeout = 300;

            if (!doAllData)
            {
                // While MaxChangeDateUtc is still MinValue, no change query runs. Example: if the
                // last reload found no rows, MaxChangeDateUtc stays MinValue and only the next
                // full feed reloads.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    // This change check has no status filter, so a row that leaves the Accepted
                    // status still triggers a reload that drops it.
                    queryResult = queryRestrictedIPAccess.Where(c => c.ChangeDate > MaxChangeDateUtc && c.ObjectTypeId.GetValueOrDefault() == (int)RestrictedCollectionAccessType.Collector && c.ObjectId.GetValueOrDefault() == (long)RestrictedCollectionAccessObject.Mivoria);
                    doAllData = queryResult.Count() > 0;
                }
            }

            if (doAllData)
            {
                // Cleared only before a reload, so a run that finds no changes keeps the stored
                // list and nothing is sent.
                Clear();
                queryResult = queryRestrictedIPAccess.Where(c => c.ObjectTypeId.GetValueOrDefault() == (int)RestrictedCollectionAccessType.Collector && c.ObjectId.GetValueOrDefault() == (long)RestrictedCollectionAccessObject.Mivoria && c.StatusTypeId == (int)RestrictedCollectionStatus.Accepted);

                foreach (RestrictedIPAccess result in queryResult)
                {
                    if (result.ChangeDate > maxChangeDate)
                        maxChangeDate = result.ChangeDate;

                    cidr = result.IpCidrOrDomain;
                    if (!String.IsNullOrEmpty(cidr) && !dict.ContainsKey(cidr))
                    {
                        dict.Add(cidr, true);
                        // One parser object is reused for every row, and Clone gives each stored
                        // entry its own copy. A string that fails to parse is skipped but stays in
                        // dict.
                        if (restrictedIPData.Parse(cidr, true))
                        {
                            data = (RestrictedIPData)restrictedIPData.Clone();
                            Add(data);
                            list.Add(data);
                            numTotal++;
                        }
                    }
                }

                // Both monitor services receive the same list instance built during this reload.
                WcfMonitorService.SetRestrictedIPData(list);
                WebMonitorService.SetRestrictedIPData(list);
                // Taken from the accepted rows just loaded, and the next run's change check
                // compares against it.
                MaxChangeDateUtc = maxChangeDate;
                t.Counter = numTotal;
            }

            t.Stop();

            // True only when a reload parsed at least one entry. Otherwise Counter is left unset
            // and the method returns false.
            return t.Counter > 0L;
        }

        #endregion
    }
}
