/*
 * Base for lookups that map a key K to lists of (value V, reference id) and are queried with an L.
 * It holds one system dictionary plus per-test dictionaries keyed by test id, and Add fills one or
 * the other from feed data. StartLookup makes a fresh instance of the concrete type that shares
 * the system dictionary and picks one test's dictionary from a custom lookup; LookupServicesByTest
 * then queries that dictionary. Subclasses supply the matching in LookupServices and may supply a
 * key comparer through CreateDictionary.
 */
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public abstract class InternetServiceDetailsLookupAbstract<K, V, L> {
    /// <summary>
    /// Shared by reference with instances made by StartLookup and by the copy constructor, so
    /// entries added later are seen by all of them.
    /// </summary>
    protected Dictionary<K, List<(V, int referenceId)>> _systemDictionary;
    private Dictionary<long, Dictionary<K, List<(V, int referenceId)>>> _allTestDictionary;
    private Dictionary<K, List<(V, int referenceId)>> _testDictionary;
    /// <summary>
    /// Counts distinct keys, not stored pairs.
    /// </summary>
    public int CountSystem { get => _systemDictionary?.Count ?? 0; }
    public bool HasTestDictionary { get => _testDictionary != null; }
    public bool HasAllTestDictionary { get => _allTestDictionary != null; }
    public bool HasData { get => (CountSystem > 0) || HasTestDictionary || HasAllTestDictionary; }

    protected InternetServiceDetailsLookupAbstract(InternetServiceDetailsLookupAbstract<K, V, L> other) {
        _allTestDictionary = other._allTestDictionary;
        _systemDictionary = other._systemDictionary;
        _testDictionary = other._testDictionary;
    }

    protected InternetServiceDetailsLookupAbstract() {
    }

    public InternetServiceDetailsLookupAbstract<K, V, L> StartLookup(InternetServiceDetailsLookupAbstract<K, V, L> customLookup, long testId) {
        // CreateInstance needs a public parameterless constructor on the concrete type. The new
        // instance has no all-test dictionary, so it cannot serve as the customLookup for another
        // StartLookup.
        var result = Activator.CreateInstance(this.GetType()) as InternetServiceDetailsLookupAbstract<K, V, L>;

        result._systemDictionary = this._systemDictionary;
        // If customLookup is null or has no entry for testId, _testDictionary stays null, and test
        // lookups pass a null dictionary to LookupServices.
        customLookup?._allTestDictionary?.TryGetValue(testId, out result._testDictionary);
        return result;
    }

    /// <summary>
    /// isSystem takes precedence. Otherwise the entry goes into one dictionary per association of
    /// type TEST, other associations are skipped, and a null or empty list drops the entry.
    /// </summary>
    public void Add(bool isSystem, List<FeederInternetServiceStackMapDataAssociation> listDataAssociations, K key, V value, int referenceId) {
        if (isSystem) {
            _systemDictionary ??= CreateDictionary();
            AddToDictionary(_systemDictionary, key, value, referenceId);

        } else if (listDataAssociations?.Count > 0) {
            _allTestDictionary ??= new Dictionary<long, Dictionary<K, List<(V, int referenceId)>>>();
            foreach (var stackAssociation in listDataAssociations) {
                if (stackAssociation.ObjectType != AvailableObjectType.TEST)
                    continue;

                // Example: associations for test 7 and test 9 give two dictionaries that each
                // receive the same key and value.
                if (!_allTestDictionary.TryGetValue(stackAssociation.ObjectId, out Dictionary<K, List<(V, int referenceId)>> dictionary)) {
                    dictionary = CreateDictionary();
                    _allTestDictionary[stackAssociation.ObjectId] = dictionary;
                }
                AddToDictionary(dictionary, key, value, referenceId);
            }
        }
    }

    private void AddToDictionary(Dictionary<K, List<(V, int referenceId)>> dictionary, K key, V value, int referenceId) {
        if (!dictionary.TryGetValue(key, out List<(V, int referenceId)> list)) {
            list = new List<(V, int referenceId)>();
            dictionary[key] = list;
        }
        // Pairs are not deduplicated, so adding the same pair twice makes a lookup yield it twice.
        list.Add((value, referenceId));
    }

    protected abstract IEnumerable<(int serviceId, int referenceId)> LookupServices(Dictionary<K, List<(V, int referenceId)>> dictionary, L lookup);

    public IEnumerable<(int serviceId, int referenceId)> LookupServicesBySystem(L lookup) {
        return LookupServices(_systemDictionary, lookup);
    }
    public IEnumerable<(int serviceId, int referenceId)> LookupServicesByTest(L lookup) {
        return LookupServices(_testDictionary, lookup);
    }

    protected virtual Dictionary<K, List<(V, int referenceId)>> CreateDictionary() {
        return new Dictionary<K, List<(V, int referenceId)>>();
    }
}
