/*
 * Represents one script-error entry of a real-user web record: a line number, an occurrence
 * counter, an error message and a script URL. The message and URL are kept together with hashes of
 * them. The object can be read from and written to JSON and to a versioned binary record, and in
 * the binary form each string can be dropped, leaving only its hash. Setting Version first decides
 * which message hash is used: SDBM before version 3 and DJB2 from version 3 on. For reports, the
 * entry supplies its own dimensions and metrics and passes any other dimension on to its attached
 * GlimpseDetailsRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    public class GlimpseDetailsScriptErrorData : BaseVersionedData, ICloneable, IEquatable<GlimpseDetailsScriptErrorData>, IInvalidInput, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "GlimpseDetailsScriptErrorData";

        #region Randomize

        public const string RandomizeVersionKey = "GlimpseDetailsScriptErrorData.Version";
        public const string RandomizeBitFlagsKey = "GlimpseDetailsScriptErrorData.BitFlags";
        public const string RandomizeCounterKey = "GlimpseDetailsScriptErrorData.Counter";
        public const string RandomizeLineNumberKey = "GlimpseDetailsScriptErrorData.LineNumber";
        public const string RandomizeMessageKey = "GlimpseDetailsScriptErrorData.Message";
        public const string RandomizeUrlKey = "GlimpseDetailsScriptErrorData.Url";

        /// <summary>
        /// Each parameter pairs a key with candidate values that Randomize reads through
        /// RandomizeUtility; callers can override an entry by its key in the dictionary they pass.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7);
        private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 1, 1, 1, 1, 2, 2, 3, 4, 5);
        private static readonly RandomizeParameter RandomizeLineNumber = new RandomizeParameter(RandomizeLineNumberKey, 1, 1, 1, 1, 1, 2, 2, 3, 4, 5);
        private static readonly RandomizeParameter RandomizeMessage = new EnglishStringRandomizeParameter(RandomizeMessageKey, RandomizeStringCase.UpperAndLowerCase, 16, 64);
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.LowerCaseOnly, 3, 8);

        #endregion

        #region Json

        public const string JsonKeyCounter = "c";
        public const string JsonKeyLineNumber = "n";
        public const string JsonKeyMessage = "m";
        public const string JsonKeyUrl = "u";

        /// <summary>
        /// Starting capacity of the dictionary built in the JSON Write method, which holds at most
        /// four keys.
        /// </summary>
        private const int JsonDictionaryInitialSize = 11;

        #endregion

        /// <summary>
        /// Bits stored as a single byte in the binary record. StoreMessage and StoreUrl decide
        /// whether a version 2 or later record carries the strings or only their hashes.
        /// </summary>
        [Flags]
        public enum Flags : int
        {
            None = 0,
            IsSsl = 1 << 0,
            StoreMessage = 1 << 1,
            StoreUrl = 1 << 2,
        }

        public GlimpseDetailsScriptErrorData()
        {
        }

        /// <summary>
        /// The details record is not copied, so a clone starts with no details record attached. The
        /// invalid-input properties are not copied either.
        /// </summary>
        public GlimpseDetailsScriptErrorData(GlimpseDetailsScriptErrorData copyFrom)
            : base(copyFrom)
        {
            _bitFlags = copyFrom._bitFlags;
            _counter = copyFrom._counter;
            _lineNumber = copyFrom._lineNumber;
            _message = copyFrom._message;
            _messageSDBM = copyFrom._messageSDBM;
            _messageDJB2 = copyFrom._messageDJB2;
            _url = copyFrom._url;
            _urlHashDJB2 = copyFrom._urlHashDJB2;
            _urlOriginal = copyFrom._urlOriginal;
            _isBinarySerialized = copyFrom._isBinarySerialized;
        }

        #region Properties

        [DataMember]
        public byte BitFlags
        {
            // Casting to byte keeps only the low eight bits of the flags; every defined flag fits
            // in them.
            get { return (byte)_bitFlags; }
            set { _bitFlags = (Flags)value; }
        }

        [DataMember]
        public byte Counter
        {
            get { return _counter; }
            // The counter never drops below 1, so assigning 0 stores 1, while 200 stays 200.
            set { _counter = Math.Max((byte)1, value); }
        }

        public bool HasMessageData
        {
            // True only when a message is held and at least one of the two message hashes is
            // non-zero.
            get { return (0 < _messageSDBM || 0 < _messageDJB2) && !string.IsNullOrEmpty(_message); }
        }

        public bool HasUrlData
        {
            get { return (0 < _urlHashDJB2) && !string.IsNullOrEmpty(_url); }
        }

        [IgnoreDataMember]
        public bool IsSsl
        {
            get { return GetFlag(Flags.IsSsl); }
            set { SetFlag(Flags.IsSsl, value); }
        }

        [DataMember]
        public uint LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        [DataMember]
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Version must be set before Message, because it picks the hash that gets filled.
                // In version 3 or later only _messageDJB2 is updated, and in earlier versions only
                // _messageSDBM is, so the other hash keeps whatever value it already had.
                if (Version > 2)
                {
                    // The helper returns the prepared string to store and writes the hash through
                    // the out argument, using a length limit of 255.
                    _message = GlimpseMatchDataFlyweight.PrepareUserAgentForHashDJB2(value, out _messageDJB2, 255);                
                }
                else
                {
                    _message = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM(value, out _messageSDBM, 255);
                }
            }
        }

        [DataMember]
        public uint MessageSDBM
        {
            get { return _messageSDBM; }
            set { _messageSDBM = value; }
        }

        [DataMember]
        public ulong MessageDJB2
        {
            get { return _messageDJB2; }
            set { _messageDJB2 = value; }
        }

        [IgnoreDataMember]
        public bool StoreMessage
        {
            get { return GetFlag(Flags.StoreMessage); }
            set { SetFlag(Flags.StoreMessage, value); }
        }

        [IgnoreDataMember]
        public bool StoreUrl
        {
            get { return GetFlag(Flags.StoreUrl); }
            set { SetFlag(Flags.StoreUrl, value); }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            // Goes through SetUrl, so assigning a URL also updates IsSsl, _urlOriginal and
            // _urlHashDJB2.
            set { SetUrl(value); }
        }

        public string UrlFull
        {
            get
            {
                if (string.IsNullOrEmpty(_url))
                {
                    return string.Empty;
                }

                return string.Format("http{0}://{1}", IsSsl ? "s" : string.Empty, _url);
            }
        }

        [DataMember]
        public ulong UrlHashDJB2
        {
            get { return _urlHashDJB2; }
            set { _urlHashDJB2 = value; }
        }

        #endregion

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #region IReportAggregationData implementation

        #region IInvalidData implementation

        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        #endregion

        public string LabelPrefix { get { return "web-script-error"; } }

        // Collect metrics...
        public System.Collections.Generic.List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                System.Collections.Generic.List<AvailablePartitionTestReportMetricType> metricTypes = new System.Collections.Generic.List<AvailablePartitionTestReportMetricType>();
                
                metricTypes.Add(AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorCount);
                metricTypes.Add(AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPageViews);
                metricTypes.Add(AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPagesWithErrorCount);
                metricTypes.Add(AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorUsersWithErrorCount);

                return metricTypes;
            }
        }

        #endregion

        #region IReportDimensionData implementation

        public object Key
        {
            get
            {
                return string.Format("{0}-{1}-{2}", _lineNumber, _urlHashDJB2 > 0 ? _urlHashDJB2.ToString() : _url, _messageDJB2 > 0 ? _messageDJB2.ToString() : _message);
            }
        }

        #endregion

        #region IReportDimensionRegistered implementation

        // Collect in report like this: "<available-thing>.<available-quantity>"...
        public System.Collections.Generic.List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                System.Collections.Generic.List<AvailableLightCustomReportNonDateKey> dimensionKeys = new System.Collections.Generic.List<AvailableLightCustomReportNonDateKey>();

                dimensionKeys.Add(AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorLineNumber);
                dimensionKeys.Add(AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorUrl);
                dimensionKeys.Add(AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorMessage);
                
                // Also add any dimensions from the details record...
                dimensionKeys.AddRange((_detailsRecord ?? new GlimpseDetailsRecord()).RegisteredDimensions);

                return dimensionKeys;
            }
        }

        #endregion

        #region IJsonReaderWriter implementation

        public void Write(out JsonObject writer)
        {
            System.Collections.Generic.Dictionary<string, JsonObject> jsonObject = new System.Collections.Generic.Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            
            // Keys are written only for values that are present, so an empty entry produces an
            // empty JSON dictionary. Read treats every missing key as "leave the cleared default".
            if (!string.IsNullOrEmpty(_message))
            {
                jsonObject[JsonKeyMessage] = new JsonObject(_message);
            }

            if (!string.IsNullOrEmpty(_url))
            {
                // The URL is written in its full form with the scheme, so Read can pass it back
                // through SetUrl and recover IsSsl.
                jsonObject[JsonKeyUrl] = new JsonObject(UrlFull);
            }

            if (0 < _lineNumber)
            {
                jsonObject[JsonKeyLineNumber] = new JsonObject((long)_lineNumber);
            }

            // The counter is always at least 1 after Clear or the Counter setter, so this key is
            // normally written.
            if (0 < _counter)
            {
                jsonObject[JsonKeyCounter] = new JsonObject((long)_counter);
            }

            writer = new JsonObject(jsonObject);
        }

        public void Read(JsonObject reader)
        {
            // Marks the entry as coming from JSON. Equals then compares it by its strings rather
            // than by its hashes and flags.
            _isBinarySerialized = false;

            // Clear runs first, so a non-dictionary input leaves a cleared record with the counter
            // at 1. Clear does not reset Version.
            Clear();

            if (!reader.IsDictionary)
            {
                return;
            }

            var dictionary = reader.DictionaryObject;
            JsonObject jsonObject;

            if (dictionary.TryGetValue(JsonKeyMessage, out jsonObject) && (jsonObject != null) && jsonObject.IsString)
            {
                // Going through the Message setter computes the message hash with the hash kind
                // chosen by the current Version.
                Message = jsonObject.StringObject;
            }

            // Only _urlOriginal is set here; _url, IsSsl and the URL hash stay cleared until
            // SetUrl runs, which Equals does for entries not read from binary.
            if (dictionary.TryGetValue(JsonKeyUrl, out jsonObject) && (jsonObject != null) && jsonObject.IsString)
            {
                // Save the origin url, may need to re-create the flyweight stuff when pulled from blob!
                _urlOriginal = jsonObject.StringObject;
            }

            if (dictionary.TryGetValue(JsonKeyLineNumber, out jsonObject) && (jsonObject != null) && jsonObject.IsInteger)
            {
                // Value checks go through the details-record helpers, which receive this object as
                // their third argument.
                _lineNumber = GlimpseDetailsRecord.ValidateUInt(jsonObject, "line-number", this);
            }

            if (dictionary.TryGetValue(JsonKeyCounter, out jsonObject) && (jsonObject != null) && jsonObject.IsInteger)
            {
                // Assigned through Counter, so a value of 0 becomes 1.
                Counter = GlimpseDetailsRecord.ValidateByte(jsonObject, "counter", this);
            }
        }

        #endregion

        #region IBaseVersionedData implementation

        public void Clear()
        {
            HasInvalidInput = false;
            _messageSDBM = 0U;
            _messageDJB2 = 0UL;
            _urlHashDJB2 = 0UL;
            _bitFlags = Flags.None;
            // Resets to 1 to match the field initializer, which is the smallest value the Counter
            // setter allows.
            _counter = 1;
            _lineNumber = 0;
            _message = null;
            _url = null;
            _urlOriginal = null;
        }

        #region IBaseMonitorObjectData

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr()
                .Th("Line")
                .Th("Count")
                .Th("Message")
                .Th("Message (Hash)")
                .Th("URL")
                .Th("URL (Hash-DJB2)")
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr()
                .Td(_lineNumber, "right")
                .Td(_counter, "right")
                .Td(_message)
                .Td(Version < 3 ? string.Format("{0} (SDBM)", _messageSDBM) : string.Format("{0} (DJB2)", _messageDJB2), "right")
                .Td(UrlFull)
                .Td(_urlHashDJB2, "right")
                .TrEnd();

            return writer.ToString();
        }
        #endregion

        #endregion

        #region IBaseBinaryReaderWriter implementation

        public override void Write(BinaryWriter writer)
        {
            // The base data goes first so its version is known. The branches below depend on that
            // version, and Read has to mirror this exact order.
            base.Write(writer);

            byte version = Version;
            // Layout: line number (4 bytes), counter (1 byte) and flags (1 byte), then either the
            // hash-and-optional-string fields (version 2 or later) or the two raw strings (version
            // 1), then an end-of-record marker.
            writer.Write(_lineNumber);
            writer.Write(_counter);
            writer.Write((byte)_bitFlags);
            if (version > 1)
            {
                if (version < 3)
                {
                    // Version 2 writes a 4-byte SDBM message hash, while version 3 writes an
                    // 8-byte DJB2 hash in the same position.
                    writer.Write(_messageSDBM);
                    // The string follows only when StoreMessage is set and the hash is non-zero.
                    // Read checks the same condition using the flags byte it has just read, so
                    // both sides agree on whether a string is present.
                    if (StoreMessage && (0 < _messageSDBM))
                    {
                        BinaryFileUtility.WriteVarString1(writer, _message);
                    }
                }
                else
                {
                    writer.Write(_messageDJB2);
                    if (StoreMessage && (0 < _messageDJB2))
                    {
                        BinaryFileUtility.WriteVarString1(writer, _message);
                    }
                }

                writer.Write(_urlHashDJB2);
                // Same rule for the URL: StoreUrl set and a non-zero hash mean the URL string is
                // written right after its hash.
                if (StoreUrl && (0 < _urlHashDJB2))
                {
                    BinaryFileUtility.WriteVarString1(writer, _url);
                }
            }
            else
            {
                // String storage checks about if string needs to be stored updated after SetFlag...
                BinaryFileUtility.WriteVarString1(writer, _message);
                BinaryFileUtility.WriteVarString1(writer, _url);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Set before anything is read, so Equals compares this entry through hashes and flags.
            _isBinarySerialized = true;

            base.Read(reader);

            byte version = Version;
            _lineNumber = reader.ReadUInt32();
            _counter = reader.ReadByte();
            _bitFlags = (Flags)reader.ReadByte();
            if (version > 1)
            {
                if (version < 3)
                {
                    // The hash that the version does not use is zeroed, so only one of the two
                    // message hashes is non-zero after a read.
                    _messageDJB2 = 0;
                    _messageSDBM = reader.ReadUInt32();
                    if (StoreMessage && (0 < _messageSDBM))
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref _message);
                    }
                }
                else
                {
                    _messageDJB2 = reader.ReadUInt64();
                    _messageSDBM = 0;
                    if (StoreMessage && (0 < _messageDJB2))
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref _message);
                    }
                }

                _urlHashDJB2 = reader.ReadUInt64();
                if (StoreUrl && (0 < _urlHashDJB2))
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _url);
                }
            }
            else
            {           
                // Version 1 records carry no hashes, so all three are zeroed and the strings are
                // always read.
                _messageDJB2 = 0;
                _messageSDBM = 0;
                _urlHashDJB2 = 0;

                BinaryFileUtility.ReadVarString1(reader, ref _message);
                BinaryFileUtility.ReadVarString1(reader, ref _url);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IRandomize implementation

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared utility, passing this class's current version and its
            // version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, GlimpseDetailsScriptErrorData.CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            return new GlimpseDetailsScriptErrorData(this);
        }

        #endregion

        #region IEquatable implementation

        public bool Equals(GlimpseDetailsScriptErrorData other)
        {
            // The other entry must not be null. Version and the Store flags used below come from
            // this instance only.
            byte version = Version;
            // If either side came from binary, the full comparison runs. Otherwise both sides came
            // from JSON or code, and only the strings, counter and line number are compared.
            bool isBinarySerialized = (_isBinarySerialized || other._isBinarySerialized);
            if (!isBinarySerialized)
            {
                if (_url == null)
                {
                    // Entries read from JSON hold only _urlOriginal, so the URL is prepared here
                    // on both objects, and that changes their state, before the strings are
                    // compared.
                    SetUrl(_urlOriginal);
                }

                if (other._url == null)
                {
                    other.SetUrl(other._urlOriginal);
                }
            }

            // From version 2 on, a string is compared only when its Store flag is set. Otherwise
            // it may have been dropped, and the hash comparison in the binary branch stands in for
            // it.
            bool equals = (!isBinarySerialized || (base.Equals(other) &&
                        _bitFlags.Equals(other._bitFlags) &&
                        _messageSDBM.Equals(other._messageSDBM) &&
                        _messageDJB2.Equals(other._messageDJB2) &&
                        _urlHashDJB2.Equals(other._urlHashDJB2))) &&
                        (((version > 1) && !(StoreMessage)) || string.Equals(_message, other._message)) &&
                        (((version > 1) && !(StoreUrl)) || string.Equals(_url, other._url)) &&
                        _counter.Equals(other._counter) &&
                        _lineNumber.Equals(other._lineNumber);

            return equals;
        }

        #endregion

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // Version is chosen before Message is set so that the matching hash is computed.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

            // Set randomized values...
            _bitFlags = (Flags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
            _counter = RandomizeUtility.RandomByte(parameters, RandomizeCounter);
            _lineNumber = RandomizeUtility.RandomUInt(parameters, RandomizeLineNumber);

            Message = RandomizeUtility.RandomString(parameters, RandomizeMessage);
            Url = string.Format("http{0}://www.{1}.com/{2}", IsSsl ? "s" : string.Empty, RandomizeUtility.RandomString(parameters, RandomizeUrl), RandomizeUtility.RandomString(parameters, RandomizeUrl));
            
            if (version > 1)
            {
                // Simulate storage flags...
                if (!StoreMessage)
                {
                    _message = null;
                }

                if (!StoreUrl)
                {
                    _url = null;
                }
            }
            else
            {
                // When storing V1 files, all data is stored...
                StoreMessage = true;
                _messageSDBM = 0;
                _messageDJB2 = 0;
                StoreUrl = true;
                _urlHashDJB2 = 0;
            }
        }

        #region IReportDimensionData implementation
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object dimensionKey = null;

            // Own dimensions are answered here and every other filter goes to the details record.
            // With no details record attached, such filters give null.
            switch (filter.FilterType)
            {   
                case AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorLineNumber:
                    dimensionKey = _lineNumber;
                    break;
                case AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorUrl:
                    // NOTE: Generate object before checking local property because delegate asserts that message hash is known!
                    dimensionKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.WebClientExternalScriptErrorMessage:
                    // NOTE: Generate object before checking local property because delegate asserts that message hash is known!
                    dimensionKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                default:
                    if (_detailsRecord != null)
                    {
                        dimensionKey = _detailsRecord.GetDimensionKey(filter, delGenerateObject);
                    }
                    break;
            }

            return dimensionKey;
        }
        #endregion

        #region IReportAggregationData class implementation

        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorCount:
                    // Counts 1 only when the attached web record reports a detected script error.
                    // It gives 0 when no record is attached, or when the record holds a different
                    // error.
                    value = (_detailsRecord?.WebRecord?.Error == AvailableRealUserWebNetworkError.ScriptErrorDetected) ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPageViews:
                    value = 1;
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPagesWithErrorCount:
                    // The page-with-error metric uses the occurrence counter, for example 3 for an
                    // error seen three times.
                    value = _counter;
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorUsersWithErrorCount:
                    // User counting is answered by the details record; the result is null if none
                    // is attached.
                    value = _detailsRecord?.GetMetricValue(AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorUsersWithErrorCount, null);
                    break;
            }

            return value;
        }


        /// <summary>
        /// Returns false for unknown metric types, for the error-count metric when no script error
        /// was detected, and for user counting without a details record.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool success = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorCount:
                    if (_detailsRecord?.WebRecord?.Error == AvailableRealUserWebNetworkError.ScriptErrorDetected)
                    {
                        success = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPageViews:
                    success = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorPagesWithErrorCount:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _counter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.GlimpseWebExternalScriptErrorUsersWithErrorCount:
                    if (_detailsRecord != null)
                    {
                        // handle all measurement types
                        UniqueStringSampledMeasurement sampledMeasurement = measurement as UniqueStringSampledMeasurement;
                        if (sampledMeasurement != null)
                        {
                            // A sampled unique-string measurement is scaled by the sampling
                            // multiplier in the helper data. A plain unique-string measurement is
                            // aggregated without it.
                            sampledMeasurement.Aggregate(_detailsRecord.KeyUserSessionString, helperData.GlimpseSamplingMultiplier);
                        }
                        else
                        {
                            (measurement as UniqueStringMeasurement)?.Aggregate(_detailsRecord.KeyUserSessionString);
                        }
                        // Reported as success whenever a details record is attached, even if the
                        // measurement is neither of the two unique-string types.
                        success = true;
                    }                    
                    break;
            }

            return success;
        }
        #endregion

        #region Helper methods
        public bool GetFlag(Flags flag)
        {
            // Tests whether the given bits overlap the stored flags. For example, stored flags 5
            // (IsSsl and StoreUrl) against StoreMessage (2) give 5 & 2 = 0, so the result is
            // false.
            return (0 < (_bitFlags & flag));
        }

        public void SetFlag(Flags flag, bool add)
        {
            if (add)
            {
                _bitFlags |= flag;
            }
            else
            {
                // Clears only the given bits and leaves the rest untouched.
                _bitFlags &= (~flag);
            }
        }

        /// <summary>
        /// Only sets flags and never clears them, so a flag already set stays set even if its hash
        /// is zero.
        /// </summary>
        public void StoreStrings()
        {
            // In V2 hashed string data required fixed size buffer, so no need to verify message/url to store independently...
            // URL is required...
            if (0 < _urlHashDJB2)
            {
                SetFlag(Flags.StoreUrl, true);
            }

            byte version = Version;

            // Message is optional...
            if ((version > 2) ? (0 < _messageDJB2) : (0 < _messageSDBM))
            {
                SetFlag(Flags.StoreMessage, true);
            }
        }

        /// <summary>
        /// Keeps the raw input in _urlOriginal. _url then holds the prepared form, whose scheme is
        /// rebuilt by UrlFull from IsSsl.
        /// </summary>
        public void SetUrl(string url, FeederGlimpseSite site = null)
        {
            _urlOriginal = url;

            // Retrieve URL "http", "https"...
            IsSsl = !string.IsNullOrEmpty(_urlOriginal) && _urlOriginal.StartsWith("https://");

            // HashDJB2 needs to remove known prefixes before DJB2 and length check...
            _url = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_urlOriginal, site, out _urlHashDJB2, 255);
        }

        // Cache functions...
        public void PrepareForCache()
        {
            // If URL or message hashes are non-zero and user flags do no contain StoreUrl or StoreMessage...
            if ((_urlHashDJB2 > 0) && !StoreUrl)
            {
                _url = null;
            }

            if ((_messageDJB2 > 0) && !StoreMessage)
            {
                _message = null;
            }
        }
        #endregion

        public GlimpseDetailsRecord DetailsRecord
        {
            get { return _detailsRecord; }
            set { _detailsRecord = value; }
        }

        internal string UrlOriginal { get { return _urlOriginal; } }

        public string KeyUniqueIdentifier
        {
            get
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(KeyUniqueIdentifierMaxLength);

                stringBuilder.Append(_lineNumber).Append('-').Append(_urlHashDJB2).Append('-').Append((_messageSDBM > 0) ? _messageSDBM : _messageDJB2);

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Starts at 1 to match Clear and the Counter setter's lower limit.
        /// </summary>
        private byte _counter = 1;
        private Flags _bitFlags;
        private string _message;
        private string _url;
        private uint _lineNumber;
        private uint _messageSDBM;
        private ulong _messageDJB2;
        private ulong _urlHashDJB2;
        /// <summary>
        /// True after a binary read and false after a JSON read; it decides which comparison Equals
        /// performs.
        /// </summary>
        private bool _isBinarySerialized;
        private GlimpseDetailsRecord _detailsRecord;
        /// <summary>
        /// The URL exactly as it was received, kept so the prepared URL and its hash can be rebuilt
        /// later by SetUrl.
        /// </summary>
        private string _urlOriginal;

        internal const int MaxDictionaryKeys = 255;
        private const int MaxScriptUrlLength = 255;
        private const int MaxScriptErrorLength = 255;
        /// <summary>
        /// Room for two ulong values, one uint value and two dashes: the largest string
        /// KeyUniqueIdentifier can build.
        /// </summary>
        static private readonly int KeyUniqueIdentifierMaxLength = (2 * StringUtility.UlongDecimalDigitsLength) + StringUtility.UintDecimalDigitsLength + 2;
    }
}
