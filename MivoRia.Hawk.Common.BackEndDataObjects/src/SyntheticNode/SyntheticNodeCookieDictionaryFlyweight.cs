/*
 * Gathers cookie statistics for a synthetic node: a cookie count capped at 50, the total byte
 * length of the cookie text, and a keyed dictionary of up to 10 per-cookie metric objects. Add
 * parses a cookie request string and updates all three, and the count also covers cookies that
 * were not put into the dictionary. Copy merges this instance's figures into another one. The rest
 * gives the versioned-data behaviour: binary and JSON array round trips, cloning, equality, random
 * test data and an HTML monitor view. Read and Randomize call Clear first, which resets the
 * counters but keeps and empties any existing dictionary instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable, CPDataContract(60)]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    public class SyntheticNodeCookieDictionaryFlyweight : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeCookieDictionaryFlyweight>, IJsonReaderWriter, IRandomize
    {
        #region CODE ANALYSIS

        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Add never raises CountCookies past this value and returns false at once when it is
        /// already reached.
        /// </summary>
        public const int MaxCookies = 50;

        /// <summary>
        /// Limit on dictionary entries that Add and the JSON Read will create.
        /// </summary>
        public const int MaxDictionaryCookies = 10;

        public const string RandomizeVersionKey = "SyntheticNodeCookieDictionaryFlyweight.Version";

        public const string RandomizeCountBytesKey = "SyntheticNodeCookieDictionaryFlyweight.CountBytes";

        public const string RandomizeCountCookiesKey = "SyntheticNodeCookieDictionaryFlyweight.CountCookies";

        public const string RandomizeHasDictionaryCookiesKey = "SyntheticNodeCookieDictionaryFlyweight.HasDictionaryCookies";
        
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        private static readonly RandomizeParameter RandomizeCountBytes = new RandomizeParameter(RandomizeCountBytesKey, 10, 1000);

        private static readonly RandomizeParameter RandomizeCountCookies = new RandomizeParameter(RandomizeCountCookiesKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);

        internal static readonly RandomizeParameter RandomizeHasDictionaryCookies = new BooleanRandomizeParameter(RandomizeHasDictionaryCookiesKey);

        #endregion

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #region JSON

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        internal const int JsonSizeV1 = 3;
        private const string JsonKeyCookies = "C";
        private const string JsonKeyCountBytes = "B";
        private const string JsonKeyListCookies = "L";

        private const byte ByteKeyCookies = 1;
        private const byte ByteKeyCountBytes = 2;
        private const byte ByteKeyListCookies = 3;

        #endregion

        /// <summary>
        /// Equals the byte range that the cast in CountDictionaryCookies can report.
        /// </summary>
        private const int DictionaryCookiesMaxItems = Byte.MaxValue;

        #region Members

        private byte _countCookies;

        [CPMember(ByteKeyCookies, JsonKey = JsonKeyCookies)]
        [DataMember(IsRequired = false)]
        public byte CountCookies
        {
            get { return _countCookies; }
            set { _countCookies = value; }
        }

        private int _countBytes;

        [CPMember(ByteKeyCountBytes, JsonKey = JsonKeyCountBytes)]
        [DataMember(IsRequired = false)]
        public int CountBytes
        {
            get { return _countBytes; }
            set { _countBytes = value; }
        }

        // Actually stored on binary as dictionary, saving the key also 
        public byte CountDictionaryCookies
        {
            // Reports 0 for a null dictionary, so callers can test the count without a null check.
            get { return (byte) (null != _dictionaryCookies ? _dictionaryCookies.Count : 0); }
        }

        private Dictionary<string, SyntheticNodeCookieMetricFlyweight> _dictionaryCookies;
        [CPMember(ByteKeyListCookies, JsonKey = JsonKeyListCookies, SerializeDictionaryValues = "CookieKey", Max = DictionaryCookiesMaxItems)]
        [DataMember(IsRequired = false)]
        public Dictionary<string, SyntheticNodeCookieMetricFlyweight> DictionaryCookies
        {
            get { return _dictionaryCookies; }
            set { _dictionaryCookies = value; }
        }

        #endregion

        #region Ctor

        public SyntheticNodeCookieDictionaryFlyweight()
        {
        }

        /// <summary>
        /// Clones each metric value, so the copy shares no metric objects with the source. If the
        /// source has no entries, the copy's dictionary stays null even when the source held an
        /// empty instance.
        /// </summary>
        public SyntheticNodeCookieDictionaryFlyweight(SyntheticNodeCookieDictionaryFlyweight copyFrom)
            : base(copyFrom)
        {
            _countBytes = copyFrom._countBytes;
            _countCookies = copyFrom._countCookies;
            byte countDictionaryCookies = copyFrom.CountDictionaryCookies;
            if (0 < countDictionaryCookies)
            {
                _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + countDictionaryCookies);
                foreach (var keyValuePair in copyFrom._dictionaryCookies)
                {
                    _dictionaryCookies.Add(keyValuePair.Key, (SyntheticNodeCookieMetricFlyweight)keyValuePair.Value.Clone());
                }
            }
        }
        #endregion

        #region GetVersionParameters

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Binary Write/Read

        /// <summary>
        /// Field order here must match Read: base data, cookie count as one byte, byte total as
        /// Int32, then the dictionary.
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
            BinaryFileUtility.ReadDictionary1(reader, ref _dictionaryCookies);
        }

        #endregion

        #region JSON Write/Read

        /// <summary>
        /// With no cookies counted this writes an empty object instead of an array. Read treats
        /// that as a cleared instance because it returns on non-array input. Otherwise the array
        /// has four entries: version, cookie count, byte total, and the list of metric objects.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            if (0 == _countCookies) // Also countBytes is going to be 0
            {
                writer = new JsonObject();
                return;
            }

            List<JsonObject> jsonObjects = new List<JsonObject>(JsonSizeV1);
            jsonObjects.Add(new JsonObject(Version));
            jsonObjects.Add(new JsonObject(_countCookies));
            jsonObjects.Add(new JsonObject(_countBytes));

            int countDictionaryCookies = CountDictionaryCookies;
            if (0 < countDictionaryCookies)
            {
                var listCookies = new List<JsonObject>(countDictionaryCookies);
                JsonObject jsonValueObject = null;
                foreach (var keyValue in _dictionaryCookies)
                {
                    keyValue.Value.Write(out jsonValueObject);
                    listCookies.Add(jsonValueObject);
                }

                jsonObjects.Add(new JsonObject(listCookies));
            }
            else
            {
                // An empty object keeps the fourth slot present, so Read's fixed positions still
                // line up; Read skips the list when the slot's ArrayObject is null.
                jsonObjects.Add(new JsonObject());
            }

            writer = new JsonObject(jsonObjects);
        }

        /// <summary>
        /// Positions are read in the order Write uses them. Metrics after the tenth dictionary
        /// entry are parsed but dropped. A metric whose CookieKey repeats one already stored
        /// replaces it while there is room.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();
            if (!reader.IsArray) return;
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> jsonArrayMonitors = reader.ArrayObject;

            int index = 0;
            Version = (byte)jsonArrayMonitors[index++].IntegerObject;
            _countCookies = (byte)jsonArrayMonitors[index++].IntegerObject;
            _countBytes = (int)jsonArrayMonitors[index++].IntegerObject;

            SyntheticNodeCookieMetricFlyweight cookieMetric;
            IList<JsonObject> jsonArrayValues = jsonArrayMonitors[index++].ArrayObject;
            if (jsonArrayValues != null)
            {
                int countDictionaryCookies = jsonArrayValues.Count;

                if (_dictionaryCookies == null)
                {
                    _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + countDictionaryCookies);
                }
                for (int i = 0; i < countDictionaryCookies; i++)
                {
                    cookieMetric = new SyntheticNodeCookieMetricFlyweight();
                    cookieMetric.Read(jsonArrayValues[i]);
                    // Once 10 entries are held, a further metric is skipped even when its key is
                    // already present.
                    if (MaxDictionaryCookies > _dictionaryCookies.Count)
                    {
                        _dictionaryCookies[cookieMetric.CookieKey] = cookieMetric;
                    }
                }
            }
        }

        #endregion

        #region GetMonitorContent

        /// <summary>
        /// Builds a key/value table only when cookies were counted. Otherwise it returns a
        /// non-breaking-space entity, so the surrounding cell is not left empty.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter result = null;

            if (0 < _countCookies)
            {
                result = new HtmlWriter();
                result.Table().TableKeyValueHeader();
                result.TableKeyValueRecord("Count-Cookies", _countCookies);
                result.TableKeyValueRecord("Count-Bytes", _countBytes);
                if (_dictionaryCookies != null)
                {
                    result.TableKeyValueRecord("Cookies", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryCookies));
                }
                result.TableEnd();
            }
            if (null == result)
                return "&nbsp;";

            return result.ToString();
        }

        #endregion

        #region ICloneable, IEquatable

        public object Clone()
        {
            return new SyntheticNodeCookieDictionaryFlyweight(this);
        }

        /// <summary>
        /// Version is not compared. Equal dictionary counts plus every local key being found in the
        /// other instance with an equal value means both hold the same key set.
        /// </summary>
        public bool Equals(SyntheticNodeCookieDictionaryFlyweight other)
        {
            bool result =
                _countCookies.Equals(other._countCookies)
                && _countBytes.Equals(other._countBytes)
                && CountDictionaryCookies.Equals(other.CountDictionaryCookies)
                ;
            if (result && 0 < CountDictionaryCookies)
            {
                SyntheticNodeCookieMetricFlyweight other1;
                foreach (var keyValuePair in _dictionaryCookies)
                {
                    result = other._dictionaryCookies.TryGetValue(keyValuePair.Key, out other1) && keyValuePair.Value.Equals(other1);
                    if (!result) break;
                }
            }
            return result;
        }

        #endregion

        #region Randomize

        /// <summary>
        /// After Clear, a zero cookie count leaves the byte total at 0, which matches what JSON
        /// Write assumes. With cookies, either the dictionary is filled with that many random
        /// entries and their byte counts are summed, or a random byte total is drawn on its own.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _countCookies = RandomizeUtility.RandomByte(parameters, RandomizeCountCookies);

            if (0 < _countCookies)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDictionaryCookies))
                {
                    RandomizeUtility.RandomizeDictionary(ref _dictionaryCookies, parameters, _countCookies);
                    if (_dictionaryCookies != null)
                    {
                        foreach (var keyValuePair in _dictionaryCookies)
                        {
                            // _countBytes is 0 after Clear, so this sum is the whole total.
                            _countBytes += keyValuePair.Value.CountBytes;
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

        #region ValidateVersion

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryCookies);
        }

        #endregion

        #region Copy, Add, Clear

        /// <summary>
        /// The data flows from this instance into other: its counts are added to other's, and its
        /// metrics are cloned into other's dictionary, replacing entries with the same key and
        /// keeping the rest.
        /// </summary>
        public void Copy(SyntheticNodeCookieDictionaryFlyweight other)
        {
            other._countBytes += _countBytes;
            other._countCookies += _countCookies;

            if (0 < CountDictionaryCookies) // Cookies counter is for all cookies including the ones over dictionary max
            {
                if (null == other._dictionaryCookies)
                    other._dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + CountDictionaryCookies);
                // Lost information of which cookies were added over the max
                foreach (var keyValuePair in _dictionaryCookies)
                {
                    other._dictionaryCookies[keyValuePair.Key] = (SyntheticNodeCookieMetricFlyweight)keyValuePair.Value.Clone();
                }
            }
        }

        /// <summary>
        /// Null input throws. Otherwise the call returns the parse result, which can be true even
        /// when no counts changed. The trimmed length is added to the byte total once per call.
        /// Example: with a count of 48 and text that parses to three cookies, the count stops at
        /// 50. All three are still offered to the dictionary when addToDictionary is set.
        /// </summary>
        public bool Add(string cookieData, bool addToDictionary)
        {
            if (null == cookieData)
                throw new ArgumentNullException("cookieData");
            if (MaxCookies <= _countCookies)
                return false;

            cookieData = cookieData.Trim();
            List<HarCookie> cookies;
            bool result = HarCookie.TryParseRequest(cookieData, out cookies);
            if (result)
            {
                _countBytes += cookieData.Length;
                int countCookies = cookies.Count;
                for (int i = 0; i < countCookies; i++)
                {
                    if (_countCookies < MaxCookies) _countCookies++;
                    if (addToDictionary && MaxDictionaryCookies > CountDictionaryCookies)
                    {
                        HarCookie cookie = cookies[i];
                        SyntheticNodeCookieMetricFlyweight cookieMetric = new SyntheticNodeCookieMetricFlyweight(cookie.Name, cookie.Value);
                        if (null == _dictionaryCookies)
                            _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>();

                        // On a repeated key the first metric stays and the later one is ignored.
                        if (!_dictionaryCookies.ContainsKey(cookieMetric.CookieKey))
                            _dictionaryCookies.Add(cookieMetric.CookieKey, cookieMetric);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the dictionary instance and only empties it; Version is left unchanged.
        /// </summary>
        public void Clear()
        {
            _countCookies = 0;
            _countBytes = 0;
            if (_dictionaryCookies != null)
                _dictionaryCookies.Clear();
        }

        #endregion
    }
}
