/*
 * Feeds proxy configuration records to the schedule servers and attaches linked records to the
 * items being fed. DoAssociatedQueries reads this job's authentication links and adds each one to
 * the matching item by id. The static DoQueryAssociatedProxyConfigs does the same with proxy
 * config ids for another job's active items, and narrows the database query to those ids when the
 * item list is small. Both methods return early when there is nothing to feed.
 */
using system = System;
using diag = System.Diagnostics;
using System.Linq;
using MivoRia.Common.Server.Database;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Utility;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Xml;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Interfaces.Synthetic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederProxyConfigJob : FeederGenericJob<int, FeederProxyConfig, ProxyConfig>
    {
        #region Singleton
        public static FeederProxyConfigJob Instance { get; private set; }
        #endregion

        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed
        {
            get
            {
                // Only the schedule servers receive this feed.
                return FeederMachineJob.SendToMachineFlags.ScheduleServers;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FeederProxyConfigJob() : base(true) // 'true' to indicate that is used for scheduling purposes.
        {
            ObjectType = Interfaces.DataObjects.AvailableObjectType.FeederProxyConfigJob;
        }

        protected override void DoAssociatedQueries()
        {
            var DataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            var listOfItemsThatNeedsToBeFed = ListItemsToBeFed;
            // Item ids must be unique, because ToDictionary throws on a duplicate key.
            var keyValues = listOfItemsThatNeedsToBeFed.ToDictionary(f => f.Id
                                                                     , f => f);

            if (keyValues.Count == 0)
                return;

            // This query is not filtered by object id, so every link of this object type is read,
            // and the loop drops rows whose object is not being fed.
            var queryAssociatedAuthentication = DataContext.AssociatedAuthentication.
                                                    Where(c => c.ObjectTypeId == (byte)this.ObjectType)
                                                    .Select(c => new FeederAuthentication.ObjectAuthenticationPair()
                                                    {
                                                        AuthenticationId = c.AuthenticationId,
                                                        ObjectId = c.ObjectId,
                                                    });

            foreach (var _tmp in queryAssociatedAuthentication)
            {
                FeederProxyConfig feeder;
                // For example, a row with ObjectId 7 and AuthenticationId 3 adds authentication 3
                // to item 7, but only if item 7 is in the list being fed.
                if (keyValues.TryGetValue((int)_tmp.ObjectId, out feeder))
                    feeder.AddAuthentication(new FeederAuthentication() { Id = _tmp.AuthenticationId });
            }
        }

        /// <summary>
        /// Queries Associated Proxy Configs for the Feeder.
        /// </summary>
        internal static void DoQueryAssociatedProxyConfigs<TFeeder>(IFeederSyntheticTestJob<TFeeder> job)
                                                                            where TFeeder : class, ITestAuthenticationSettings, IIsActive
        {
            // 09/08/2015 - We now only care about active scheduler, as there is no point updating inactive ones.
            var listOfItemsThatNeedsToBeFed = job.ListItemsToBeFed;
            // Inactive items are dropped here and never get proxy configs. The remaining items are
            // keyed by ObjectId, and a duplicate key throws.
            var dictionary = listOfItemsThatNeedsToBeFed.Where(f => f.IsActive).ToDictionary(f => f.ObjectId, f => f);

            // 09/08/2015 - If there are no active schedulers to fed... do not fed.
            if (dictionary.Count == 0)
                return;

            var timer = new LoggerTimer(LoggerSingleton.Log, job.ObjectType.ToString());
            var rowCount = 0L;
            // The size counts every item, inactive ones included, so the full-scan decision below
            // is based on the whole list.
            var size = listOfItemsThatNeedsToBeFed.Count;
            TFeeder feeder = null;

            var DataContext = job.GetHawkDataContext(20);

            var queryAssociatedAuthentication = DataContext.AssociatedProxyConfig.
                                                    Where(c => c.ObjectTypeId == (byte)job.ObjectType)
                                                    .Select(c => new FeederProxyConfig.ObjectProxyConfigPair()
                                                    {
                                                        ProxyConfigId = c.ProxyConfigId,
                                                        ObjectId = c.ObjectId,
                                                    });
            // With a small list, the query is limited to the active object ids. With more than
            // MaxItemsForFullScan items, every row of this object type is read and filtered in
            // memory by the dictionary lookup.
            if (size <= FeederJob.MaxItemsForFullScan)
            {
                var objectIds = dictionary.Keys.ToList();
                queryAssociatedAuthentication = queryAssociatedAuthentication.Where(x => objectIds.Contains(x.ObjectId));
            }

            // The query runs here, when it is first enumerated.
            foreach (var _tmp in queryAssociatedAuthentication)
            {
                // Despite its name, rowCount holds the current row's object id, not a count.
                rowCount = _tmp.ObjectId;
                if (dictionary.TryGetValue(rowCount, out feeder))
                {
                    // The timer counts only the ids that AddProxyConfigId reports as added.
                    if (feeder.AddProxyConfigId(_tmp.ProxyConfigId))
                        { timer.Counter++; }
                }
            }
            // The timer is created only after the early return, so an empty run logs nothing.
            timer.Stop();
        }
    }
}
