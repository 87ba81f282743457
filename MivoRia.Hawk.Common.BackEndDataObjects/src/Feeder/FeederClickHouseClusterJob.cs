/*
 * Keeps four lookup tables that map a ClickHouse database type, optionally paired with a division,
 * client or partition id, to the cluster feeder that serves it. DoAssociatedQueries attaches
 * association rows to each cluster feeder. When the base reports no writing, DoPostWork copies the
 * feeders out of the shared dictionary under _lockDictionary and rebuilds the tables from their
 * associations. GetClusterInfo searches from the most specific key to the least: division, client,
 * partition, then the system-wide default for the type. The site overload first finds the site and
 * its division through other feeder jobs to build those ids.
 */
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using Entities = MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    public class FeederClickHouseClusterJob : FeederGenericJob<short, FeederClickHouseCluster, Entities.ClickHouseCluster> {

        /// <summary>
        /// This is a singleton to be used by all the services and put in a environment
        /// </summary>
        public static FeederClickHouseClusterJob Instance { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        public FeederClickHouseClusterJob() : base(true) {
            ObjectType = AvailableObjectType.ClickHouseCluster;
        }

        #region overrides

        /// <summary>
        /// The cluster feed goes to machines flagged as partition updater services.
        /// </summary>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed {
            get { return FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices; }
        }

        protected override void DoAssociatedQueries() {
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            // Only association rows with StatusTypeId 0 are loaded, so rows with any other status
            // never reach the lookup tables. DoAssociationQuery then limits them to cluster ids
            // that are keys of the dictionary it supplies, and hands each row to its cluster
            // through AddAssociatedClickHouseCluster.
            var queryAssociatedClickhouse = context.AssociatedClickHouseCluster.Where(d => d.StatusTypeId == 0);

            // data base of objects
            DoAssociationQuery("associated-clickhouse-cluster",
                               context,
                               queryAssociatedClickhouse,
                               (feeder, item) => feeder.AddAssociatedClickHouseCluster(item),
                               (q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.ClickHouseClusterId)),
                               item => item.ClickHouseClusterId,
                               500
                              );
        }

        protected override void DoPostWork(bool didWriting) {
            // When didWriting is true the current tables are kept as they are.
            if (didWriting)
                return;
            
            // This stays null when the dictionary is empty, which makes UpdateDictionary clear all
            // four tables.
            List<FeederClickHouseCluster> listFromDictioanry = null;
            
            // The copy is taken under the lock so the rebuild can run outside it on a list that no
            // longer changes.
            lock (_lockDictionary) {
                if (0 < CountDictionary)
                    listFromDictioanry = _dictionary.Values.ToList();
            }

            UpdateDictionary(listFromDictioanry);
        }

        #endregion

        #region Dictionary work
        
        /// <summary>
        /// a dictionary from the list filled from the datbase
        /// </summary>
        Dictionary<ClickHouseDatabaseType, FeederClickHouseCluster> DictionarySystemToClickHouseCluster { get; set; }

        /// <summary>
        /// Keyed by database type and partition id; the int ids used for lookups widen to long.
        /// </summary>
        Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster> DictionaryPartitionToClickHouseCluster { get; set; }

        Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster> DictionaryClientToClickHouseCluster { get; set; }

        Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster> DictionaryDivisionToClickHouseCluster { get; set; }

        /// <summary>
        /// ask for the cluster info
        /// </summary>
        /// <param name="databaseType"></param>
        /// <param name="divisionId"></param>
        /// <param name="clientId"></param>
        /// <param name="partitionId"></param>
        /// <returns></returns>
        public FeederClickHouseCluster GetClusterInfo(ClickHouseDatabaseType databaseType, int divisionId, int clientId, int partitionId) {
            FeederClickHouseCluster feeder = null;
            // Each table may be null before the first rebuild or after an empty one; the
            // null-conditional then yields null, the comparison is false and the search moves on.
            // For example, if RealUser has entries for division 12 and client 7, a call with
            // division 12 and client 7 returns the division's cluster.
            if (DictionaryDivisionToClickHouseCluster?.TryGetValue((databaseType, divisionId), out feeder) == true)
                return feeder;
            if (DictionaryClientToClickHouseCluster?.TryGetValue((databaseType, clientId), out feeder) == true)
                return feeder;
            if (DictionaryPartitionToClickHouseCluster?.TryGetValue((databaseType, partitionId), out feeder) == true)
                return feeder;
            if (DictionarySystemToClickHouseCluster?.TryGetValue(databaseType, out feeder) == true)
                return feeder;

            return null;
        }

        /// <summary>
        /// ask for the cluster info, compute the division or partitions
        /// </summary>
        /// <param name="databaseType"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public FeederClickHouseCluster GetClusterInfo(ClickHouseDatabaseType databaseType, int siteId) {
            // Returns null when the site job is not set up or does not know the site.
            var feederSite = FeederGlimpseSiteJob.Instance?[siteId];
            if (feederSite == null)
                return null;

            var feederDivision = feederSite.Division;
            // If the site has no division object attached, the division is looked up by DivisionId
            // in the division job.
            if (feederDivision == null) {
                feederDivision = ReportFeederDivisionJob.Instance?[feederSite.DivisionId];
                if (feederDivision == null)
                    return null;
            }

            // The client id is the division's ObjectId only when IsParentClient is set, otherwise
            // 0. A parent-client division with ObjectId 40 therefore checks the client key (type,
            // 40).
            return GetClusterInfo(databaseType, feederSite.DivisionId, feederDivision.IsParentClient ? (int)feederDivision.ObjectId : 0, GetPartitionId(databaseType, feederDivision));
        }

        /// <summary>
        /// ask for the cluster info
        /// </summary>
        /// <param name="databaseType"></param>
        /// <returns></returns>
        public FeederClickHouseCluster GetDefaultClusterInfo(ClickHouseDatabaseType databaseType) {
            // Unlike GetClusterInfo, this consults only the system-wide table and ignores any
            // division, client or partition mapping.
            FeederClickHouseCluster feeder = null;
            if (DictionarySystemToClickHouseCluster?.TryGetValue(databaseType, out feeder) == true)
                return feeder;

            return null;
        }

        /// <summary>
        /// New tables are built separately and then assigned, so a lookup never sees a half-filled
        /// table.
        /// </summary>
        void UpdateDictionary(List<FeederClickHouseCluster> listAll) {
            if (listAll?.Count > 0) {
                var newDictionarySystem = new Dictionary<ClickHouseDatabaseType, FeederClickHouseCluster>();
                var newDictionaryPartition = new Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster>();
                var newDictionaryClient = new Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster>();
                var newDictionaryDivision = new Dictionary<(ClickHouseDatabaseType, long), FeederClickHouseCluster>();

                foreach (var feeder in listAll) {
                    if (feeder.ListAssociatedClickHouseCluster != null) {
                        foreach (var item in feeder.ListAssociatedClickHouseCluster) {
                            // Rows with object type NA are defaults keyed only by database type.
                            // Here and below, if two clusters claim the same key, the feeder
                            // processed later overwrites the earlier one. Rows of other object
                            // types are skipped.
                            if (item.ObjectTypeId == AvailableObjectType.NA) {
                                newDictionarySystem[item.ClickHouseDatabase] = feeder;
                                continue;
                            }

                            if (item.ObjectTypeId == AvailableObjectType.ServerPartition) {
                                newDictionaryPartition[(item.ClickHouseDatabase, item.ObjectId.Value)] = feeder;
                                continue;
                            }

                            if (item.ObjectTypeId == AvailableObjectType.Client) {
                                newDictionaryClient[(item.ClickHouseDatabase, item.ObjectId.Value)] = feeder;
                                continue;
                            }

                            if (item.ObjectTypeId == AvailableObjectType.Division) {
                                newDictionaryDivision[(item.ClickHouseDatabase, item.ObjectId.Value)] = feeder;
                                continue;
                            }
                        }
                    }
                }

                DictionarySystemToClickHouseCluster = newDictionarySystem;
                DictionaryPartitionToClickHouseCluster = newDictionaryPartition;
                DictionaryClientToClickHouseCluster = newDictionaryClient;
                DictionaryDivisionToClickHouseCluster = newDictionaryDivision;
            }
            else {
                // A null or empty list clears every table, so every lookup returns null until a
                // later rebuild.
                DictionarySystemToClickHouseCluster = null;
                DictionaryPartitionToClickHouseCluster = null;
                DictionaryClientToClickHouseCluster = null;
                DictionaryDivisionToClickHouseCluster = null;
            }
        }

        /// <summary>
        /// depends on the databaase type, return a partition id
        /// </summary>
        /// <param name="databaseType"></param>
        /// <param name="division"></param>
        /// <returns></returns>
        int GetPartitionId(ClickHouseDatabaseType databaseType, FeederDivision division) {
            // The three RealUser types use RealUserPartitionId, or 0 when it is unset. Every other
            // type uses PartitionId.
            switch (databaseType) {
                case ClickHouseDatabaseType.RealUser:
                case ClickHouseDatabaseType.RealUserSecondary:
                case ClickHouseDatabaseType.RealUserNew:
                    return division.RealUserPartitionId ?? 0;
            }

            return division.PartitionId;
        }

        #endregion
    }

}
