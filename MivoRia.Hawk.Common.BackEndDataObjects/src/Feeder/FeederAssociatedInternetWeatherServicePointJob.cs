/*
 * Builds and serves a lookup from parent-client identifiers to the sets of service identifiers
 * linked to them, taken from the feeder's collected service points. After a collection pass with
 * no writing, or after a unit test injects a dictionary, UpdateDictionary copies the base
 * dictionary under its lock, groups type-17 points by ObjectId and swaps in a freshly built map.
 * GetServicesForDivision finds a division through ReportFeederDivisionJob.Instance and, when it is
 * a parent client, returns the set stored under its ObjectId, or null otherwise.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Collections.Generic;
    using System.Linq;

    public class FeederAssociatedInternetWeatherServicePointJob : FeederGenericJob<int, FeederAssociatedInternetWeatherServicePoint, DataObjectsEF.AssociatedInternetWeatherServicePoint>
    {
        /// <summary>
        /// The class name.
        /// </summary>
        public const string ClassName = "FeederAssociatedInternetWeatherServicePointJob";

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static FeederAssociatedInternetWeatherServicePointJob Instance { get; private set; }

        /// <summary>
        /// Replaced whole by UpdateDictionary and never edited in place; readers copy the reference
        /// once, so a rebuild running at the same time cannot change the map they are looking up
        /// in.
        /// </summary>
        private Dictionary<long, HashSet<int>> DictionaryClientIdToServiceIds { get; set; }

        /// <summary>
        /// Gets the application to receive feed.
        /// </summary>
        /// <value>
        /// The application to receive feed.
        /// </value>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed => FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederAssociatedInternetWeatherServicePointJob"/> class.
        /// </summary>
        public FeederAssociatedInternetWeatherServicePointJob()
            :
            base(false)
        {
            ObjectType = AvailableObjectType.AssociatedInternetWeatherServicePoint;
        }

        /// <summary>
        /// Sets the dictionary for unit test.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederAssociatedInternetWeatherServicePoint> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            // Process after collect
            UpdateDictionary();
        }

        /// <summary>
        /// Performs the post collecting actions.
        /// </summary>
        /// <param name="didWriting">if set to <c>true</c> [did writing].</param>
        protected override void DoPostWork(bool didWriting)
        {
            // The map is rebuilt only when didWriting is false; a true value leaves the previous
            // map in place.
            if (!didWriting)
            {
                UpdateDictionary();
            }
        }

        public HashSet<int> GetServicesForDivision(long divisionId)
        {
            HashSet<int> list = null;
            // A division id of 0, or a missing ReportFeederDivisionJob instance, yields a null
            // division through the null-conditional.
            ReportFeederDivision division = divisionId != 0 ? ReportFeederDivisionJob.Instance?[(int)divisionId] : null;
            // Only divisions flagged IsParentClient map to a tier; e.g. ObjectId 42 with
            // IsParentClient true gives tierId 42, while any other case gives 0 and the method
            // returns null.
            int tierId = division?.IsParentClient == true ? (int)division.ObjectId : 0;
            if (tierId != 0)
            {
                Dictionary<long, HashSet<int>> tierToServiceDict = DictionaryClientIdToServiceIds;
                // Returns the stored set itself, not a copy; list stays null when the tier has no
                // entry or the map has not been built.
                tierToServiceDict?.TryGetValue(tierId, out list);
            }
            return list;
        }

        private void UpdateDictionary()
        {
            List<FeederAssociatedInternetWeatherServicePoint> list = null;
            // Copies the values under the lock so that building the map below runs without holding
            // it.
            lock (_lockDictionary)
            {
                if (0 < CountDictionary)
                {
                    list = _dictionary.Values.ToList();
                }
            }

            if (list != null)
            {
                Dictionary<long, HashSet<int>> tierToServiceDict = new Dictionary<long, HashSet<int>>();
                foreach (FeederAssociatedInternetWeatherServicePoint point in list)
                {
                    // Only type-17 points feed the map; e.g. points (17, ObjectId 5, service 3)
                    // and (17, ObjectId 5, service 7) give 5 → {3, 7}, while type-18 points are
                    // skipped.
                    if (point.ObjectTypeId == 17)
                    {
                        int tierId = (int)point.ObjectId;
                        if (tierId != 0)
                        {
                            if (!tierToServiceDict.TryGetValue(tierId, out HashSet<int> set))
                            {
                                set = new HashSet<int>();
                                tierToServiceDict.Add(tierId, set);
                            }
                            // The HashSet drops a service listed twice for the same tier.
                            set.Add((int)point.ServiceId);
                        }
                    }
                }
                DictionaryClientIdToServiceIds = tierToServiceDict;
            }
            else
            {
                // An empty feed clears the map, so GetServicesForDivision returns null for every
                // division.
                DictionaryClientIdToServiceIds = null;
            }
        }
    }
}
