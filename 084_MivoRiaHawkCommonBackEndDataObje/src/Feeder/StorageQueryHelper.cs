using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Represents the Storage Query Helper class.
    /// </summary>
    public class StorageQueryHelper
    {
        #region Fields

        private const string ParameterRunFreqSecStorage = "ClientStorageRunFreqSec";

        private const string ParameterRunFreqSecStorageDescription = "Specifies the run frequency (in seconds) for checking for loading 'STORAGE' table data in memory.\nThis is used for loading the 'STORAGE' feeder data into memory for efficient assignments of 'FeederStorage' data for each 'FeederClient' object.";

        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecStorageLimits = new ConfigParameterIntegerLimits(3600, 3600, 86400);

        /// <summary>
        /// Singleton: all callers share one cache of active storage rows.
        /// </summary>
        private static readonly StorageQueryHelper _instance = new StorageQueryHelper();

        private Dictionary<short, FeederStorage> _dictionary = new Dictionary<short, FeederStorage>();

        private DateTime _lastQueryUtc = DateTime.MinValue;

        /// <summary>
        /// Locker object for thread-safety.
        /// </summary>
        private readonly object _lock = new object();

        #endregion Fields

        #region Back-End Configuration Parameters

        /// <summary>
        /// Gets the run frequency in seconds for checking to query the 'STORAGE' table data from the database once it is successfully loaded.
        /// </summary>
        public static int RunFreqSecStorage { get; private set; } = ParameterRunFreqSecStorageLimits.DefaultInt;

        #endregion Back-End Configuration Parameters

        #region Constructors

        private StorageQueryHelper()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds needed back-end configuration parameters.
        /// </summary>
        /// <param name="parameters">The container of back-end configuration parameters.</param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterRunFreqSecStorage, ParameterRunFreqSecStorageDescription, ParameterRunFreqSecStorageLimits, x => RunFreqSecStorage = x));
        }

        /// <summary>
        /// This is used for getting 'FeederStorage' object quickly.
        /// </summary>
        /// <param name="storageId">The storage ID.</param>
        /// <param name="storage">The output 'FeederStorage' object.</param>
        /// <returns>Returns true if the 'FeederStorage' object was found; otherwise false.</returns>
        public bool TryGetStorage(short storageId, out FeederStorage storage)
        {
            lock(_lock)
            {
                return _dictionary.TryGetValue(storageId, out storage);
            }
        }

        /// <summary>
        /// Updates the 'FeederStorage' objects if necessary; respecting its RunFreqSec value.
        /// </summary>
        /// <param name="connection">The connection to the database for querying the 'STORAGE' table data.</param>
        /// <param name="utcNow">The current UTC date & time.</param>
        public void UpdateStorageData(IDbConnection connection, DateTime utcNow)
        {
            lock(_lock)
            {
                // The cache is refreshed when it is empty, or when RunFreqSecStorage seconds (3600
                // to 86400) have passed since the last load. An empty table is therefore
                // re-queried on every call.
                if (0 < _dictionary.Count && (utcNow - _lastQueryUtc).TotalSeconds < RunFreqSecStorage) return;
            }

            // The database read runs outside the lock so readers are not blocked during the query.
            // Two threads may both pass the check and query; the last one to finish replaces the
            // dictionary.
            var context = FeederUtilityEF.GetHawkDataContextEF(connection, 60);

            var listStorageRaw = context.Storage.Where(c => 0 == c.StatusTypeId);
            var dictionary = new Dictionary<short, FeederStorage>();
            // Only rows with status 0 are kept. If two rows share an Id, the later one overwrites
            // the earlier.
            foreach (var list in listStorageRaw) dictionary[list.Id] = new FeederStorage(list);
            // The whole dictionary reference is swapped under the lock and never mutated
            // afterwards, so TryGetStorage never sees a half-built map. If the query throws, the
            // old data and timestamp stay in place.
            lock(_lock)
            {
                _lastQueryUtc = utcNow;
                _dictionary = dictionary;
            }

        }

        /// <summary>
        /// Gets the last query date & time and 'FeederStorage' data, if available. Otherwise, returns null.
        /// </summary>
        /// <returns>Returns the last query date & time and 'FeederStorage' data, if available; otherwise returns null.</returns>
        public (DateTime, FeederStorage[])? GetLastQueryData()
        {
            lock(_lock)
            {
                if (0 == _dictionary.Count) return null;
                // The array is a snapshot copy, so callers can enumerate it without holding the
                // lock.
                return (_lastQueryUtc, _dictionary.Values.ToArray());
            }
        }

        /// <summary>
        /// Gets the count of 'FeederStorage' objects.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _dictionary.Count;
                }
            }
        }

        /// <summary>
        /// One-time accessor to this singleton class.
        /// </summary>
        public static StorageQueryHelper Instance
        {
            get { return _instance; }
        }

        #endregion Methods
    }
}
