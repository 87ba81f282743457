/*
 * Tracks cookies seen for a synthetic node. It keeps a running count and byte total for every
 * parsed cookie, plus a dictionary of cookie metrics keyed by cookie key, which Add and the JSON
 * reader hold to ten entries. Add feeds in raw cookie strings, Clear resets the state, and the
 * JSON Read and Randomize call Clear before refilling it. The count, the byte total and the
 * dictionary are carried together through binary and compact JSON array forms, an HTML monitor
 * table, deep cloning, equality and a merge into another instance. The count and byte total can
 * cover more cookies than the dictionary holds.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(62)]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    public class SyntheticNodeCookieDictionary : BaseVersionedData
        , ICloneable
        , IEquatable<SyntheticNodeCookieDictionary>
        , IJsonReaderWriter
        , IJsonReader
        , IJsonWriter
        , IRandomize
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The JSON array form has four slots: version, cookie count, byte total and cookie list.
        /// </summary>
        private const int JsonSizeV1 = 4;

        private const string JsonKeyCookies = "C";
        private const string JsonKeyCountBytes = "B";
        private const string JsonKeyListCookies = "L";

        private const byte ByteKeyCookies = 1;
        private const byte ByteKeyCountBytes = 2;
        private const byte ByteKeyListCookies = 3;

        private const int DictionaryCookiesMaxItems = 255;

        /// <summary>
        /// Counts every parsed cookie, including count-only ones kept out of the dictionary. Add
        /// stops at 50, well inside the byte range.
        /// </summary>
        private byte _countCookies;
        /// <summary>
        /// Sum of trimmed cookie-string lengths from Add, or of the metrics' CountBytes when
        /// Randomize builds a dictionary.
        /// </summary>
        private int _countBytes;
        /// <summary>
        /// Keyed by each metric's CookieKey. It stays null until the first dictionary cookie is
        /// stored, and Clear empties it rather than setting it to null.
        /// </summary>
        private Dictionary<String, SyntheticNodeCookieMetric> _dictionaryCookies;

        [CPMember(ByteKeyCountBytes, JsonKey = JsonKeyCountBytes)]
        [DataMember]
        public int CountBytes
        {
            get { return _countBytes; }
            set { _countBytes = value; }
        }
        /// <summary>
        /// Number repeat cookies during multiple redirects.
        /// </summary>
        [CPMember(ByteKeyCookies, JsonKey = JsonKeyCookies)]
        [DataMember]
        public byte CountCookies
        {
            get { return _countCookies; }
            set { _countCookies = value; }
        }
        /// <summary>
        /// The entry count is narrowed to a byte without overflow checking, so 256 entries would
        /// read as 0, and a null dictionary also reads as 0. The copy constructor, JSON Write,
        /// Equals and Copy all use this to decide whether to touch the dictionary.
        /// </summary>
        public byte CountDictionaryCookies
        {
            get
            {
                return null != _dictionaryCookies ? unchecked((byte)_dictionaryCookies.Count) : unchecked((byte)0);
            }
        }
        [CPMember(ByteKeyListCookies, JsonKey = JsonKeyListCookies, SerializeDictionaryValues = "CookieKey", Max = 255)]
        [DataMember]
        public Dictionary<String, SyntheticNodeCookieMetric> DictionaryCookies
        {
            get { return _dictionaryCookies; }
            set { _dictionaryCookies = value; }
        }
        #region BaseVersionedData Data-Members
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        #endregion
        public SyntheticNodeCookieDictionary()
        {
        }
        /// <summary>
        /// Deep copy: each metric is cloned, so later changes to the copy's metrics do not reach
        /// the source. When the source dictionary is null or empty, the new instance keeps a null
        /// dictionary.
        /// </summary>
        public SyntheticNodeCookieDictionary(SyntheticNodeCookieDictionary copyFrom)
            : base(copyFrom)
        {
            _countBytes = copyFrom._countBytes;
            _countCookies = copyFrom._countCookies;

            byte countDictionaryCookies = copyFrom.CountDictionaryCookies;
            if (0 < countDictionaryCookies)
            {
                _dictionaryCookies = new Dictionary<String, SyntheticNodeCookieMetric>(1 + countDictionaryCookies);
                foreach (KeyValuePair<String, SyntheticNodeCookieMetric> pair in copyFrom._dictionaryCookies)
                {
                    _dictionaryCookies.Add(pair.Key, (SyntheticNodeCookieMetric)pair.Value.Clone());
                }
            }
        }

        /// <summary>
        /// Selects randomize parameters for the requested version through RandomizeUtility, using
        /// this type's version key and current version.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #region BinaryReaderWriter
        /// <summary>
        /// Runs after the base data is written. The order is count byte, then byte total as Int32,
        /// then the dictionary, and it must match Read exactly.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(_countCookies);
            writer.Write(_countBytes);
            BinaryFileUtility.WriteDictionary1(writer, _dictionaryCookies);
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _countCookies = reader.ReadByte();
            _countBytes = reader.ReadInt32();
            BinaryFileUtility.ReadDictionary1(reader, ref _dictionaryCookies, 0);
        }
        #endregion
        #region IJsonReaderWriter
        /// <summary>
        /// When the cookie count is zero, this emits only a default JsonObject, even if the
        /// dictionary has entries. Otherwise it emits the four-slot array; for example, two cookies
        /// totalling 180 bytes with no dictionary give [Version, 2, 180, empty JsonObject].
        /// </summary>
        public void Write(out JsonObject writer)
        {
            if (0 == _countCookies)
            {
                writer = new JsonObject();

                return;
            }

            List<JsonObject> json = new List<JsonObject>(JsonSizeV1);

            json.Add(new JsonObject(Version));
            json.Add(new JsonObject(_countCookies));
            json.Add(new JsonObject(_countBytes));

            int cookieCount = CountDictionaryCookies;

            if (0 < cookieCount)
            {
                List<JsonObject> list = new List<JsonObject>(cookieCount);
                JsonObject json1 = null;

                foreach (KeyValuePair<string, SyntheticNodeCookieMetric> cookie in _dictionaryCookies)
                {
                    // Each metric writes itself. No key is written separately, because Read
                    // rebuilds it from the metric's CookieKey.
                    cookie.Value.Write(out json1);
                    list.Add(json1);
                }

                json.Add(new JsonObject(list));
            }
            else
            {
                // Keeps the array at four slots so Read always finds a fourth element. Read skips
                // it when its ArrayObject is null.
                json.Add(new JsonObject());
            }

            writer = new JsonObject(json);
        }
        /// <summary>
        /// Any non-array input, such as the default object Write emits for zero cookies, leaves the
        /// instance cleared.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();

            if (!reader.IsArray)
            {
                return;
            }

            // Checks the array against the four-slot layout before indexing into it.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> json = reader.ArrayObject;
            int jsonIndex = 0;

            Version = unchecked((byte)json[jsonIndex++].IntegerObject);
            _countCookies = unchecked((byte)json[jsonIndex++].IntegerObject);
            _countBytes = (int)json[jsonIndex++].IntegerObject;

            SyntheticNodeCookieMetric cookie;
            IList<JsonObject> list = json[jsonIndex++].ArrayObject;
            if (list != null)
            {
                int cookieCount = list.Count;
                if (_dictionaryCookies == null)
                {
                    _dictionaryCookies = new Dictionary<String, SyntheticNodeCookieMetric>(1 + cookieCount);
                }

                for (int index = 0; index < cookieCount; ++index)
                {
                    cookie = new SyntheticNodeCookieMetric();
                    cookie.Read(list[index]);

                    // Only the first ten distinct keys are stored. Once ten entries exist, later
                    // metrics are dropped, even those whose key is already present. Below ten, a
                    // repeated key replaces the earlier metric, whereas Add keeps the first one.
                    if (10 > _dictionaryCookies.Count)
                    {
                        _dictionaryCookies[cookie.CookieKey] = cookie;
                    }
                }
            }
        }
        #endregion
        #region IMonitorRecord
        /// <summary>
        /// Renders a key/value HTML table only when the cookie count is above zero; otherwise it
        /// returns a non-breaking space so the monitor cell is not empty. Dictionary entries are
        /// rendered as a nested block by the monitor query helper.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = null;

            if (0 < _countCookies)
            {
                writer = new HtmlWriter();
                writer.Table().TableKeyValueHeader();
                writer.TableKeyValueRecord("Count-Cookies", _countCookies);
                writer.TableKeyValueRecord("Count-Bytes", _countBytes);
                if (_dictionaryCookies != null)
                {
                    writer.TableKeyValueRecord("Cookies", MonitorQuerySingleton.GetMonitorHeaderContentFooter<String, SyntheticNodeCookieMetric>(
                        format, _dictionaryCookies));
                }
                writer.TableEnd();
            }

            return writer != null ? writer.ToString() : "&nbsp;";
        }
        #endregion
        #region ICloneable
        public object Clone()
        {
            return new SyntheticNodeCookieDictionary(this);
        }
        #endregion
        #region IEquatable<SyntheticNodeCookieDictionary>
        /// <summary>
        /// Matches when both counts and the dictionary size agree and every key here is found in
        /// the other dictionary with an equal metric. Equal sizes plus all keys found means the key
        /// sets match. Two null-or-empty dictionaries compare equal.
        /// </summary>
        public bool Equals(SyntheticNodeCookieDictionary other)
        {
            bool equal = _countCookies.Equals(other._countCookies) && _countBytes.Equals(other._countBytes)
                && CountDictionaryCookies.Equals(other.CountDictionaryCookies);
            if (equal && 0 < CountDictionaryCookies)
            {
                SyntheticNodeCookieMetric otherCookie;
                foreach (KeyValuePair<String, SyntheticNodeCookieMetric> pair in _dictionaryCookies)
                {
                    equal = other._dictionaryCookies.TryGetValue(pair.Key, out otherCookie) && pair.Value.Equals(otherCookie);
                    if (!equal)
                    {
                        break;
                    }
                }
            }

            return equal;
        }
        #endregion
        #region IRandomize
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        public const String RandomizeVersionKey = "SyntheticNodeCookieDictionary.Version";

        public const String RandomizeCountBytesKey = "SyntheticNodeCookieDictionary.CountBytes";
        public const String RandomizeCountCookiesKey = "SyntheticNodeCookieDictionary.CountCookies";
        public const String RandomizeHasDictionaryCookiesKey = "SyntheticNodeCookieDictionary.HasDictionaryCookies";

        static readonly RandomizeParameter RandomizeCountBytes = new RandomizeParameter(RandomizeCountBytesKey, 10, 1000);
        static readonly RandomizeParameter RandomizeCountCookies = new RandomizeParameter(RandomizeCountCookiesKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);
        internal static readonly RandomizeParameter RandomizeHasDictionaryCookies = new BooleanRandomizeParameter(RandomizeHasDictionaryCookiesKey);
        #endregion
        #region Randomize
        /// <summary>
        /// Clear runs first so _countBytes starts at zero before metric sizes are summed into it. A
        /// zero cookie count leaves everything else cleared. Otherwise a random flag chooses
        /// between a random dictionary sized from _countCookies, whose metrics supply the byte
        /// total, and a randomly drawn byte total with no dictionary.
        /// </summary>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _countCookies = RandomizeUtility.RandomByte(parameters, RandomizeCountCookies);
            if (0 < _countCookies)
            {
                bool hasDictionaryCookies = RandomizeUtility.RandomBoolean(parameters, RandomizeHasDictionaryCookies);
                if (hasDictionaryCookies)
                {
                    RandomizeUtility.RandomizeDictionary<String, SyntheticNodeCookieMetric>(ref _dictionaryCookies, parameters, _countCookies);
                    if (null != _dictionaryCookies)
                    {
                        foreach (KeyValuePair<String, SyntheticNodeCookieMetric> pair in _dictionaryCookies)
                        {
                            _countBytes += pair.Value.CountBytes;
                        }
                    }
                }
                else
                {
                    _countBytes = RandomizeUtility.RandomInt(parameters, RandomizeCountBytes);
                }
            }
        }
        #endregion
        #region IBinaryDictionaryValidation
        /// <summary>
        /// Validates the base version first, then the version of each dictionary value.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateDictionaryValueOnlyVersion<String, SyntheticNodeCookieMetric>(_dictionaryCookies);
        }
        #endregion
        #region Copy
        /// <summary>
        /// Merges this instance into other, not the reverse. Counts and byte totals are added onto
        /// other's, and each metric is cloned into other's dictionary, replacing any metric with
        /// the same key.
        /// </summary>
        public void Copy(SyntheticNodeCookieDictionary other)
        {
            other._countCookies += _countCookies;
            other._countBytes += _countBytes;

            if (0 < CountDictionaryCookies)
            {
                if (null == other._dictionaryCookies)
                {
                    other._dictionaryCookies = new Dictionary<String, SyntheticNodeCookieMetric>(1 + CountDictionaryCookies);
                }

                foreach (KeyValuePair<String, SyntheticNodeCookieMetric> pair in _dictionaryCookies)
                {
                    other._dictionaryCookies[pair.Key] = (SyntheticNodeCookieMetric)pair.Value.Clone();
                }
            }
        }
        #endregion
        #region CookieDictionary
        /// <summary>
        /// Adds a new cookie to this dictionary.
        /// </summary>
        /// <param name="cookieData">Har cookie data.</param>
        /// <param name="addToDictionary">Whether to add this cookie to the dictionary; otherwise, the cookie metric is ignored.</param>
        /// <returns><c>true</c>if the har-cookie data is successfully parsed; otherwise, <c>false</c>.</returns>
        public bool Add(String cookieData, bool addToDictionary)
        {
            if (null == cookieData)
            {
                throw new ArgumentNullException("cookieData");
            }
            // We allow MAX-50 cookie-data per dictionary.
            if (50 <= _countCookies)
            {
                return false;
            }

            // Trimming first means the byte total counts only the trimmed text, so "  a=b  " adds
            // 3.
            cookieData = cookieData.Trim();
            SyntheticNodeCookieMetric cookieMetric;
            HarCookie harCookie;
            // An unparseable string changes nothing and makes Add return false.
            bool harCookieParsed = HarCookie.TryParseResponse(cookieData, out harCookie);
            if (harCookieParsed)
            {
               // CookieDictionary: This is a grand sum collection of cookie-bytes of all cookie-metric records,
               // complete with all the cookie attributes, both dictionary cookies and count-only.
                _countBytes += cookieData.Length;
                ++_countCookies;

                // CookieDictionary: For Dictionary cookies, the maximum number of cookies allowed is 10.
                // The primary key of this dictionary is the CookieKey; the first cookie with a given key is kept.
                if (addToDictionary && 10 > CountDictionaryCookies)
                {
                    cookieMetric = new SyntheticNodeCookieMetric(harCookie.Name, harCookie.Value, harCookie.Expires);
                    if (null == _dictionaryCookies)
                    {
                        // Created lazily, so instances that never store a dictionary cookie keep a
                        // null dictionary.
                        _dictionaryCookies = new Dictionary<String, SyntheticNodeCookieMetric>();
                    }

                    if (!_dictionaryCookies.ContainsKey(cookieMetric.CookieKey))
                    {
                        _dictionaryCookies.Add(cookieMetric.CookieKey, cookieMetric);
                    }
                }
            }

            return harCookieParsed;
        }
        /// <summary>
        /// Zeroes both counts and empties the dictionary in place, keeping the existing Dictionary
        /// instance rather than replacing it.
        /// </summary>
        public void Clear()
        {
            _countCookies = 0;
            _countBytes = 0;

            if (_dictionaryCookies != null)
            {
                _dictionaryCookies.Clear();
            }
        }
        #endregion
    }
}
