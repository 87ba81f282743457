/*
 * Keeps one timestamped snapshot of seven ID sets: deleted glimpse sites and tests, and inactive
 * clients, divisions, glimpse sites, products and tests. Callers query it through the Is methods,
 * which all go through the null-safe ContainsId lookup, so a null set answers false. The data is
 * saved as keyed JSON entries, or as binary that either embeds those JSON entries as BSON (version
 * above 2) or writes fields in a fixed order (version 2 and below). The division map is the only
 * set whose values matter: from version 5 each value is the division's client id, and older JSON
 * reads fill it with 0. Randomize builds test instances whose contents depend on the version it
 * picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// <para>INACTIVE CLIENTS ARE SPECIFIED BY CLIENTS WHOSE IsActive PROPERTY IS FALSE</para>
    /// <para>INACTIVE CLIENTS (LIKE INACTIVE TESTS AND INACTIVE GLIMPSE SITES) ARE NOT CONSIDERED DELETED AND WILL CONTINUE TO HAVE ALARMS GENERATED AS NORMAL</para>
    /// <para>INACTIVE DIVISIONS ARE SPECIFIED BY CLIENT DIVISONS WITH IsActive == false OR THEIR CLIENT'S IsActive == false</para>
    /// <para>INACTIVE DIVISIONS (LIKE INACTIVE TESTS AND INACTIVE GLIMPSE SITES) ARE NOT CONSIDERED DELETED AND WILL CONTINUE TO HAVE ALARMS GENERATED AS NORMAL</para>
    /// <para>INACTIVE TESTS ARE SPECIFIED BY TESTS WHOSE IsActive_Actual PROPERTY IS FALSE OR THEY BELONG TO INACTIVE DIVISIONS</para>
    /// <para>INACTIVE TESTS (LIKE INACTIVE DIVISIONS AND INACTIVE GLIMPSE SITES) ARE NOT CONSIDERED DELETED AND WILL CONTINUE TO HAVE ALARMS GENERATED AS NORMAL</para>
    /// <para>INACTIVE PRODUCTS ARE SPECIFIED BY PRODUCTS WHOSE IsActive PROPERTY IS FALSE</para>
    /// <para>INACTIVE PRODUCTS (LIKE INACTIVE TESTS, DIVISIONS, AND GLIMPSE SITES) ARE NOT CONSIDERED DELETED AND WILL CONTINUE TO HAVE ALARMS GENERATED AS NORMAL</para>
    /// <para>DELETED GLIMPSE SITES (LIKE INACTIVE GLIMPSE SITES) ARE SPECIFIED BY GLIMPSE SITES WITH DELETED_TIMESTAMP_UTC</para>
    /// <para>DELETED GLIMPSE SITES (UNLIKE INACTIVE GLIMPSE SITES) ARE CONSIDERED DELETED AND WILL NOT HAVE ALARMS GENERATED</para>
    /// <para>DELETED TESTS (LIKE INACTIVE TESTS) ARE SPECIFIED BY TESTS WITH DELETED_TIMESTAMP_UTC</para>
    /// <para>DELETED TESTS (UNLIKE INACTIVE TESTS) ARE CONSIDERED DELETED AND WILL NOT HAVE ALARMS GENERATED</para>
    /// </summary>
    [Serializable]
    public class FeederInactiveDeletedData
        : BaseVersionedData, IDataValidator, IEquatable<FeederInactiveDeletedData>, IKey, IRandomize
    {
        public const string ClassName = nameof(FeederInactiveDeletedData);

        /// <summary>
        /// Write stamps this value as "V" in the JSON output, and JSON Read switches how it reads
        /// the division map when "V" is 4 or less.
        /// </summary>
        public const byte CurrentVersionValue = 5;

        //  IRandomize
        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// Names of the entries that Randomize and GetVersionParameters look up in the caller's
        /// parameter dictionary; each has a matching default RandomizeParameter below.
        /// </summary>
        public const string RandomizeCountKey = ClassName + ".Count";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIdLongKey = ClassName + ".IdLong";
        public const string RandomizeTimestampUtcKey = ClassName + ".TimestampUtc";

        /// <summary>
        /// These short keys are the names stored in JSON and BSON; Read looks fields up by the same
        /// keys, so renaming one leaves data saved under the old key unread.
        /// </summary>
        private const string JsonKeyDictionaryDeletedGlimpseSiteIds = "DG";

        private const string JsonKeyDictionaryDeletedTestIds = "DT";

        private const string JsonKeyDictionaryInactiveClientIds = "DC";

        private const string JsonKeyDictionaryInactiveDivisionIds = "DD";

        private const string JsonKeyDictionaryInactiveGlimpseSiteIds = "DIG";

        private const string JsonKeyDictionaryInactiveProductIds = "DP";

        private const string JsonKeyDictionaryInactiveTestIds = "DIT";

        private const string JsonKeyTimestampUtc = "TU";

        /// <summary>
        /// Used as a set: only key presence is tested by ContainsId, and Randomize stores true for
        /// every key.
        /// </summary>
        private Dictionary<int, bool> _dictionaryDeletedGlimpseSiteIds;

        private Dictionary<long, bool> _dictionaryDeletedTestIds;

        private Dictionary<int, bool> _dictionaryInactiveClientIds;

        /// <summary>
        /// Unlike the other sets, the value is the division's client id, which
        /// GetInactiveDivisionClientId returns when it is above 0; 0 means no client id is known.
        /// </summary>
        private Dictionary<int, int> _dictionaryInactiveDivisionIds;

        private Dictionary<int, bool> _dictionaryInactiveGlimpseSiteIds;

        private Dictionary<int, bool> _dictionaryInactiveProductIds;

        private Dictionary<long, bool> _dictionaryInactiveTestIds;
        private DateTime _timestampUtc;
        
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        
        /// <summary>
        /// Bounds the entry count of each randomized set; a drawn count of 0 leaves that set null
        /// rather than empty.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 1000);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100000);

        private static readonly RandomizeParameter RandomizeIdLong = new RandomizeParameter(RandomizeIdLongKey, 1, 1000000);

        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 1, 100);

        #region PROPERTIES (15) : INTRODUCED

        public DateTime TimestampUtc
        {
            get => _timestampUtc;
            set => _timestampUtc = value;
        }

        /// <summary>
        /// Each count treats a null set as 0, so the monitor output shows null and empty sets the
        /// same way.
        /// </summary>
        public int CountDeletedGlimpseSiteIds => _dictionaryDeletedGlimpseSiteIds?.Count ?? 0;

        public int CountDeletedTestIds => _dictionaryDeletedTestIds?.Count ?? 0;

        public int CountInactiveClientIds => _dictionaryInactiveClientIds?.Count ?? 0;

        public int CountInactiveDivisionIds => _dictionaryInactiveDivisionIds?.Count ?? 0;
        public int CountInactiveGlimpseSiteIds => _dictionaryInactiveGlimpseSiteIds?.Count ?? 0;
        public int CountInactiveProductIds => _dictionaryInactiveProductIds?.Count ?? 0;

        public int CountInactiveTestIds => _dictionaryInactiveTestIds?.Count ?? 0;

        /// <summary>
        /// The setters keep the caller's dictionary reference, so later changes the caller makes to
        /// it show up in lookups here.
        /// </summary>
        public Dictionary<int, bool> DictionaryDeletedGlimpseSiteIds
        {
            get => _dictionaryDeletedGlimpseSiteIds;
            set => _dictionaryDeletedGlimpseSiteIds = value;
        }

        public Dictionary<long, bool> DictionaryDeletedTestIds
        {
            get => _dictionaryDeletedTestIds;
            set => _dictionaryDeletedTestIds = value;
        }

        public Dictionary<int, bool> DictionaryInactiveClientIds
        {
            get => _dictionaryInactiveClientIds;
            set => _dictionaryInactiveClientIds = value;
        }

        public Dictionary<int, int> DictionaryInactiveDivisionIds
        {
            get => _dictionaryInactiveDivisionIds;
            set => _dictionaryInactiveDivisionIds = value;
        }

        public Dictionary<int, bool> DictionaryInactiveGlimpseSiteIds
        {
            get => _dictionaryInactiveGlimpseSiteIds;
            set => _dictionaryInactiveGlimpseSiteIds = value;
        }

        public Dictionary<int, bool> DictionaryInactiveProductIds
        {
            get => _dictionaryInactiveProductIds;
            set => _dictionaryInactiveProductIds = value;
        }

        public Dictionary<long, bool> DictionaryInactiveTestIds
        {
            get => _dictionaryInactiveTestIds;
            set => _dictionaryInactiveTestIds = value;
        }

        #endregion
        
        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 17;

        /// <summary>
        /// Every instance reports the same key value 0.
        /// </summary>
        public object Key => (byte)0;

        #region CONSTRUCTORS : INTRODUCED

        public FeederInactiveDeletedData()
        {
        }

        public FeederInactiveDeletedData(DateTime timestampUtc)
        {
            _timestampUtc = timestampUtc;
        }

        #endregion

        /// <summary>
        /// Passes this class's current version and version key to the shared helper, which builds
        /// the randomize parameters for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Performs no checks on the sets or the timestamp; every instance reports itself valid.
        /// </summary>
        public bool IsDataValid()
        {
            return true;
        }

        #region METHODS (15) : INTRODUCED - JSON

        /// <summary>
        /// Always writes CurrentVersion (5) as "V", not the instance's Version, so a JSON Read of
        /// this output takes the branch that keeps division client ids. Each dictionary is written
        /// as a list entry under its short key.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry("V", CurrentVersion)
                .AddEntryAsList(
                    JsonKeyDictionaryDeletedGlimpseSiteIds,
                    _dictionaryDeletedGlimpseSiteIds)
                .AddEntryAsList(
                    JsonKeyDictionaryDeletedTestIds,
                    _dictionaryDeletedTestIds)
                .AddEntryAsList(
                    JsonKeyDictionaryInactiveClientIds,
                    _dictionaryInactiveClientIds)
                .AddEntryAsList(
                    JsonKeyDictionaryInactiveDivisionIds,
                    _dictionaryInactiveDivisionIds)
                .AddEntryAsList(
                    JsonKeyDictionaryInactiveGlimpseSiteIds,
                    _dictionaryInactiveGlimpseSiteIds)
                .AddEntryAsList(
                    JsonKeyDictionaryInactiveProductIds,
                    _dictionaryInactiveProductIds)
                .AddEntryAsList(
                    JsonKeyDictionaryInactiveTestIds, _dictionaryInactiveTestIds)
                .AddEntry(JsonKeyTimestampUtc, _timestampUtc);
        }

        /// <summary>
        /// Reads every set by its key in the same way, except the division map, whose value type
        /// depends on the stored "V". The binary Read also routes through this method for version
        /// above 2.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);

            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryDeletedGlimpseSiteIds,
                out _dictionaryDeletedGlimpseSiteIds);
            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryDeletedTestIds,
                out _dictionaryDeletedTestIds);
            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryInactiveClientIds,
                out _dictionaryInactiveClientIds);

            // A missing "V" gives null, and GetValueOrDefault turns it into 0, so unversioned data
            // is read as the old bool-valued division map. Example: V=4 with {12:true} becomes
            // {12:0}.
            if (deserializer.GetByteNullable("V", default(byte?)).GetValueOrDefault() <= 4)
            {
                deserializer.GetDictionaryFromList(
                    JsonKeyDictionaryInactiveDivisionIds,
                    out Dictionary<int, bool> inactiveDivisionIds);

                // A null list stays null through the ?. operator, and every old value becomes
                // client id 0, which GetInactiveDivisionClientId reports as no client.
                _dictionaryInactiveDivisionIds = inactiveDivisionIds?
                    .ToDictionary(kvp => kvp.Key, kvp => 0);
            }
            else
            {
                deserializer.GetDictionaryFromList(
                    JsonKeyDictionaryInactiveDivisionIds,
                    out _dictionaryInactiveDivisionIds);
            }

            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryInactiveGlimpseSiteIds,
                out _dictionaryInactiveGlimpseSiteIds);
            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryInactiveProductIds,
                out _dictionaryInactiveProductIds);
            deserializer.GetDictionaryFromList(
                JsonKeyDictionaryInactiveTestIds,
                out _dictionaryInactiveTestIds);

            // A missing "TU" entry leaves the timestamp at default(DateTime).
            _timestampUtc = deserializer.GetDateTime(JsonKeyTimestampUtc, default(DateTime));
        }

        #endregion

        #region METHODS (15) : INTRODUCED - BINARY

        /// <summary>
        /// base.Write runs first, so the base record comes before this class's payload, and Read
        /// must consume them in the same order. Above version 2 the payload is the JSON form from
        /// the Write above, encoded as BSON.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            var version = Version;

            if (version > 2)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                // The version 2 and older layout is positional: Read expects exactly this order
                // (timestamp, then five sets), so reordering breaks every stored record of that
                // layout.
                writer.WriteDateTime(_timestampUtc);

                writer.WriteDictionary(_dictionaryDeletedGlimpseSiteIds);
                writer.WriteDictionary(_dictionaryDeletedTestIds);
                writer.WriteDictionary(_dictionaryInactiveGlimpseSiteIds);
                writer.WriteDictionary(_dictionaryInactiveProductIds);
                writer.WriteDictionary(_dictionaryInactiveTestIds);

                // The client set exists only from version 2, and the division map is never part of
                // this layout.
                if (version > 1)
                {
                    writer.WriteDictionary(_dictionaryInactiveClientIds);
                }

                writer.WriteEndOfRecord();
            }
        }

        /// <summary>
        /// Branches on Version as it stands after base.Read, so the base record must be read before
        /// anything else. Above version 2 the fields come from BSON through the JSON Read.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var version = Version;

            if (version > 2)
            {
                JsonObject.ReadBson(this, reader, true);

                return;
            }

            // Same field order as the binary Write for version 2 and below.
            reader.ReadDateTime(ref _timestampUtc);
            reader.ReadDictionary(ref _dictionaryDeletedGlimpseSiteIds);
            reader.ReadDictionary(ref _dictionaryDeletedTestIds);
            reader.ReadDictionary(ref _dictionaryInactiveGlimpseSiteIds);
            reader.ReadDictionary(ref _dictionaryInactiveProductIds);
            reader.ReadDictionary(ref _dictionaryInactiveTestIds);

            // The older layout may not carry these two sets, so they are cleared to stop values
            // from an earlier load of a reused instance from surviving. Division data is never
            // restored from this layout.
            _dictionaryInactiveClientIds = null;
            _dictionaryInactiveDivisionIds = null;

            if (version > 1)
            {
                reader.ReadDictionary(ref _dictionaryInactiveClientIds);
            }

            reader.ReadEndOfRecord();
        }

        #endregion

        #region METHODS (15) : INTRODUCED - HTML

        /// <summary>
        /// An id of 0 selects the summary form with plain counts only.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, 0);
        }

        /// <summary>
        /// With a positive id, the same id is checked against all seven sets, and " (FOUND)" is
        /// appended to each count whose set holds it. Example: id 42 held only in the deleted tests
        /// set gives "1,234 (FOUND)" on that row and bare counts elsewhere. The int-keyed sets are
        /// checked with (int)id.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, long id)
        {
            var htmlWriter = new HtmlWriter();

            htmlWriter.TableKeyValueRecord("Version", Version);
            htmlWriter.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.TwelveHourTime));

            if (id <= 0)
            {
                htmlWriter.TableKeyValueRecord("Count-Deleted-Glimpse-Site-Ids", $"{CountDeletedGlimpseSiteIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Deleted-Test-Ids", $"{CountDeletedTestIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Client-Ids", $"{CountInactiveClientIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Division-Ids", $"{CountInactiveDivisionIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Glimpse-Site-Ids", $"{CountInactiveGlimpseSiteIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Product-Ids", $"{CountInactiveProductIds:n0}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Test-Ids", $"{CountInactiveTestIds:n0}");
            }
            else
            {
                htmlWriter.TableKeyValueRecord("Count-Deleted-Glimpse-Site-Ids", $"{CountDeletedGlimpseSiteIds:n0}{(ContainsDeletedGlimpseSiteId((int)id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Deleted-Test-Ids", $"{CountDeletedTestIds:n0}{(ContainsDeletedTestId(id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Client-Ids", $"{CountInactiveClientIds:n0}{(ContainsInactiveClientId((int)id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Division-Ids", $"{CountInactiveDivisionIds:n0}{(ContainsInactiveDivisionId((int)id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Glimpse-Site-Ids", $"{CountInactiveGlimpseSiteIds:n0}{(ContainsInactiveGlimpseSiteId((int)id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Product-Ids", $"{CountInactiveProductIds:n0}{(ContainsInactiveProductId((int)id) ? " (FOUND)" : string.Empty)}");
                htmlWriter.TableKeyValueRecord("Count-Inactive-Test-Ids", $"{CountInactiveTestIds:n0}{(ContainsInactiveTestId(id) ? " (FOUND)" : string.Empty)}");
            }

            return htmlWriter.ToString();
        }

        #endregion

        #region METHODS (15) : INTRODUCED - EQUALS

        /// <summary>
        /// Two snapshots are equal only when the base part, the timestamp and all seven sets match,
        /// with each set compared by EqualsDictionary.
        /// </summary>
        public bool Equals(FeederInactiveDeletedData other)
        {
            var equals = base.Equals(other) &&
                         _timestampUtc.Equals(other._timestampUtc) &&
                         EqualsDictionary(_dictionaryDeletedGlimpseSiteIds, other._dictionaryDeletedGlimpseSiteIds) &&
                         EqualsDictionary(_dictionaryDeletedTestIds, other._dictionaryDeletedTestIds) &&
                         EqualsDictionary(_dictionaryInactiveClientIds, other._dictionaryInactiveClientIds) &&
                         EqualsDictionary(_dictionaryInactiveDivisionIds, other._dictionaryInactiveDivisionIds) &&
                         EqualsDictionary(_dictionaryInactiveGlimpseSiteIds, other._dictionaryInactiveGlimpseSiteIds) &&
                         EqualsDictionary(_dictionaryInactiveProductIds, other._dictionaryInactiveProductIds) &&
                         EqualsDictionary(_dictionaryInactiveTestIds, other._dictionaryInactiveTestIds);
            return equals;
        }

        /// <summary>
        /// Compares by contents. A null dictionary counts as 0 entries, so null and empty compare
        /// equal. Example: null vs {} gives counts 0 and 0, the loop is skipped, and the result is
        /// true.
        /// </summary>
        private static bool EqualsDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary,
            IDictionary<TKey, TValue> otherDictionary)
        {
            if (ReferenceEquals(dictionary, otherDictionary))
            {
                return true;
            }

            var count = dictionary?.Count ?? 0;
            var otherCount = otherDictionary?.Count ?? 0;

            if (count != otherCount)
            {
                return false;
            }

            // otherDictionary is only used when the counts are equal and above zero, so it cannot be
            // null at this point.
            if (count > 0)
            {
                foreach (var kvp in dictionary)
                {
                    if (!otherDictionary.TryGetValue(kvp.Key, out TValue value))
                        return false;

                    // Values are compared too, so two division maps with the same division ids but
                    // different client ids are unequal.
                    if (!EqualityComparer<TValue>.Default.Equals(kvp.Value, value))
                        return false;
                }
            }

            return true;
        }

        #endregion

        #region METHODS (15) : INTRODUCED - IRANDOMIZE

        /// <summary>
        /// The version is drawn first because it decides which sets exist: the five base sets
        /// always; the client set from version 2; the division map from version 4. Version 4
        /// division values are random ids, and later versions use 0.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);

            _dictionaryDeletedGlimpseSiteIds = RandomizeDictionaryInt(parameters);
            _dictionaryDeletedTestIds = RandomizeDictionaryLong(parameters);
            _dictionaryInactiveGlimpseSiteIds = RandomizeDictionaryInt(parameters);
            _dictionaryInactiveProductIds = RandomizeDictionaryInt(parameters);
            _dictionaryInactiveTestIds = RandomizeDictionaryLong(parameters);

            var version = Version;

            // Cleared up front so sets that don't apply to the drawn version stay null instead of
            // keeping earlier contents.
            _dictionaryInactiveClientIds = null;
            _dictionaryInactiveDivisionIds = null;

            if (version > 1)
            {
                _dictionaryInactiveClientIds = RandomizeDictionaryInt(parameters);

                if (version > 3)
                {
                    _dictionaryInactiveDivisionIds = version <= 4
                        ? RandomizeDictionaryInt(parameters, () => RandomizeUtility.RandomInt(parameters, RandomizeId))
                        : RandomizeDictionaryInt(parameters, () => 0);
                }
            }
        }

        /// <summary>
        /// Bool-valued form used for the plain ID sets, where each stored value is true.
        /// </summary>
        private Dictionary<int, bool> RandomizeDictionaryInt(IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeDictionaryInt(parameters, () => true);
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when the drawn count is 0. Ids are drawn with
        /// replacement and assigned through the indexer, so repeats overwrite: count 3 with ids 7,
        /// 7, 9 yields 2 entries.
        /// </summary>
        private Dictionary<int, TValue> RandomizeDictionaryInt<TValue>(IDictionary<string, RandomizeParameter> parameters, Func<TValue> getValueFunc)
        {
            Dictionary<int, TValue> dictionary = null;
            var count = RandomizeUtility.RandomInt(parameters, RandomizeCount);

            if (0 < count)
            {
                dictionary = new Dictionary<int, TValue>(count);

                for (var index = 0; index < count; ++index)
                    dictionary[RandomizeUtility.RandomInt(parameters, RandomizeId)] = getValueFunc();
            }

            return dictionary;
        }

        /// <summary>
        /// Same scheme as the int version, with ids drawn from the long range and every value set
        /// to true; duplicate draws likewise shrink the final size.
        /// </summary>
        private Dictionary<long, bool> RandomizeDictionaryLong(IDictionary<string, RandomizeParameter> parameters)
        {
            Dictionary<long, bool> dictionary = null;
            var count = RandomizeUtility.RandomInt(parameters, RandomizeCount);

            if (0 < count)
            {
                dictionary = new Dictionary<long, bool>(count);

                for (var index = 0; index < count; ++index)
                    dictionary[RandomizeUtility.RandomLong(parameters, RandomizeIdLong)] = true;
            }

            return dictionary;
        }

        #endregion

        #region METHODS - IS

        /// <summary>
        /// The Is methods are thin public wrappers over the private lookups, so a set that was
        /// never loaded (null) reports false.
        /// </summary>
        public bool IsClientInactive(int clientId)
        {
            return ContainsInactiveClientId(clientId);
        }

        public bool IsDivisionInactive(int divisionId)
        {
            return ContainsInactiveDivisionId(divisionId);
        }

        public bool IsGlimpseSiteDeleted(int siteId)
        {
            return ContainsDeletedGlimpseSiteId(siteId);
        }
        
        public bool IsGlimpseSiteInactive(int siteId)
        {
            return ContainsInactiveGlimpseSiteId(siteId);
        }

        public bool IsTestDeleted(long testId)
        {
            return ContainsDeletedTestId(testId);
        }

        /// <summary>
        /// True when the test id is listed as inactive; otherwise, when a flyweight is given, true
        /// if it is not IsActiveActual, or its division is listed, or its product is listed.
        /// Example: IsActiveActual true and DivisionId 5 listed gives true. With a null flyweight
        /// only the test id set is consulted, and the deleted tests set is never checked here.
        /// </summary>
        public bool IsTestInactive(long testId, FeederTestFlyweight testFlyweight)
        {
            return ContainsInactiveTestId(testId) ||
                   (testFlyweight != null &&
                       (!(testFlyweight.IsActiveActual &&
                            !ContainsInactiveDivisionId(testFlyweight.DivisionId)) ||
                           ContainsInactiveProductId(testFlyweight.ProductId)));
        }

        /// <summary>
        /// Gives a value only when the division is listed and its stored client id is above 0.
        /// Entries read from version 4 or older JSON carry 0, so they give null even though
        /// IsDivisionInactive is true for them.
        /// </summary>
        public int? GetInactiveDivisionClientId(int divisionId)
        {
            return _dictionaryInactiveDivisionIds != null &&
                   _dictionaryInactiveDivisionIds.TryGetValue(divisionId, out var clientId) && clientId > 0
                ? clientId
                : default(int?);
        }

        #endregion

        /// <summary>
        /// Shared null-safe lookup: a null dictionary counts as not containing the id, and values
        /// are ignored.
        /// </summary>
        private bool ContainsId<T, TValue>(T id, Dictionary<T, TValue> dictionary) => dictionary?.ContainsKey(id) ?? false;

        private bool ContainsDeletedGlimpseSiteId(int id) => ContainsId(id, _dictionaryDeletedGlimpseSiteIds);

        private bool ContainsDeletedTestId(long id) => ContainsId(id, _dictionaryDeletedTestIds);

        private bool ContainsInactiveClientId(int id) => ContainsId(id, _dictionaryInactiveClientIds);

        private bool ContainsInactiveDivisionId(int id) => ContainsId(id, _dictionaryInactiveDivisionIds);

        private bool ContainsInactiveGlimpseSiteId(int id) => ContainsId(id, _dictionaryInactiveGlimpseSiteIds);

        private bool ContainsInactiveProductId(int id) => ContainsId(id, _dictionaryInactiveProductIds);

        private bool ContainsInactiveTestId(long id) => ContainsId(id, _dictionaryInactiveTestIds);
    }
}
