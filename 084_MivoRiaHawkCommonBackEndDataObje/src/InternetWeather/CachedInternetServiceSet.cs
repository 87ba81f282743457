/*
 * Keeps a map from service id to details id together with the UTC time the cache started. The map
 * stays null until services are passed to the constructor or the first AddService call arrives,
 * and Count and Services report empty in that state.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class CachedInternetServiceSet {
    public int Count { get => _dictionaryServices?.Count ?? 0; }

    public DateTime StartCacheTimestamp { get; private set; }

    private Dictionary<int, int> _dictionaryServices;

    public CachedInternetServiceSet() : this (services:null, utcNow:DateTime.UtcNow) {
    }

    public CachedInternetServiceSet(Dictionary<int, int> services, DateTime utcNow) {
        StartCacheTimestamp = utcNow;
        if (services != null)
            _dictionaryServices = new Dictionary<int, int>(services);
    }

    public IEnumerable<KeyValuePair<int, int>> Services() {
        return (IEnumerable<KeyValuePair<int, int>>)_dictionaryServices ?? Array.Empty<KeyValuePair<int, int>>();
    }

    public void AddService(int serviceId, int detailsId) {
        if (_dictionaryServices == null) {
            // A set built without services gets a fresh timestamp when its first entry arrives, so
            // the time marks when data began rather than when the object was built.
            StartCacheTimestamp = DateTime.UtcNow;
            _dictionaryServices = new Dictionary<int, int>();
        }
        // The indexer overwrites, so adding a service id twice keeps the last details id.
        _dictionaryServices[serviceId] = detailsId;
    }
}
