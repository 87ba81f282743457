/*
 * Loads Internet-service override records as a feeder job and keeps a lookup of them by target
 * object. DoAssociatedQueries attaches each associated row whose StatusTypeId is 0 to an override
 * through AddAssociatedOverride. When a run did no writing, DoPostWork rebuilds, under
 * _lockDictionary, a dictionary that groups the loaded overrides by object type and object id,
 * exposed through DictionaryInternetServiceOverrides.
 */
using System.Linq;
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederInternetServiceOverrideJob : FeederGenericJob<int, FeederInternetServiceOverride, InternetServiceOverride>
    {
        public static FeederInternetServiceOverrideJob Instance { get; private set; }
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get { return FeederMachineJob.SendToMachineFlags.LogServersWpt | FeederMachineJob.SendToMachineFlags.LogServersBgp | FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic; } }

        /// <summary>
        /// Replaced as a whole rather than edited in place, so a caller holding the property's
        /// value keeps a stable dictionary while a new one is built.
        /// </summary>
        private Dictionary<(AvailableObjectType, long), List<FeederInternetServiceOverride>> _dictionaryInternetServiceOverrides = new Dictionary<(AvailableObjectType, long), List<FeederInternetServiceOverride>>();
        public Dictionary<(AvailableObjectType, long), List<FeederInternetServiceOverride>> DictionaryInternetServiceOverrides { get { return this._dictionaryInternetServiceOverrides; } }

        public FeederInternetServiceOverrideJob() : base(false)
        {
            this.ObjectType = Interfaces.DataObjects.AvailableObjectType.Internet_Service_Override;
        }

        protected override void DoAssociatedQueries()
        {
            var context = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
            
            var qAssoc = context.AssociatedInternetServiceOverride.Where(a => a.StatusTypeId == 0);
            // The callback receives an override and one associated row and appends the row to that
            // override's list.
            this.DoAssociationQuery("associated-internet-service-overrides", context, qAssoc, (feeder, associatedOverride) => 
            {
                feeder.AddAssociatedOverride(associatedOverride);
            }, null, null, 500);
        }

        protected override void DoPostWork(bool didWriting)
        {
            // Runs that wrote return here and leave the last built index in place.
            if (didWriting) { return; }
            lock (this._lockDictionary)
            {
                this.PopulateOverridesDictionary();
            }
        }

        private void PopulateOverridesDictionary()
        {
            // The feeder's writer keeps no dictionary (UseConnectionWithDictionary is false), so it has nothing to index.
            if (this._dictionary == null) { return; }
            // CountDictionary is an upper bound on the number of keys, since several overrides can
            // share one key.
            Dictionary<(AvailableObjectType, long), List<FeederInternetServiceOverride>> dictionary = new Dictionary<(AvailableObjectType, long), List<FeederInternetServiceOverride>>(this.CountDictionary);
            foreach (FeederInternetServiceOverride isoFeeder in this._dictionary.Values)
            {
                (AvailableObjectType, long) key = (isoFeeder.ObjectTypeId, isoFeeder.ObjectId);
                List<FeederInternetServiceOverride> list;
                if (!dictionary.TryGetValue(key, out list))
                {
                    list = new List<FeederInternetServiceOverride>();
                    dictionary[key] = list;
                }
                // For example, two overrides with the same object type and ObjectId 42 end up in
                // one list under that key.
                list.Add(isoFeeder);
            }
            // Swapping the reference publishes the finished index in one assignment.
            this._dictionaryInternetServiceOverrides = dictionary;
        }
    }
}
