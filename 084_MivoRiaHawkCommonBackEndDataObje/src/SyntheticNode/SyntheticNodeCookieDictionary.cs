namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using MivoRia.Common.Core.Extensions;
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
    /// class to hold a synthetic node cookie dictionary item
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract(62)]
    public class SyntheticNodeCookieDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeCookieDictionary>, IJsonReaderWriter, IRandomize    // uses serial number 62
    {
        #region Public static class

        /// <summary>
        /// current version value for this class
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// randomize version key
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeCookieDictionary.Version";

        /// <summary>
        /// randomize count bytes key
        /// </summary>
        public const string RandomizeCountBytesKey = "SyntheticNodeCookieDictionary.CountBytes";

        /// <summary>
        /// randomize count cookies key
        /// </summary>
        public const string RandomizeCountCookiesKey = "SyntheticNodeCookieDictionary.CountCookies";

        /// <summary>
        /// has dictionary cookies key
        /// </summary>
        public const string RandomizeHasDictionaryCookiesKey = "SyntheticNodeCookieDictionary.HasDictionaryCookies";

        /// <summary>
        /// constant reflecting the size of the json object
        /// </summary>
        private const int JsonSizeV1 = 4;

        /// <summary>
        /// Json- CountCookies
        /// </summary>
        private const string JsonKeyCookies = @"C";

        /// <summary>
        /// Json- <see cref="SyntheticNodeCookieDictionary.CountBytes"/>
        /// </summary>
        private const string JsonKeyCountBytes = @"B";

        /// <summary>
        /// Json- <see cref="SyntheticNodeCookieDictionary.DictionaryCookies"/>
        /// </summary>
        private const string JsonKeyListCookies = @"L";

        /// <summary>
        /// ByteKey for CountCookies
        /// </summary>
        private const byte ByteKeyCookies = 1;

        /// <summary>
        /// ByteKey for <see cref="SyntheticNodeCookieDictionary.CountBytes"/>
        /// </summary>
        private const byte ByteKeyCountBytes = 2;

        /// <summary>
        /// ByteKey for <see cref="SyntheticNodeCookieDictionary.DictionaryCookies"/>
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
        private Dictionary<string, SyntheticNodeCookieMetric> _dictionaryCookies;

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
        [CPMember(ByteKeyListCookies, JsonKey = JsonKeyListCookies, SerializeDictionaryValues = SyntheticNodeCookieMetric.KeyPropertyName, Max = DictionaryCookiesMaxItems)]
        [DataMember]
        public Dictionary<string, SyntheticNodeCookieMetric> DictionaryCookies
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
        /// Constructor to build a <see cref="SyntheticNodeCookieDictionary" />
        /// </summary>
        public SyntheticNodeCookieDictionary()
        { }

        /// <summary>
        /// copy constructor to build a <see cref="SyntheticNodeCookieDictionary" />
        /// </summary>
        /// <param name="copyFrom">Item to copy elements from</param>
        public SyntheticNodeCookieDictionary(SyntheticNodeCookieDictionary copyFrom)
            : base(copyFrom)
        {
            // The counters are copied as plain values. The dictionary below is rebuilt, so the
            // copy shares no metric objects with the source.
            _countBytes = copyFrom._countBytes;
            _countCookies = copyFrom._countCookies;

            // CountDictionaryCookies treats a null dictionary as zero. A source with no details
            // therefore leaves this copy's dictionary null rather than empty.
            int countDictionaryCookies = copyFrom.CountDictionaryCookies;
            if (0 < countDictionaryCookies)
            {
                // Capacity is one above the item count, e.g. 3 cookies give a capacity of 4.
                _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetric>(1 + countDictionaryCookies);
                foreach (KeyValuePair<string, SyntheticNodeCookieMetric> kv in copyFrom._dictionaryCookies)
                {
                    // Each metric is cloned, so later changes to either object do not show in the
                    // other.
                    _dictionaryCookies.Add(kv.Key, (SyntheticNodeCookieMetric)kv.Value.Clone());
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
        /// <returns><see cref="RandomizeParameter" /> for this <see cref="SyntheticNodeCookieDictionary" /> class at <paramref name="version" /></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Parse a response cookie and add it to this <see cref="SyntheticNodeCookieDictionary" />
        /// </summary>
        /// <param name="cookieData">cookie text to parse</param>
        /// <param name="addToDictionary">whether the cookie details should be kept in the dictionary</param>
        /// <returns><see langword="true" /> if the cookie was parsed and counted, <see langword="false" /> otherwise</returns>
        /// <exception cref="ArgumentNullException"><paramref name="cookieData" /> was <see langword="null" /></exception>
        public bool Add(string cookieData, bool addToDictionary)
        {
            if (null == cookieData)
            { throw new ArgumentNullException(nameof(cookieData)); }

            // Once the counter reaches the flyweight's MaxCookies of 50, further cookies are
            // neither parsed nor counted, and the call returns false.
            if (SyntheticNodeCookieDictionaryFlyweight.MaxCookies <= _countCookies)
            { return false; }

            // Trimming happens before counting, so CountBytes grows by the trimmed length only.
            // For "  a=1; Path=/ " that is 12, not 14.
            cookieData = cookieData.Trim();

            SyntheticNodeCookieMetric metric;
            HarCookie cookie;
            // A response cookie holds one cookie, so a successful parse adds exactly one to the
            // counter.
            bool isParsed = HarCookie.TryParseResponse(cookieData, out cookie);
            if (isParsed)
            {
                // Bytes and count change only on a successful parse. Unparsable text leaves every
                // field as it was, and the call returns false.
                _countBytes += cookieData.Length;
                _countCookies++;
                // At most ten details are kept (MaxDictionaryCookies), while the counter keeps
                // rising up to 50. The dictionary is therefore a sample, not a full list.
                if (addToDictionary && SyntheticNodeCookieDictionaryFlyweight.MaxDictionaryCookies > CountDictionaryCookies)
                {
                    metric = new SyntheticNodeCookieMetric(cookie.Name, cookie.Value, cookie.Expires);
                    // The dictionary is created on first use, so objects that never keep details
                    // keep a null dictionary.
                    if (null == _dictionaryCookies)
                    { _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetric>(); }

                    // A repeated key keeps the first metric seen. The duplicate is still counted
                    // in CountCookies and CountBytes.
                    if (!_dictionaryCookies.ContainsKey(metric.CookieKey))
                    { _dictionaryCookies.Add(metric.CookieKey, metric); }
                }
            }

            return isParsed;
        }

        #endregion

        #region Comparability

        /// <summary>
        /// Compare this <see cref="SyntheticNodeCookieDictionary" /> to another
        /// </summary>
        /// <param name="other">right hand side operand</param>
        /// <returns>True if this <see cref="SyntheticNodeCookieDictionary" /> equals <paramref name="other" />,
        /// False otherwise</returns>
        public bool Equals(SyntheticNodeCookieDictionary other)
        {
            bool isEqual;

            // Counters and dictionary sizes are compared first, so the per-key loop only runs when
            // the sizes already match.
            isEqual = this._countCookies.Equals(other._countCookies) && this._countBytes.Equals(other._countBytes) && this.CountDictionaryCookies.Equals(other.CountDictionaryCookies);
            if (isEqual && 0 < this.CountDictionaryCookies)
            {
                SyntheticNodeCookieMetric metric2;
                foreach (KeyValuePair<string, SyntheticNodeCookieMetric> kv in this._dictionaryCookies)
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
            // Clear resets the counters and empties any existing dictionary, so the values below
            // replace earlier data rather than add to it.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Zero makes up five of the ten listed values, so about half of the random objects
            // have no cookies.
            _countCookies = RandomizeUtility.RandomByte(parameters, RandomizeCountCookies);
            if (0 < _countCookies)
            {
                // With details, the dictionary size follows the random cookie count, and
                // CountBytes is the sum of the metrics' own byte counts. Without details, the byte
                // count is drawn on its own from 10 to 1000.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDictionaryCookies))
                {
                    RandomizeUtility.RandomizeDictionary(ref _dictionaryCookies, parameters, _countCookies);

                    if (null != _dictionaryCookies)
                    {
                        foreach (KeyValuePair<string, SyntheticNodeCookieMetric> kv in _dictionaryCookies)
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
            BinaryFileUtility.WriteDictionary1<string, SyntheticNodeCookieMetric>(writer, _dictionaryCookies);
        }

        /// <summary>
        /// Read this object from a binary stream
        /// </summary>
        /// <param name="reader">binary reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReadByte and ReadInt32 mirror the byte and int that Write wrote. Changing either
            // field type breaks existing binary data.
            _countCookies = reader.ReadByte();
            _countBytes = reader.ReadInt32();
            BinaryFileUtility.ReadDictionary1<string, SyntheticNodeCookieMetric>(reader, ref _dictionaryCookies, 0);
        }

        /// <summary>
        /// Validate the version of all internal data
        /// </summary>
        /// <exception cref="InvalidDataException">If a given internal data field version is invalid</exception>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // This also checks the version of each stored metric, not only this object's version.
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryCookies);
        }
        #endregion IO data
        #endregion

        #region Private operations
        /// <summary>
        /// Copy this <see cref="SyntheticNodeCookieDictionary" /> to <paramref name="other" />
        /// </summary>
        /// <param name="other">Object to copy this <see cref="SyntheticNodeCookieDictionary" /> to</param>
        public void Copy(SyntheticNodeCookieDictionary other)
        {
            // Copy adds into other rather than overwriting it. The byte cast wraps the sum, e.g.
            // 200 + 100 becomes 44.
            other._countCookies = (byte)(other._countCookies + this._countCookies);
            other._countBytes = other._countBytes + this._countBytes;
            if (0 < this.CountDictionaryCookies)
            {
                if (null == other._dictionaryCookies)
                { other._dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetric>(1 + this.CountDictionaryCookies); }

                // Entries in other with the same key are replaced by clones of this object's
                // metrics. Other keys already in other stay.
                foreach (KeyValuePair<string, SyntheticNodeCookieMetric> kv in this._dictionaryCookies)
                { other._dictionaryCookies[kv.Key] = (SyntheticNodeCookieMetric)kv.Value.Clone(); }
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
            return new SyntheticNodeCookieDictionary(this);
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
            // An object with no cookies writes a non-array JsonObject. Read returns early on such
            // input and leaves the object cleared.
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
                    foreach (KeyValuePair<string, SyntheticNodeCookieMetric> kv in _dictionaryCookies)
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
            Version = (byte)arr[i++].IntegerObject;

            // The cast truncates, so a count above 255 in the JSON wraps in the byte field.
            _countCookies = (byte)arr[i++].IntegerObject;
            _countBytes = (int)arr[i++].IntegerObject;

            SyntheticNodeCookieMetric metric;
            IList<JsonObject> json = arr[i++].ArrayObject;
            // ArrayObject is null for the empty JsonObject written when there were no details.
            if (null != json)
            {
                int count = json.Count;
                if (null == _dictionaryCookies)
                { _dictionaryCookies = new Dictionary<string, SyntheticNodeCookieMetric>(1 + count); }

                // i is reused as the list index because all fixed positions have been read.
                for (i = 0; i < count; ++i)
                {
                    metric = new SyntheticNodeCookieMetric();
                    metric.Read(json[i]);
                    // At most ten entries are kept. A repeated key overwrites the earlier entry
                    // without using a new slot.
                    if (SyntheticNodeCookieDictionaryFlyweight.MaxDictionaryCookies > _dictionaryCookies.Count)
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
