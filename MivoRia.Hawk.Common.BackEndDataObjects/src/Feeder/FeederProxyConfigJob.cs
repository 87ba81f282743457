using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using Entities = MivoRia.Hawk.Common.DataObjectsEF;

using System;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    /// Feeder for the object type <see cref="IProxyConfigBase"/>
    /// </summary>
    public class FeederProxyConfigJob : FeederGenericJob<int, FeederProxyConfig, Entities.ProxyConfig> {

        /// <summary>
        /// Only init if this service will use it
        /// </summary>
        public static FeederProxyConfigJob Instance { get; private set; }

        // ---------------------- overrides of FeederGenericJob ----------------------

        /// <summary>
        /// Actually we don't name "Schedule-Server" we just use it to make a dependency that they are processed earlier
        /// </summary>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed {
            // The schedule-server flag only makes proxy configs get processed before the jobs that
            // depend on them.
            get { return FeederMachineJob.SendToMachineFlags.ScheduleServers; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public FeederProxyConfigJob() : base(true) {
            // ObjectType also filters the association query below by its byte value, so it must be
            // set before any query runs.
            ObjectType = AvailableObjectType.ProxyConfig;
        }

        protected override void DoAssociatedQueries() {
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var feeders = ListItemsToBeFed;
            // ToDictionary throws on a duplicate Id, so each feeder in the list must have a unique
            // Id.
            var dictionaryAll = feeders.ToDictionary(f => f.Id, f => f);

            // may be there is nothing to do
            if (0 == dictionaryAll.Count)
                return;

            #region Authentication

            // This pulls every authentication link for the object type, not only the ones for the
            // current feeders. Links to ids outside the current list are dropped in the loop
            // below.
            var cmdAssociatedAuthentication = context.AssociatedAuthentication.Where(c => c.ObjectTypeId == (byte) ObjectType)
                                                     .Select(c => new FeederAuthentication.ObjectAuthenticationPair() {AuthenticationId = c.AuthenticationId, ObjectId = c.ObjectId});

            foreach (var item in cmdAssociatedAuthentication) {
                // ObjectId is narrowed to int to match the dictionary key. Ids that match no
                // current feeder are skipped.
                if (dictionaryAll.TryGetValue((int) item.ObjectId, out var itemCurrentFound))
                    itemCurrentFound.AddAuthentication(new FeederAuthentication() {Id = item.AuthenticationId});
            }

            #endregion
        }

        #region -------------------- methods used by FeederTestSettingsAuthJob ---------------------
        // used by TestSettings-Auth feeders

        /// <summary>
        /// This method will be used by <see cref="FeederTestSettingsAuthJob"/> to fetch and configure its proxy config ids.
        /// </summary>
        /// <typeparam name="TFeeder"></typeparam>
        /// <param name="job"></param>
        internal static void DoQueryAssociatedProxyConfigs<TFeeder>(IFeederSyntheticTestJob<TFeeder> job) where TFeeder : class, ITestAuthenticationSettings, IIsActive {
            // Only active feeders are keyed, so links to inactive ones are ignored. ToDictionary
            // throws if two active feeders share an ObjectId.
            var feeders = job.ListItemsToBeFed;
            var dictionaryIdToFeeder = feeders
                                      .Where(f => f.IsActive)
                                      .ToDictionary(f => f.ObjectId, f => f);

            // may be there is nothing to do
            if (0 == dictionaryIdToFeeder.Count)
                return;

            var timerLoad = new LoggerTimer(LoggerSingleton.Log, $"{job.ObjectType}");
            var objectIdCurrentForLog = 0L;

            // we will pull all associate tag to tag proxies and store only for the needed one.
            var context = job.GetHawkDataContext(20);
            // This reads all proxy config links of the job's object type. The short context
            // timeout of 20 bounds this full read.
            var cmdAssociatedProxyConfigList = context.AssociatedProxyConfig
                                                      .Where(c => c.ObjectTypeId == (byte) job.ObjectType)
                                                      .Select(c => new FeederProxyConfig.ObjectProxyConfigPair {ProxyConfigId = c.ProxyConfigId, ObjectId = c.ObjectId});

            foreach (var item in cmdAssociatedProxyConfigList) {
                objectIdCurrentForLog = item.ObjectId;

                // Only links whose object is among the active feeders are kept.
                if (dictionaryIdToFeeder.TryGetValue(objectIdCurrentForLog, out var feederCurrentFound)) {
                    // The counter only grows when AddProxyConfigId returns true, so the logged
                    // total counts accepted ids rather than rows read.
                    if (feederCurrentFound.AddProxyConfigId(item.ProxyConfigId))
                        timerLoad.Counter++;
                }
            }

            // Stopping the timer ends the timing and covers the case where no link matched.
            timerLoad.Stop();
        }

        #endregion
    }
    
}
