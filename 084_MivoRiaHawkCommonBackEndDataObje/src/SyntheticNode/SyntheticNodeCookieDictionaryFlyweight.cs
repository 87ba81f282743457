namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using MivoRia.Common.Core.Extensions;
    using System.Collections;
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using MivoRia.Common.Core.Classes;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Har;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// class to hold a synthetic node cookie dictionary item, but in "Flyweight" form, 
    /// supported all serialization  for storage, and html, but no Har export (providing a reduced footprint)
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract(60)]
    public class SyntheticNodeCookieDictionaryFlyweight : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeCookieDictionaryFlyweight>, IJsonReaderWriter, IRandomize    // uses serial number 60
    {
        #region Public static class

        /// <summary>
        /// current version value for this class
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// max cookies
        /// </summary>
        public const int MaxCookies = 50;

        /// <summary>
        /// max dictionary items
        /// </summary>
        public const int MaxDictionaryCookies = 10;

        /// <summary>
        /// randomize version key
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeCookieDictionaryFlyweight.Version";

        /// <summary>
        /// randomize count bytes key
        /// </summary>
        public const string RandomizeCountBytesKey = "SyntheticNodeCookieDictionaryFlyweight.CountBytes";

        /// <summary>
        /// randomize count cookies key
        /// </summary>
        public const string RandomizeCountCookiesKey = "SyntheticNodeCookieDictionaryFlyweight.CountCookies";

        /// <summary>
        /// has dictionary cookies key
        /// </summary>
        public const string RandomizeHasDictionaryCookiesKey = "SyntheticNodeCookieDictionaryFlyweight.HasDictionaryCookies";

        /// <summary>
        /// constant reflecting the size of the json object
        /// </summary>
        internal const int JsonSizeV1 = 3;

        /// <summary>
        /// Json- CountCookies
        /// </summary>
        private const string JsonKeyCookies = @"C";

        /// <summary>
        /// Json- <see cref="SyntheticNodeCookieDictionaryFlyweight.CountBytes"/>
        /// </summary>
        private const string JsonKeyCountBytes = @"B";

        /// <summary>
        /// Json- <see cref="SyntheticNodeCookieDictionaryFlyweight.DictionaryCookies"/>
        /// </summary>
        private const string JsonKeyListCookies = @"L";

        /// <summary>
        /// ByteKey for CountCookies
        /// </summary>
        private const byte ByteKeyCookies = 1;

        /// <summary>
        /// ByteKey for <see cref="SyntheticNodeCookieDictionaryFlyweight.CountBytes"/>
        /// </summary>
        private const byte ByteKeyCountBytes = 2;

        /// <summary>
        /// ByteKey for <see cref="SyntheticNodeCookieDictionaryFlyweight.DictionaryCookies"/>
        /// </summary>
        private const byte ByteKeyListCookies = 3;


        /// <summary>
        /// max number of dictionary items
        /// </summary>
        private const int DictionaryCookiesMaxItems = byte.MaxValue;

        #endregion

        #region Private Static readonly data

        /// <summary>
        /// <see cref="RandomizeParameter" /> for version
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// <see cref="RandomizeParameter" /> for count bytes
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountBytes = new RandomizeParameter(RandomizeCountBytesKey, 10, 1000);

        /// <summary>
        /// <see cref="RandomizeParameter" /> for count cookies
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountCookies = new RandomizeParameter(RandomizeCountCookiesKey, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5);

        /// <summary>
        /// <see cref="RandomizeParameter" /> for has dictionary cookies
        /// </summary>
        internal static readonly RandomizeParameter RandomizeHasDictionaryCookies = new BooleanRandomizeParameter(RandomizeHasDictionaryCookiesKey);

        #endregion

        #region Private data

        /// <summary>
        /// number od cookies
        /// </summary>
        private byte _countCookies;

        /// <summary>
        /// number of bytes
        /// </summary>
        private int _countBytes;

        /// <summary>
        /// Dictionary of cookies
        /// </summary>
        private Dictionary<string, SyntheticNodeCookieMetricFlyweight> _dictionaryCookies;

        #endregion

        #region Public Properties
        /// <summary>
        /// Property Json key <see cref="JsonKeyCountBytes" />
        /// </summary>
        [CPMember(ByteKeyCountBytes, JsonKey = JsonKeyCountBytes)]
        [DataMember]
        public int CountBytes
        {
            get { return _countBytes; }

            set { _countBytes = value; }
        }

        /// <summary>
        /// Property Json key <see cref="JsonKeyCookies" />
        /// </summary>
        [CPMember(ByteKeyCookies, JsonKey = JsonKeyCookies)]
        [DataMember]
        public byte CountCookies
        {
            get { return _countCookies; }

            set { _countCookies = value; }
        }

        /// <summary>
        /// Count of dictionary items
        /// </summary>
        public byte CountDictionaryCookies { get { return (byte)(null == _dictionaryCookies ? 0 : _dictionaryCookies.Count); } }

        /// <summary>
        /// Property Json key <see cref="JsonKeyListCookies" />
        /// </summary>
        [CPMember(ByteKeyListCookies, JsonKey = JsonKeyListCookies, SerializeDictionaryValues = SyntheticNodeCookieMetricFlyweight.KeyPropertyName, Max = DictionaryCookiesMaxItems)]
        [DataMember]
        public Dictionary<string, SyntheticNodeCookieMetricFlyweight> DictionaryCookies
        {
            get { return _dictionaryCookies; }

            set { _dictionaryCookies = value; }
        }

        /// <summary>
        /// get the current binary/json version of this class
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor to build a <see cref="SyntheticNodeCookieDictionaryFlyweight" />
        /// </summary>
        public SyntheticNodeCookieDictionaryFlyweight()
        { }

        /// <summary>
        /// copy constructor to build a <see cref="SyntheticNodeCookieDictionaryFlyweight" />
        /// </summary>
        /// <param name="copyFrom">Item to copy elements from</param>
        public SyntheticNodeCookieDictionaryFlyweight(SyntheticNodeCookieDictionaryFlyweight copyFrom)
            :base(copyFrom)
        {
            // The counters are copied as plain values. The dictionary is rebuilt below with cloned
            // metrics, so source and copy share no metric objects.
            _countBytes = copyFrom._countBytes;
            _countCookies = copyFrom._countCookies;

            // A null or empty source dictionary leaves this copy's dictionary null.
            int countDictionaryCookies = copyFrom.CountDictionaryCookies;
            if (0 < countDictionaryCookies)
            {
                // Capacity is one above the item count, e.g. 4 cookies give a capacity of 5.
                _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + countDictionaryCookies);
                foreach (KeyValuePair<string, SyntheticNodeCookieMetricFlyweight> kv in copyFrom._dictionaryCookies)
                {
                    _dictionaryCookies.Add(kv.Key, (SyntheticNodeCookieMetricFlyweight)kv.Value.Clone());
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the <see cref="RandomizeParameter" /> for this class
        /// </summary>
        /// <param name="version">current version</param>
        /// <param name="parameters">randomize parameters</param>
        /// <returns><see cref="RandomizeParameter" /> for this <see cref="SyntheticNodeCookieDictionaryFlyweight" /> class at <paramref name="version" /></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Parse a request cookie header and add its cookies to this <see cref="SyntheticNodeCookieDictionaryFlyweight" />
        /// </summary>
        /// <param name="cookieData">cookie text to parse</param>
        /// <param name="addToDictionary">whether the cookie details should be kept in the dictionary</param>
        /// <returns><see langword="true" /> if the cookie data was parsed, <see langword="false" /> otherwise</returns>
        /// <exception cref="ArgumentNullException"><paramref name="cookieData" /> was <see langword="null" /></exception>
        public bool Add(string cookieData, bool addToDictionary)
        {
            if (null == cookieData)
            { throw new ArgumentNullException(nameof(cookieData)); }

            // After 50 cookies, the whole header is rejected: nothing is parsed, counted or added
            // to the bytes.
            if (MaxCookies <= _countCookies)
            { return false; }

            // Trimming happens before counting, so CountBytes grows by the trimmed header length.
            cookieData = cookieData.Trim();

            List<HarCookie> cookies;
            HarCookie cookie;
            int count;
            SyntheticNodeCookieMetricFlyweight metric;
            // A request header can hold several cookies, so one call may add several to the
            // counter.
            bool isParsed = HarCookie.TryParseRequest(cookieData, out cookies);
            if (isParsed)
            {
                // The whole header length is added once, not per cookie. For "a=1; b=2" the bytes
                // grow by 8 while the count grows by 2.
                _countBytes += cookieData.Length;
                count = cookies.Count;
                for (int i = 0; i < count; ++i)
                {
                    // The counter stops at 50 within the loop as well. Cookies past the cap still
                    // reach the dictionary check and still count in the bytes.
                    if (MaxCookies > _countCookies)
                    { _countCookies++; }

                    // At most ten details are kept, so for long headers the dictionary holds only
                    // the first distinct keys.
                    if (addToDictionary && MaxDictionaryCookies > CountDictionaryCookies)
                    {
                        cookie = cookies[i];
                        metric = new SyntheticNodeCookieMetricFlyweight(cookie.Name, cookie.Value);
                        // The dictionary is created on first use, so objects that never keep
                        // details keep a null dictionary.
                        if (null == _dictionaryCookies)
                        { _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(); }

                        // A repeated key keeps the first metric seen, and the duplicate is still
                        // counted.
                        if (!_dictionaryCookies.ContainsKey(metric.CookieKey))
                        { _dictionaryCookies.Add(metric.CookieKey, metric); }
                    }
                }
            }

            return isParsed;
        }

        #endregion

        #region Comparability

        /// <summary>
        /// Compare this <see cref="SyntheticNodeCookieDictionaryFlyweight" /> to another
        /// </summary>
        /// <param name="other">right hand side operand</param>
        /// <returns>True if this <see cref="SyntheticNodeCookieDictionaryFlyweight" /> equals <paramref name="other" />,
        /// False otherwise</returns>
        public bool Equals(SyntheticNodeCookieDictionaryFlyweight other)
        {
            bool isEqual;

            // Counters and dictionary sizes are compared first, so the per-key loop only runs when
            // the sizes match.
            isEqual = this._countCookies.Equals(other._countCookies) && this._countBytes.Equals(other._countBytes) && this.CountDictionaryCookies.Equals(other.CountDictionaryCookies);
            if (isEqual && 0 < this.CountDictionaryCookies)
            {
                SyntheticNodeCookieMetricFlyweight metric2;
                foreach (KeyValuePair<string, SyntheticNodeCookieMetricFlyweight> kv in this._dictionaryCookies)
                {
                    // With equal sizes, finding every key of this object with an equal value in
                    // other means both dictionaries hold the same entries.
                    isEqual = other._dictionaryCookies.TryGetValue(kv.Key, out metric2) && kv.Value.Equals(metric2);
                    if (!isEqual)
                    { break; }
                }
            }

            return isEqual;
        }

        #endregion

        #region Public Methods
        #region IRandomize

        /// <summary>
        /// Randomize the data according to the specified <see cref="RandomizeParameter" />(s)
        /// </summary>
        /// <param name="parameters">Dictionary of randomize parameters, with key of <see cref="RandomizeParameter.KeyName" /> and value the <see cref="RandomizeParameter" /></param>
        /// <exception cref="ArgumentNullException"><paramref name="parameters" /> was <see langword="null" /></exception>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear resets earlier data, so the random values below replace it rather than add to
            // it.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Zero makes up five of the ten listed values, so about half of the random objects
            // have no cookies.
            _countCookies = RandomizeUtility.RandomByte(parameters, RandomizeCountCookies);
            if (0 < _countCookies)
            {
                // With details, the byte total is the sum of the metrics' byte counts, keeping it
                // consistent with them. Without details, it is drawn from 10 to 1000.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDictionaryCookies))
                {
                    RandomizeUtility.RandomizeDictionary(ref _dictionaryCookies, parameters, _countCookies);

                    if (null != _dictionaryCookies)
                    {
                        foreach(KeyValuePair<string, SyntheticNodeCookieMetricFlyweight> kv in _dictionaryCookies)
                        { _countBytes += kv.Value.CountBytes; }
                    }
                }
                else
                { _countBytes = RandomizeUtility.RandomInt(parameters, RandomizeCountBytes); }
            }
        }

        #endregion

        #region IO data

        /// <summary>
        /// Write this object to a binary stream
        /// </summary>
        /// <param name="writer">binary writer to write to</param>
        public override void Write(BinaryWriter writer)
        {
            // Field order must match Read: base data, the byte cookie count, the int byte total,
            // then the dictionary.
            base.Write(writer);
            writer.Write(_countCookies);
            writer.Write(_countBytes);
            BinaryFileUtility.WriteDictionary1<string, SyntheticNodeCookieMetricFlyweight>(writer, _dictionaryCookies);
        }

        /// <summary>
        /// Read this object from a binary stream
        /// </summary>
        /// <param name="reader">binary reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReadByte and ReadInt32 mirror the byte and int written. Changing either field type
            // breaks stored data.
            _countCookies = reader.ReadByte();
            _countBytes = reader.ReadInt32();
            BinaryFileUtility.ReadDictionary1<string, SyntheticNodeCookieMetricFlyweight>(reader, ref _dictionaryCookies, 0);
        }

        /// <summary>
        /// Validate the version of all internal data
        /// </summary>
        /// <exception cref="InvalidDataException">If a given internal data field version is invalid</exception>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // This also checks the version of each stored metric.
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryCookies);
        }

        #endregion IO data
        #endregion

        #region Private operations
        /// <summary>
        /// Copy this <see cref="SyntheticNodeCookieDictionaryFlyweight" /> to <paramref name="other" />
        /// </summary>
        /// <param name="other">Object to copy this <see cref="SyntheticNodeCookieDictionaryFlyweight" /> to</param>
        public void Copy(SyntheticNodeCookieDictionaryFlyweight other)
        {
            // Copy adds into other rather than overwriting it. The byte cast wraps the cookie sum,
            // e.g. 200 + 100 becomes 44.
            other._countBytes = other._countBytes + this._countBytes;
            other._countCookies = (byte)(other._countCookies + this._countCookies);
            if (0 < this.CountDictionaryCookies)
            {
                if (null == other._dictionaryCookies)
                { other._dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + this.CountDictionaryCookies); }

                // Same-key entries in other are replaced by clones. Other keys already in other
                // stay.
                foreach (KeyValuePair<string, SyntheticNodeCookieMetricFlyweight> kv in this._dictionaryCookies)
                { other._dictionaryCookies[kv.Key] = (SyntheticNodeCookieMetricFlyweight)kv.Value.Clone(); }
            }
        }

        #endregion

        #region Copy/Clear/clone methods

        /// <summary>
        /// Clone the current object
        /// </summary>
        /// <returns>new object equal to this object</returns>
        public object Clone()
        {
            return new SyntheticNodeCookieDictionaryFlyweight(this);
        }

        /// <summary>
        /// Reset the counters and the dictionary of this object
        /// </summary>
        public void Clear()
        {
            _countCookies = 0;
            _countBytes = 0;
            // The dictionary is emptied rather than set to null, so it keeps its allocation.
            if (null != _dictionaryCookies)
            { _dictionaryCookies.Clear(); }
        }

        #endregion

        #region Json methods

        /// <summary>
        /// Produce a Json object which represents this object at this <see cref="CurrentVersion" />
        /// </summary>
        /// <param name="writer">output a Json object representing this object at the current version</param>
        public void Write(out JsonObject writer)
        {
            // With no cookies, a non-array JsonObject is written, which Read treats as an empty
            // object.
            if (0 == _countCookies)
            {
                // if no data, return an empty array
                writer = new JsonObject();
            }
            else
            {
                // create the array list
                List<JsonObject> list = new List<JsonObject>(JsonSizeV1);

                // V1
                list.Add(new JsonObject(Version));
                // The array order is version, cookie count, byte count, cookie list. Read depends
                // on these positions.
                list.Add(new JsonObject(_countCookies));
                list.Add(new JsonObject(_countBytes));

                int countDictionaryCookies = CountDictionaryCookies;
                // With no details, an empty JsonObject still fills the fourth slot, so the array
                // length stays fixed.
                if (0 < countDictionaryCookies)
                {
                    List<JsonObject> listCookies = new List<JsonObject>(countDictionaryCookies);
                    JsonObject jsonCookies = null;
                    foreach (KeyValuePair<string, SyntheticNodeCookieMetricFlyweight> kv in _dictionaryCookies)
                    {
                        kv.Value.Write(out jsonCookies);
                        listCookies.Add(jsonCookies);
                    }
                    list.Add(new JsonObject(listCookies));
                }
                else
                { list.Add(new JsonObject()); }

                writer = new JsonObject(list);
            }
        }

        /// <summary>
        /// Read a Json object which represents this object at the current version json file
        /// </summary>
        /// <param name="reader">input a Json object representing the object to read</param>
        /// <exception cref="ArgumentNullException"><paramref name="reader" /> was <see langword="null" /></exception>
        /// <exception cref="NotSupportedException"><paramref name="reader" /> was an invalid, unsupported or malformed JSON object</exception>
        public void Read(JsonObject reader)
        {
            // Clearing first means a non-array reader yields zero counters and an empty or null
            // dictionary.
            Clear();

            if (!reader.IsArray)
            { return; }

            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> arr = reader.ArrayObject;
            int i = 0;
            Version = (byte) arr[i++].IntegerObject;

            // The cast truncates, so a count above 255 in the JSON wraps in the byte field.
            _countCookies = (byte) arr[i++].IntegerObject;
            _countBytes = (int) arr[i++].IntegerObject;

            SyntheticNodeCookieMetricFlyweight metric;
            IList<JsonObject> json = arr[i++].ArrayObject;
            // ArrayObject is null for the empty JsonObject written when there were no details.
            if (null != json)
            {
                int count = json.Count;
                if (null == _dictionaryCookies)
                { _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetricFlyweight>(1 + count); }

                // i is reused as the list index because all fixed positions have been read.
                for (i = 0; i < count; ++i)
                {
                    metric = new SyntheticNodeCookieMetricFlyweight();
                    metric.Read(json[i]);
                    // At most ten entries are kept. A repeated key overwrites the earlier entry
                    // without using a new slot.
                    if (MaxDictionaryCookies > _dictionaryCookies.Count)
                    { _dictionaryCookies[metric.CookieKey] = metric; }
                }
            }
        }

        /// <summary>
        /// Get the html string for a monitor page
        /// </summary>
        /// <param name="format">monitor format to use</param>
        /// <returns>html string to represent this object</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = null;

            // Nothing is rendered without cookies. The page then gets a non-breaking space, so the
            // cell is not empty.
            if (0 < _countCookies)
            {
                html = new HtmlWriter();

                html.Table().TableKeyValueHeader();
                html.TableKeyValueRecord("Count-Cookies", _countCookies);
                html.TableKeyValueRecord("Count-Bytes", _countBytes);
                if (null != _dictionaryCookies)
                { html.TableKeyValueRecord("Cookies", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryCookies)); }
                html.TableEnd();
            }

            return null != html ? html.ToString() : "&nbsp;";
        }

        #endregion
    }
}
