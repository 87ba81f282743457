/*
 * Holds one script error from a real-user page record: its line number, an occurrence counter, the
 * error message and the script URL. It moves that error between a versioned binary layout, a
 * compact JSON dictionary, HTML monitor rows and report aggregation. Message and URL are hashed as
 * they are set, and the StoreMessage and StoreUrl bits decide whether the text is kept beside its
 * hash in binary form and after PrepareForCache. The base-class Version picks the layout: version
 * 1 and below writes both strings only, version 2 adds an SDBM message hash, and version 3 uses a
 * DJB2 one. Dimensions and metrics this class does not own go to the attached
 * GlimpseDetailsRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Web.Logging;
using MivoRia.Common.Core.Web.Performance;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SharedMonitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// The binary Read and Write below must stay in step field by field. Message must be assigned
    /// after Version, because its setter picks the hash by the version current at that moment.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseDetailsScriptErrorData : BaseVersionedData, ICloneable, IEquatable <GlimpseDetailsScriptErrorData>, IInvalidInput, IJsonReaderWriter, IKey, IRandomize,
                                                 IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Write, Read, the Message setter and the monitor row all branch on version below 3 (SDBM
        /// message hash) versus 3 (DJB2 message hash).
        /// </summary>
        public const byte   CurrentVersionValue             = 3;
        public const string ClassName                       = "GlimpseDetailsScriptErrorData";
        public const string RandomizeVersionKey             = "GlimpseDetailsScriptErrorData.Version";
        public const string RandomizeBitFlagsKey            = "GlimpseDetailsScriptErrorData.BitFlags";
        public const string RandomizeCounterKey             = "GlimpseDetailsScriptErrorData.Counter";
        public const string RandomizeLineNumberKey          = "GlimpseDetailsScriptErrorData.LineNumber";
        public const string RandomizeMessageKey             = "GlimpseDetailsScriptErrorData.Message";
        public const string RandomizeUrlKey                 = "GlimpseDetailsScriptErrorData.Url";
        /// <summary>
        /// These one-letter keys are the names used by both JSON Write and JSON Read, so changing
        /// one stops existing JSON from being read back.
        /// </summary>
        public const string JsonKeyCounter                  = "c";
        public const string JsonKeyLineNumber               = "n";
        public const string JsonKeyMessage                  = "m";
        public const string JsonKeyUrl                      = "u";
        internal const int MaxDictionaryKeys                = byte.MaxValue;
        private const     int JsonDictionaryInitialSize     = 11;
        /// <summary>
        /// Both limits are passed to the preparation helpers when the URL and the message are
        /// hashed.
        /// </summary>
        private const     int MaxScriptUrlLength            = 255;
        private const     int MaxScriptErrorLength          = 255;
        /// <summary>
        /// Stored as a single byte in the binary form. IsSsl restores the https scheme in UrlFull.
        /// StoreMessage and StoreUrl decide whether text follows the matching hash.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None          = 0x00,
            IsSsl         = 0x01,
            StoreMessage  = 0x02,
            StoreUrl      = 0x04,
        }
        private static readonly RandomizeParameter RandomizeVersion     = new RandomizeParameter (RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The values 0x00 to 0x07 cover every combination of the three flags.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBitFlags    = new RandomizeParameter (RandomizeBitFlagsKey,         0x00,  0x00,  0x00,  0x00,  0x00,  0x00,  0x00,  0x01,  0x02,  0x03,  0x04,  0x05,  0x06,  0x07);
        private static readonly RandomizeParameter RandomizeCounter     = new RandomizeParameter (RandomizeCounterKey,          1,     1,     1,     1,     1,     2,     2,     3,     4,     5);
        private static readonly RandomizeParameter RandomizeLineNumber   = new RandomizeParameter (RandomizeLineNumberKey,        1,     1,     1,     1,     1,     2,     2,     3,     4,     5);
        private static readonly RandomizeParameter RandomizeMessage      = new EnglishStringRandomizeParameter (RandomizeMessageKey, RandomizeStringCase.UpperLower, 16, 64);
        private static readonly RandomizeParameter RandomizeUrl         = new EnglishStringRandomizeParameter (RandomizeUrlKey, RandomizeStringCase.Lower, 3, 8);
        /// <summary>
        /// Sized for KeyUniqueIdentifier: a uint line number, two ulong hashes and two dash
        /// separators.
        /// </summary>
        private static readonly int KeyUniqueIdentifierMaxLength        = ((StringUtility.UlongDecimalDigitsLength * 2) + StringUtility.UintDecimalDigitsLength + 2);

        #region Properties

        [DataMember]
        public byte BitFlags
        {
            // Exposes the enum as a raw byte so the data contract serializes a plain number.
            get { return (byte) _bitFlags; }
            set { _bitFlags = (Flags)value; }
        }

        [DataMember]
        public byte Counter
        {
            get { return _counter; }
            // Clamps to a floor of 1, so assigning 0 stores 1. Binary Read and Randomize assign
            // the field directly and do not pass through this floor.
            set { _counter = Math.Max ((byte)1, value); }
        }

        /// <summary>
        /// True only when the message text is present and at least one of its two hashes is
        /// nonzero.
        /// </summary>
        public bool HasMessageData  { get { return (0 < _messageSDBM || 0UL < _messageDJB2) && !String.IsNullOrEmpty (_message); } }
        public bool HasUrlData      { get { return 0UL < _urlHashDJB2 && !String.IsNullOrEmpty (_url); } }

        [IgnoreDataMember]
        public bool IsSsl
        {
            get { return GetFlag (Flags.IsSsl); }
            set { SetFlag (Flags.IsSsl, value); }
        }

        [DataMember]
        public UInt32 LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        [DataMember]
        public String Message
        {
            get { return _message; }
            // Version 3 fills _messageDJB2 and version 2 or below fills _messageSDBM, through the
            // out parameter. The other hash keeps whatever value it held. The helper's returned
            // text becomes the stored message.
            set { if (Version > 2) _message = GlimpseMatchDataFlyweight.PrepareUserAgentForHashDJB2 (value, out _messageDJB2, MaxScriptErrorLength);
                  else             _message = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM (value, out _messageSDBM, MaxScriptErrorLength);
                }
        }

        [DataMember]
        public UInt32 MessageSDBM
        {
            // Plain accessors let data contract deserialization restore the hash without rehashing
            // the message.
            get { return _messageSDBM; }
            set { _messageSDBM = value; }
        }

        [DataMember]
        public UInt64 MessageDJB2
        {
            get { return _messageDJB2; }
            set { _messageDJB2 = value; }
        }

        [IgnoreDataMember]
        public bool   StoreMessage
        {
            get { return GetFlag (Flags.StoreMessage); }
            set { SetFlag (Flags.StoreMessage, value); }
        }

        [IgnoreDataMember]
        public bool StoreUrl
        {
            get { return GetFlag (Flags.StoreUrl); }
            set { SetFlag (Flags.StoreUrl, value); }
        }

        [DataMember]
        public String Url
        {
            get { return _url; }
            // Goes through SetUrl, so assigning a URL also recomputes IsSsl, the stored text and
            // the DJB2 hash.
            set { SetUrl (value); }
        }

        public String UrlFull
        {
            get { return !String.IsNullOrEmpty (_url) ? string.Format ("http{0}://{1}", IsSsl ? "s" : String.Empty, _url) : String.Empty; }
        }

        [DataMember]
        public UInt64 UrlHashDJB2
        {
            get { return _urlHashDJB2; }
            set { _urlHashDJB2 = value; }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        public bool   HasInvalidInput    { get; set; }
        public String InvalidDataLabel   { get; set; }
        public String LabelPrefix        { get { return "web-script-error"; } }

        public List <AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            // Builds a new list on each call: three dimensions of its own plus those of the
            // details record. When no record is attached, a fresh GlimpseDetailsRecord supplies
            // its dimensions, so the list has the same shape either way.
            get { List <AvailableLightCustomReportNonDateKey> dimensions = new List <AvailableLightCustomReportNonDateKey>()
                    {
                        AvailableLightCustomReportNonDateKey.WebGlimpseDetailLineNumber,
                        AvailableLightCustomReportNonDateKey.WebGlimpseDetailMessage,
                        AvailableLightCustomReportNonDateKey.WebGlimpseDetailUrl,
                    };
                    dimensions.AddRange ((_detailsRecord ?? new GlimpseDetailsRecord()).RegisteredDimensions);
                    return dimensions;
                }
        }

        /// <summary>
        /// These four metrics are the cases that GetMetricValue and AggregateMeasurement handle.
        /// </summary>
        public List <AvailablePartitionTestReportMetricType> RegisteredMetrics { get { return new List <AvailablePartitionTestReportMetricType>() { AvailablePartitionTestReportMetricType.UserError, AvailablePartitionTestReportMetricType.Count, AvailablePartitionTestReportMetricType.CountOccurrences, AvailablePartitionTestReportMetricType.UniqueUsers }; } }

        public object Key { get { return String.Format ("{0}-{1}-{2}", _lineNumber, _urlHashDJB2 > 0 ? _urlHashDJB2.ToString() : _url, _messageDJB2 > 0 ? _messageDJB2.ToString() : _message); } }
        #endregion
        
        #region Constructors
        
        public GlimpseDetailsScriptErrorData()
        {
            
        }

        /// <summary>
        /// Copies only this class's own fields. The details record, the binary-loaded marker and
        /// HasInvalidInput are not copied.
        /// </summary>
        public GlimpseDetailsScriptErrorData (GlimpseDetailsScriptErrorData copyFrom)
            : base (copyFrom)
        {
            _bitFlags       = copyFrom._bitFlags;
            _counter        = copyFrom._counter;
            _lineNumber     = copyFrom._lineNumber;
            _message        = copyFrom._message;
            _messageSDBM    = copyFrom._messageSDBM;
            _messageDJB2    = copyFrom._messageDJB2;
            _url            = copyFrom._url;
            _urlHashDJB2    = copyFrom._urlHashDJB2;
            _urlOriginal    = copyFrom._urlOriginal;
        }
        
        #endregion

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary <String, RandomizeParameter> GetVersionParameters (byte version, IDictionary <String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            // Goes through the copy constructor, so the same exclusions apply to the clone.
            return new GlimpseDetailsScriptErrorData (this);
        }

        /// <summary>
        /// Layout after the base header: line number (uint32), counter (byte), flags (byte), then
        /// the version-specific hashes and strings, then an end-of-record marker.
        /// </summary>
        public override void Write (BinaryWriter writer)
        {
            base.Write (writer);
            byte version = base.Version;

            writer.Write (_lineNumber);
            writer.Write (_counter);
            writer.Write ((byte) _bitFlags);

            if (version > 1)
            {
                if (version < 3)
                {
                    writer.Write (_messageSDBM);
                    // Text is written only when StoreMessage is set and the hash is nonzero. Read
                    // tests the same condition, so a zero hash means no string follows even with
                    // the flag set.
                    if (StoreMessage && 0 < _messageSDBM) BinaryFileUtility.WriteVarString1 (writer, _message);
                }
                else
                {
                    writer.Write (_messageDJB2);
                    if (StoreMessage && 0 < _messageDJB2) BinaryFileUtility.WriteVarString1 (writer, _message);                    
                }

                writer.Write (_urlHashDJB2);
                if (StoreUrl && 0 < _urlHashDJB2) BinaryFileUtility.WriteVarString1 (writer, _url);
            }
            else
            {
                // Versions 1 and below carry no hashes and always write both strings, even null
                // ones.
                BinaryFileUtility.WriteVarString1 (writer, _message);
                BinaryFileUtility.WriteVarString1 (writer, _url);
            }

            BinaryFileUtility.WriteEndOfRecord (writer);
        }

        public override void Read (BinaryReader reader)
        {
            // Marking the object as binary-loaded switches Equals into comparing the base fields,
            // flags and hashes as well.
            _isBinarySerialized = true;
            base.Read (reader);

            byte version = base.Version;

            _lineNumber     = reader.ReadUInt32();
            // The counter is read raw, so a stored 0 stays 0 here, unlike with the Counter setter.
            _counter        = reader.ReadByte();

            // The flags must be read before the strings, because StoreMessage and StoreUrl decide
            // whether each string is present.
            _bitFlags       = (Flags) reader.ReadByte();

            if (version > 1)
            {
                if (version < 3)
                {
                    // Zeroing the hash that is not used keeps values from an earlier state out of
                    // this record.
                    _messageDJB2 = 0UL;
                    _messageSDBM = reader.ReadUInt32();
                    if (StoreMessage && 0 < _messageSDBM) BinaryFileUtility.ReadVarString1 (reader, ref _message);
                }
                else
                {
                    _messageDJB2 = reader.ReadUInt64();
                    _messageSDBM = 0U;
                    if (StoreMessage && 0 < _messageDJB2) BinaryFileUtility.ReadVarString1 (reader, ref _message);
                }

                _urlHashDJB2 = reader.ReadUInt64();
                if (StoreUrl && 0 < _urlHashDJB2) BinaryFileUtility.ReadVarString1 (reader, ref _url);
            }
            else
            {
                // The older layout has no hashes, so all three are cleared before the strings are
                // read.
                _messageDJB2 = 0UL;
                _messageSDBM = 0U;
                _urlHashDJB2 = 0UL;

                BinaryFileUtility.ReadVarString1 (reader, ref _message);
                BinaryFileUtility.ReadVarString1 (reader, ref _url);
            }

            BinaryFileUtility.ReadEndOfRecord (reader);
        }

        /// <summary>
        /// Writes only non-empty text and positive numbers; hashes are not written. The URL goes
        /// out through UrlFull, so it carries a scheme.
        /// </summary>
        public void   Write (out JsonObject writer)
        {
            Dictionary <String, JsonObject> dictionary = new Dictionary <String, JsonObject>(JsonDictionaryInitialSize);

            if (!String.IsNullOrEmpty (_message)) dictionary [JsonKeyMessage]    = new JsonObject (_message);
            if (!String.IsNullOrEmpty (_url))     dictionary [JsonKeyUrl]        = new JsonObject (UrlFull);
            
            // Integers are widened to long for JsonObject.
            if (0 < _lineNumber) dictionary [JsonKeyLineNumber]      = new JsonObject ((long) _lineNumber);
            if (0 < _counter)    dictionary [JsonKeyCounter]         = new JsonObject ((long) _counter);

            writer = new JsonObject ((IDictionary <String, JsonObject>) dictionary);
        }

        /// <summary>
        /// Starts from Clear, so a missing key leaves its default (counter 1, others empty), and
        /// input that is not a dictionary yields a cleared object. Version is kept, so the Message
        /// setter hashes under the existing version.
        /// </summary>
        public void Read (JsonObject reader)
        {
            _isBinarySerialized = false;
            Clear();
            if (!reader.IsDictionary) return;

            IDictionary <String, JsonObject> dictionary = reader.DictionaryObject;
            JsonObject o;
  
            if (dictionary.TryGetValue (JsonKeyMessage, out o) && o.IsString)   Message      = o.StringObject;
            // Only the raw text is kept here. _url, IsSsl and the URL hash stay empty until SetUrl
            // runs, as Equals does for objects not loaded from binary.
            if (dictionary.TryGetValue (JsonKeyUrl, out o) && o.IsString)       { _urlOriginal = o.StringObject; }

            // The line number is checked by the shared validator, which receives this object and a
            // label. The counter goes through the Counter setter, so 0 becomes 1.
            if (dictionary.TryGetValue (JsonKeyLineNumber, out o) && o.IsInteger) _lineNumber = GlimpseDetailsRecord.ValidateUInt (o, "line-number", this);
            if (dictionary.TryGetValue (JsonKeyCounter, out o) && o.IsInteger)    Counter     = GlimpseDetailsRecord.ValidateByte (o, "counter", this);
        }
        
        public void Clear()
        {
            // Version is not reset here.
            HasInvalidInput     = false;
            // The counter returns to 1 to match a new object. The details record and the
            // binary-loaded marker are left untouched.
            _messageSDBM        = 0U;
            _messageDJB2        = 0UL;
            _urlHashDJB2        = 0UL;
            _bitFlags           = Flags.None;
            _counter            = 1;
            _lineNumber         = 0;
            _message            = null;
            _url                = null;
            _urlOriginal        = null;
        }

        public override String GetMonitorHeader (MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Six columns, in the same order as the cells written by GetMonitorContent.
            html.Table().Tr().Th ("Line").Th ("Count").Th ("Message").Th ("Message (Hash)").Th ("URL").Th ("URL (Hash-DJB2)").TrEnd();
            return html.ToString();
        }

        public override String GetMonitorContent (MonitorFormat format)
        {
            var html = new HtmlWriter();
            // The message-hash cell shows the SDBM value below version 3 and the DJB2 value
            // otherwise, labelled with the algorithm.
            html.Tr().Td (_lineNumber, "right").Td (_counter, "right").Td (_message).Td (Version < 3 ? $"{_messageSDBM} (SDBM)" : $"{_messageDJB2} (DJB2)", "right").Td (UrlFull).Td (_urlHashDJB2, "right").TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// The argument must be non-null, since its fields are read directly. The version comes
        /// from this object only.
        /// </summary>
        public bool Equals (GlimpseDetailsScriptErrorData other)
        {
            byte version = Version;
            // Despite its name, this is true when either side was loaded from binary.
            bool bothLoadedFromDisk = _isBinarySerialized || other._isBinarySerialized;

            if (!bothLoadedFromDisk)
            {
                // Objects read from JSON hold only _urlOriginal, so SetUrl is run on both sides,
                // changing the argument too, before URLs are compared.
                if (_url == null) SetUrl (_urlOriginal);
                if (other._url == null) (other).SetUrl (other._urlOriginal);
            }

            // When neither side is binary-loaded, only the text, counter and line number are
            // compared. From version 2, text is skipped when the store flag is off. For example,
            // with version 3 and StoreMessage clear, two different messages still compare equal.
            bool equals = (!bothLoadedFromDisk || base.Equals (other) &&
                                                  _bitFlags.Equals (other._bitFlags) &&
                                                  _messageSDBM.Equals (other._messageSDBM) &&
                                                  _messageDJB2.Equals (other._messageDJB2) &&
                                                  _urlHashDJB2.Equals (other._urlHashDJB2)) &&
                          (version > 1 && !StoreMessage || String.Equals (_message, other._message)) &&
                          (version > 1 && !StoreUrl     || String.Equals (_url,     other._url)) &&
                          _counter.Equals (other._counter) &&
                          _lineNumber.Equals (other._lineNumber);
            
            
            return equals;
        }

        /// <summary>
        /// Version is drawn before Message is set, so the setter fills the hash that matches the
        /// layout.
        /// </summary>
        public void Randomize (IDictionary <String, RandomizeParameter> parameters)
        {
            Clear();
            Version  = RandomizeUtility.RandomByte (parameters, RandomizeVersion);
            byte version = Version;

            _bitFlags       = (Flags) RandomizeUtility.RandomByte (parameters, RandomizeBitFlags);
            _counter        = RandomizeUtility.RandomByte (parameters, RandomizeCounter);
            _lineNumber     = RandomizeUtility.RandomUInt (parameters, RandomizeLineNumber);
            Message         = RandomizeUtility.RandomString (parameters, RandomizeMessage);
            Url             = String.Format ("http{0}://www.{1}.com/{2}", IsSsl ? "s" : String.Empty, RandomizeUtility.RandomString (parameters, RandomizeUrl), RandomizeUtility.RandomString (parameters, RandomizeUrl));

            if (version > 1)
            {
                // Text that would not be written is dropped, matching what a binary round trip
                // yields.
                if (!StoreMessage) _message = null;
                if (!StoreUrl) _url = null;
            }
            else
            {
                // The old layout stores only strings, so both store bits are forced on and every
                // hash is zeroed.
                StoreMessage = true;
                _messageSDBM = 0;
                _messageDJB2 = 0;
                StoreUrl = true;
                _urlHashDJB2 = 0;
            }
        }

        #region Report interface implementation

        /// <summary>
        /// The line number is returned directly. For message and URL the delegate builds the key,
        /// with an empty string when it returns null. Any other filter goes to the details record,
        /// or yields null when none is attached.
        /// </summary>
        public object GetDimensionKey (FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object dimensionKey = null;
            switch (filter.FilterType)
            {
                // Abstracted in GlimpseDetailsRecord
                default:
                    if (_detailsRecord != null) dimensionKey = _detailsRecord.GetDimensionKey (filter, delGenerateObject);
                    break;

                case AvailableLightCustomReportNonDateKey.WebGlimpseDetailLineNumber:
                    dimensionKey = _lineNumber;
                    break;

                case AvailableLightCustomReportNonDateKey.WebGlimpseDetailMessage:
                    dimensionKey = delGenerateObject (this, filter) ?? String.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.WebGlimpseDetailUrl:
                    dimensionKey = delGenerateObject (this, filter) ?? String.Empty;
                    break;
            }
            return dimensionKey;
        }

        public double? GetMetricValue (AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.UserError:
                    // Gives 1 when the attached web record reports a script error, and 0
                    // otherwise, including when no record or web record is attached.
                    value = _detailsRecord?.WebRecord?.Error == AvailableRealUserWebNetworkError.ScriptError ? (double)1 : (double)0;
                    break;

                case AvailablePartitionTestReportMetricType.Count:
                    value = (double)1;
                    break;

                case AvailablePartitionTestReportMetricType.CountOccurrences:
                    // Each record counts once for Count, but counts its counter value for
                    // occurrences.
                    value = (double)_counter;
                    break;

                case AvailablePartitionTestReportMetricType.UniqueUsers:
                    // Null when no details record is attached.
                    value = _detailsRecord?.GetMetricValue (AvailablePartitionTestReportMetricType.UniqueUsers, null);
                    break;
            }

            return value;
        }

        /// <summary>
        /// Returns whether the measurement was updated for the metric.
        /// </summary>
        public bool AggregateMeasurement (IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool aggregated = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.UserError:
                    if (_detailsRecord?.WebRecord?.Error == AvailableRealUserWebNetworkError.ScriptError)
                        aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement (measurement, add: true, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.Count:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement (measurement, add: true, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.CountOccurrences:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement (measurement, _counter, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.UniqueUsers:
                    if (_detailsRecord != null)
                    {
                        UniqueStringSampledMeasurement uniqueStringMeasurement = measurement as UniqueStringSampledMeasurement;
                        // The sampled measurement also takes the sampling multiplier; the plain
                        // measurement takes only the session key. The result is true whenever a
                        // details record exists, whatever the measurement type.
                        if (uniqueStringMeasurement != null) uniqueStringMeasurement.Aggregate (_detailsRecord.KeyUserSessionString, helperData.GlimpseSamplingMultiplier);
                        else            (measurement as UniqueStringMeasurement)?.Aggregate (_detailsRecord.KeyUserSessionString);
                        aggregated = true;
                    }
                    break;
            }

            return aggregated;
        }

        #endregion

        #region Methods
        
        public bool GetFlag (Flags flag)
        {
            // True when any bit of the given flag is set.
            return 0 < ((int) _bitFlags & (int) flag);
        }

        public void SetFlag (Flags flag, bool add)
        {
            // Clears a flag by masking with its complement, which leaves the other bits unchanged.
            if (add) _bitFlags |= flag;
            else     _bitFlags = (Flags) ((int) _bitFlags & ~((int) flag));
        }

        public void StoreStrings()
        {
            // Only ever turns flags on, for each string that has a hash. The message check uses
            // DJB2 from version 3 and SDBM below.
            if (_urlHashDJB2     > 0) SetFlag (Flags.StoreUrl,     true);
            if (Version > 2 ? _messageDJB2 > 0 : _messageSDBM > 0) SetFlag (Flags.StoreMessage, true);
        }

        public void SetUrl (String url, FeederGlimpseSite site = null)
        {
            _urlOriginal    = url;
            // The prefix test is case-sensitive and a null or empty URL gives false. The helper
            // then fills _url and _urlHashDJB2, receiving the optional site.
            IsSsl           = !String.IsNullOrEmpty (_urlOriginal) && _urlOriginal.StartsWith ("https://");
            _url            = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2 (_urlOriginal, site, out _urlHashDJB2, MaxScriptUrlLength);
        }

        public void PrepareForCache()
        {
            // Drops text not flagged for storing, but only where a DJB2 hash exists. A message
            // that has only an SDBM hash keeps its text.
            if (_urlHashDJB2     > 0 && !StoreUrl)     _url     = null;
            if (_messageDJB2     > 0 && !StoreMessage) _message = null;
        }
        #endregion

        #region Properties

        public GlimpseDetailsRecord DetailsRecord           { get { return _detailsRecord; } set { _detailsRecord = value; } }
        /// <summary>
        /// The URL exactly as last passed to SetUrl or read from JSON, before preparation.
        /// </summary>
        internal string UrlOriginal                         { get { return _urlOriginal; } }

        #endregion

        #region Unique Identifier

        public String KeyUniqueIdentifier
        {
            get
            {
                var builder = new StringBuilder (KeyUniqueIdentifierMaxLength);
                builder.Append (_lineNumber).Append ('-').Append (_urlHashDJB2).Append ('-').Append (0 < _messageSDBM ? _messageSDBM : _messageDJB2);
                return builder.ToString();
            }
        }

        #endregion

        #region Variable Declarations

        /// <summary>
        /// Starts at 1 so a new object counts one occurrence.
        /// </summary>
        private byte    _counter    = 1;
        private Flags   _bitFlags;
        private String  _message;
        private String  _url;
        private UInt32  _lineNumber;
        private UInt32  _messageSDBM;
        private UInt64  _messageDJB2;
        private UInt64  _urlHashDJB2;
        /// <summary>
        /// Set by binary Read and cleared by JSON Read. It selects how Equals compares and is not
        /// copied.
        /// </summary>
        private bool    _isBinarySerialized;

        /// <summary>
        /// Supplies the record-level dimensions, metrics and user session key. It is not copied by
        /// the copy constructor.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;
        private String  _urlOriginal;


        #endregion
    }
}
