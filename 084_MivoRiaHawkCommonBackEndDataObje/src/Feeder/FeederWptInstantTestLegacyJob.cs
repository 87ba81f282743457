using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederWptInstantTestLegacyJob : FeederGenericJob<long, FeederWptInstantTestLegacy, WptInstantTestLegacy>
    {
        public const string ClassName = "FeederWptInstantTestLegacyJob";

        #region Configuration

        // parameter for configuration
        private static readonly string ParameterMaxAgeReadInactiveClientsDays = "WptInstantTestLegacyMaxAgeReadInactiveClientsDays";
        private const string ParameterMaxAgeReadInactiveClientsDaysDescription =
           "Specifies the max age (in days) any WPT instant-test legacy data for inactive clients can be read by this feeder from the SQL database.";
        /// <summary>
        /// Arguments are read here as default 403 days, minimum 31, maximum int.MaxValue.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeReadInactiveClientsDaysLimits
            = new(403, 31, int.MaxValue);

        public static int MaxAgeDaysInactiveClients { get; private set; }
            = ParameterMaxAgeReadInactiveClientsDaysLimits.DefaultInt;

        #endregion Configuration

        #region Dictionary data

        /// <summary>
        /// Dictionary to translate WaterfallId string values to client ID integer values - from <see cref="WptInstantTestLegacy"/> objects. 
        /// Retrieval can be limited based on configured value <see cref="MaxAgeDaysInactiveClients"/>
        /// to avoid needing to retrieve old data for clients which have been inactive for months or even years.
        /// </summary>
        public Dictionary<string, int> DictionaryLegacyTestWaterfallIdToClientId { get; private set; }

        #endregion Dictionary data

        public AvailableApplicationType ApplicationType { get; private set; }

        public static FeederWptInstantTestLegacyJob Instance { get; private set; }

        public override SendToMachineFlags ApplicationToReceiveFeed => SendToMachineFlags.CaptureServersSynthetic | SendToMachineFlags.PartitionUpdaterServicesSynthetic;
        /// <summary>
        /// Only full feeds are allowed; delta and deleted-item feeds are turned off for this object
        /// type.
        /// </summary>
        public FeederWptInstantTestLegacyJob() : base(false)
        {
            ObjectType = AvailableObjectType.WptInstantTestLegacy;
            AllowDeltaItemFeeds = false;
            AllowDeletedItemFeeds = false;
        }

        public override void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
        {
            base.AddParameters(applicationType, parameters);
            // Stored so that DoPostWork builds the lookup only on capture servers.
            ApplicationType = applicationType;

            parameters.Add(new IntConfigParameter(ParameterMaxAgeReadInactiveClientsDays,
                ParameterMaxAgeReadInactiveClientsDaysDescription, ParameterMaxAgeReadInactiveClientsDaysLimits,
                x => MaxAgeDaysInactiveClients = x));
        }

        public override IQueryable<WptInstantTestLegacy> GetFullFeederQuery(IHawkDataContext dataContext)
        {
            // fixed (Nov 26, 2024): WptInstantTestLegacy is not populated for servers, not even updater services. 
            // It's only used for capture batches instantiated by capture servers.

            IQueryable<WptInstantTestLegacy> query = dataContext.WptInstantTestLegacy;

            // Cutoff for old rows: with the default of 403 days, a run on a given day keeps rows
            // created within the previous 403 days.
            var minAgeDateInactiveClients = DateTime.UtcNow.AddDays(-MaxAgeDaysInactiveClients);

            var inactiveDeletedDataJob = FeederInactiveDeletedDataJob.Instance;
            // Filtering needs the inactive-client set, so until that job has loaded data this
            // query returns no rows rather than an unfiltered full table.
            if (inactiveDeletedDataJob?.HasDataLoaded == true)
            {
                var setInactiveClientIds = inactiveDeletedDataJob.GetInactiveClientSet();
                // A null or empty inactive set also falls through to the empty result below.
                if (0 < setInactiveClientIds?.Count)
                {
                    // IMPORTANT: in SQL Server "OR" conditions in a query can be horrendously
                    //            inefficient to the point that significant data is lost during
                    //            database mirroring switches because it can take 25 SECONDS
                    //            for the EF Core query to receive the first result gets retrieved -
                    //            which is too long to wait for results on a live switch.
                    //            The SQL database appears to be spending 22 seconds on a query plan
                    //            seemingly to AVOID using an existing index.
                    return query.Where(c => (c.CreateDate >= minAgeDateInactiveClients)
                                         || !setInactiveClientIds.Contains(c.ClientId));
                }
            }

            // OMG! If no data has been loaded yet, we can't filter-out tables associated with inactive clients and we should return NOTHING
            //      because to return a complete query may cause the EntityFramework to crash.

            return Array.Empty<WptInstantTestLegacy>().AsQueryable();
        }

        /// <summary>
        /// Runs only on capture servers and only after a pass that did no writing; the loaded items
        /// are turned into the lookup and then dropped from the feeder dictionary so they are not
        /// held twice.
        /// </summary>
        protected override void DoPostWork(bool didWriting)
        {
            // only on capture servers rebuild the lookup of legacy test-data from the loaded items
            if (didWriting || ApplicationType != AvailableApplicationType.CaptureServer) return;
            lock (_lockDictionary)
            {
                if (0 < CountDictionary)
                {
                    UpdateLegacyTestDictionary(_dictionary.Values);
                    _dictionary.Clear();
                }
            }
        }

        protected override DateTime GetChangeDate(FeederWptInstantTestLegacy value) => value.CreateDate;

        /// <summary>
        /// Retrieve client ID by waterfall ID of legacy WPT test record with given waterfall ID.
        /// </summary>
        public int GetInstantTestLegacyClientId(string waterfallId)
        {
            int clientId = 0; // default, if not found

            // A null key would make the dictionary lookup throw, so it returns 0 early.
            if (waterfallId is null) return clientId;

            // Read the property once so that a concurrent swap cannot change the map between the
            // null check and the lookup.
            var dictionary = DictionaryLegacyTestWaterfallIdToClientId;
            dictionary?.TryGetValue(waterfallId, out clientId);

            return clientId;
        }

        private void UpdateLegacyTestDictionary(Dictionary<long, FeederWptInstantTestLegacy>.ValueCollection values)
        {
            if(values?.Count > 0)
            {
                var dictionary = new Dictionary<string, int>();

                foreach (var value in values)
                {
                    // Entries without a waterfall ID or with a non-positive client ID are skipped,
                    // so a lookup result of 0 always means unknown.
                    if (!string.IsNullOrEmpty(value.WaterfallId) && value.ClientId > 0)
                    {
                        // Duplicate waterfall IDs keep the client ID of the last item enumerated.
                        dictionary[value.WaterfallId] = value.ClientId;
                    }
                }

                // The lookup is replaced as a whole instead of being edited in place, so readers
                // in GetInstantTestLegacyClientId see either the old map or the new one.
                DictionaryLegacyTestWaterfallIdToClientId = dictionary;
            }
            else
            {
                // With no loaded items the lookup is cleared, and every later lookup returns 0.
                DictionaryLegacyTestWaterfallIdToClientId = null;
            }
        }
    }
}
