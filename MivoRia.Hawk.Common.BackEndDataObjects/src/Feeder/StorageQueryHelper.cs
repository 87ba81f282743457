/*
 * Caches active storage rows by id in a process-wide singleton, refreshed from the database at
 * most once per configured interval. UpdateStorageData checks the cache age under the lock,
 * queries and builds a new dictionary outside it, then swaps dictionary and timestamp together
 * under the lock. Readers take the same lock, so they see either the old set or the new one whole.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class StorageQueryHelper
    {
        private const string ParameterRunFreqSecStorage = "ClientStorageRunFreqSec";
        private const string ParameterRunFreqSecStorageDescription = "Specifies the run frequency (in seconds) for checking for loading 'STORAGE' table data in memory.\nThis is used for loading the 'STORAGE' feeder data into memory for efficient assignments of 'FeederStorage' data for each 'FeederClient' object.";

        /// <summary>
        /// Refresh interval bounds are 3600 to 86400 seconds (one hour to one day), default one
        /// hour.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecStorageLimits = new ConfigParameterIntegerLimits(defaultInt: 3600, minInt: 3600, maxInt: 86400);
        private static readonly StorageQueryHelper _instance = new StorageQueryHelper();

        public static StorageQueryHelper Instance => _instance;

        public static int RunFreqSecStorage { get; private set; } = ParameterRunFreqSecStorageLimits.DefaultInt;

        public int Count {
            get { lock (_lock) { return _dictionary.Count; } }
        }
        Dictionary<short, FeederStorage> _dictionary = new Dictionary<short, FeederStorage>();
        DateTime _lastQueryUtc = DateTime.MinValue;
        private readonly object _lock = new object();

        private StorageQueryHelper() {
        }

        public static void AddParameters(ConfigParameterContainer parameters) {
            parameters.Add(new IntConfigParameter(ParameterRunFreqSecStorage, ParameterRunFreqSecStorageDescription,
            ParameterRunFreqSecStorageLimits,
            x => {
                RunFreqSecStorage = x;
            }));
        }

        public bool TryGetStorage(short storageId, out FeederStorage storage) {
            lock (_lock) { return _dictionary.TryGetValue(storageId, out storage); }
        }

        /// <summary>
        /// Skips the query while the cache is non-empty and younger than RunFreqSecStorage.
        /// Example: with a last query at T and 3600, no query runs at T+1800 and a new one runs at
        /// T+3600. An empty cache queries on every call, including after a query that found
        /// nothing. Two concurrent callers can both query; the later swap wins.
        /// </summary>
        public void UpdateStorageData(IDbConnection connection, DateTime utcNow) {
            lock (_lock) {
                if (0 < _dictionary.Count) {
                    if ((utcNow - _lastQueryUtc).TotalSeconds < RunFreqSecStorage) {
                        return;
                    }
                }
            }

            // Start
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 60);
            var storages = dataContext.Storage.Where(c => c.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active);

            var dictionary = new Dictionary<short, FeederStorage>();
            foreach (var storage in storages) {
                dictionary[storage.Id] = new FeederStorage(storage);
            }

            lock (_lock) {
                _lastQueryUtc = utcNow;
                _dictionary = dictionary;
            }
        }

        /// <summary>
        /// Returns null when nothing is cached, otherwise the last query time and a new array of
        /// the cached storages.
        /// </summary>
        public (DateTime utc, FeederStorage[] storages)? GetLastQueryData() {
            lock (_lock) {
                if (0 == _dictionary.Count) {
                    return null;
                }
                return (_lastQueryUtc, _dictionary.Values.ToArray());
            }
        }
    }
}
