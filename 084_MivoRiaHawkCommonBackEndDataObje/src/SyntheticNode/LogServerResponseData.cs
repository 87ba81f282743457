/*
 * Carries a response made of success and failure counts, an optional corrupt index, error text and
 * an error status, and decides from these whether a retry should be requested. It writes and reads
 * a versioned binary record and a compact JSON object, renders HTML monitor rows, compares
 * instances and fills itself with random values. At version 3 every binary or JSON write
 * recomputes the stored retry flag from ShouldRequestRetry. TotalExpectedResults is neither
 * serialized nor copied, so it must be set before writing for a corrupt index to trigger a retry.
 * Which reader last filled an instance changes what Equals compares.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class LogServerResponseData : BaseVersionedData, ICloneable, IEquatable<LogServerResponseData>, IJsonReaderWriter, IRandomize
    {
        public const string ClassName = "LogServerResponseData";
        /// <summary>
        /// Version 2 adds the detailed errors and error status to the binary record; version 3 adds
        /// the retry flag to the binary record and to the JSON output.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCorruptIndexKey = ClassName + ".CorruptIndex";
        public const string RandomizeCountFailureKey = ClassName + ".CountFailure";
        public const string RandomizeCountSuccessKey = ClassName + ".CountSuccess";
        public const string RandomizeDetailedErrorsKey = ClassName + ".DetailedErrors";
        public const string RandomizeErrorStatusKey = ClassName + ".ErrorStatus";
        public const string RandomizeHasCorruptIndexKey = ClassName + ".HasCorruptIndex";
        public const string RandomizeHasDetailedErrorsKey = ClassName + ".HasDetailedErrors";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCorruptIndex = new RandomizeParameter(RandomizeCorruptIndexKey, 0L, 3L);
        private static readonly RandomizeParameter RandomizeCountSuccess = new RandomizeParameter(RandomizeCountSuccessKey, 0L, 10L);
        private static readonly RandomizeParameter RandomizeCountFailure = new RandomizeParameter(RandomizeCountFailureKey, 0L, 5L);
        private static readonly RandomizeParameter RandomizeDetailedErrors = new EnglishStringRandomizeParameter(RandomizeDetailedErrorsKey, 10, 50);
        /// <summary>
        /// Every value of AvailableSyntheticLogServerError is a candidate, so a random status can
        /// be any defined member, NoError included.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorStatus = new RandomizeParameter(RandomizeErrorStatusKey,
            (from AvailableSyntheticLogServerError x in Enum.GetValues(typeof(AvailableSyntheticLogServerError))
            select (long)x).ToArray());
        private static readonly RandomizeParameter RandomizeHasCorruptIndex = new RandomizeParameter(RandomizeCorruptIndexKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasDetailedErrors = new BooleanRandomizeParameter(RandomizeHasDetailedErrorsKey, 50);

        private const string JsonKeyCorruptIndex = "corrupt_index";
        private const string JsonKeyCountSuccess = "ok";
        private const string JsonKeyCountFailure = "reject";
        private const string JsonKeyDetailedErrors = "errors";
        private const string JsonKeyErrorStatus = "error_status";
        private const string JsonKeyShouldRetry = "should_retry";
        /// <summary>
        /// Statuses for which ShouldRequestRetry answers true whatever the corrupt index is.
        /// </summary>
        private static readonly HashSet<AvailableSyntheticLogServerError> RetryableErrorStatus = new HashSet<AvailableSyntheticLogServerError>
        {
            AvailableSyntheticLogServerError.InternalServerError,
            AvailableSyntheticLogServerError.ServiceUnavailable,
            AvailableSyntheticLogServerError.ScriptErrorSlowTime,
            AvailableSyntheticLogServerError.TemporaryRedirect,
            AvailableSyntheticLogServerError.ScriptActiveConnectionCleanUpTime
        };

        /// <summary>
        /// Null means no corrupt result was reported; JSON omits the key and the monitor shows a
        /// blank cell.
        /// </summary>
        private byte? _corruptIndex;
        private byte _countFailure;
        private byte _countSuccess;
        private string _detailedErrors;
        /// <summary>
        /// Stored flag; the getter of ShouldRetry ORs it with the computed answer, and writers at
        /// version 3 overwrite it.
        /// </summary>
        private bool _shouldRetry;
        /// <summary>
        /// Set by the binary reader and cleared by the JSON reader; Equals compares base data only
        /// when either side came from binary.
        /// </summary>
        private bool _isReadFromBinary;

        #region Properties

        [System.Runtime.Serialization.DataMember]
        public byte? CorruptIndex {
            get => _corruptIndex;
            set => _corruptIndex = value;
        }

        [System.Runtime.Serialization.DataMember]
        public byte CountFailure {
            get => _countFailure;
            set => _countFailure = value;
        }

        [System.Runtime.Serialization.DataMember]
        public byte CountSuccess {
            get => _countSuccess;
            set => _countSuccess = value;
        }

        [System.Runtime.Serialization.DataMember]
        public AvailableSyntheticLogServerError ErrorStatus { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DetailedErrors {
            get => _detailedErrors;
            // Routed through ConfigParameter.SetMember with a 65536 limit, unlike the other
            // setters; the constructor, JSON Read and Randomize go through here, while binary Read
            // fills the field directly.
            set => ConfigParameter.SetMember(ref _detailedErrors, value, 65536, RandomizeDetailedErrorsKey);
        }

        [System.Runtime.Serialization.DataMember]
        public bool ShouldRetry {
            // Returns true if either the stored flag or the live computation says so, so reading
            // it can yield true even when the field is false.
            get => _shouldRetry || ShouldRequestRetry();
            set => _shouldRetry = value;
        }

        /// <summary>
        /// When true, GetResponseString answers with a single digit instead of JSON.
        /// </summary>
        public bool IsUsingNumericResponse { get; set; }

        /// <summary>
        /// Input to ShouldRequestRetry only; it is not serialized, copied or compared, and Clear
        /// resets it to 0.
        /// </summary>
        public byte TotalExpectedResults { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        #endregion Properties

        #region Constructor/Destructor

        public LogServerResponseData() { }

        /// <summary>
        /// Detailed errors pass through the property setter; the other values are stored directly.
        /// </summary>
        public LogServerResponseData(byte countSuccess, byte countFailure, byte? corruptIndex = null, AvailableSyntheticLogServerError errorStatus = AvailableSyntheticLogServerError.NoError, string detailedErrors = null, bool shouldRetry = false)
        {
            _countSuccess = countSuccess;
            _countFailure = countFailure;
            _corruptIndex = corruptIndex;
            DetailedErrors = detailedErrors;
            ErrorStatus = errorStatus;
            _shouldRetry = shouldRetry;
        }

        public LogServerResponseData(LogServerResponseData copyFrom) : base(copyFrom)
        {
            _corruptIndex = copyFrom._corruptIndex;
            _countFailure = copyFrom._countFailure;
            _countSuccess = copyFrom._countSuccess;
            _detailedErrors = copyFrom._detailedErrors;
            ErrorStatus = copyFrom.ErrorStatus;
            // Copies the ShouldRetry property, not the field, so a computed retry becomes a stored
            // one; TotalExpectedResults and IsUsingNumericResponse are not copied.
            _shouldRetry = copyFrom.ShouldRetry;
        }
        #endregion Constructor/Destructor

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Goes through the JSON writer, which at version 3 also overwrites the stored retry flag.
        /// </summary>
        public override string ToString()
        {
            Write(out var writer);
            return writer.ToString();
        }

        #region ICloneable Member

        public object Clone()
        {
            return new LogServerResponseData(this);
        }
        #endregion ICloneable Member

        #region IBinaryReaderWriter Member

        /// <summary>
        /// Field order must match Read exactly: counts, nullable corrupt index, then the
        /// version-gated fields, then the end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_countSuccess);
            writer.Write(_countFailure);
            BinaryFileUtility.WriteNullable(writer, _corruptIndex);
            var localVersion = Version;
            if (localVersion > 1)
            {
                BinaryFileUtility.WriteVarString2(writer, _detailedErrors);
                writer.Write((byte)ErrorStatus);
                if (localVersion > 2)
                {
                    // Recomputing here replaces an explicitly set true with false when neither the
                    // corrupt index nor the status calls for a retry.
                    _shouldRetry = ShouldRequestRetry();
                    writer.Write(_shouldRetry);
                }
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Version-gated fields are reset before reading, so a version 1 record leaves them at
        /// their defaults instead of at stale values.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadFromBinary = true;
            base.Read(reader);
            _countSuccess = reader.ReadByte();
            _countFailure = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _corruptIndex);
            _detailedErrors = null;
            ErrorStatus = AvailableSyntheticLogServerError.NoError;
            _shouldRetry = false;
            // Version is taken after base.Read, so the gating uses whatever the base read leaves
            // in Version.
            var localVersion = Version;
            if (localVersion > 1)
            {
                BinaryFileUtility.ReadVarString2(reader, ref _detailedErrors);
                ErrorStatus = (AvailableSyntheticLogServerError)reader.ReadByte();
                if (localVersion > 2)
                {
                    _shouldRetry = reader.ReadBoolean();
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion IBinaryReaderWriter Member

        #region IJsonReaderWriter

        /// <summary>
        /// Zero counts, a null index, empty error text and NoError are left out. For example, 2
        /// successes and nothing else gives only the key ok with value 2.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            if (0 < _countSuccess) dictionary[JsonKeyCountSuccess] = new JsonObject(_countSuccess);
            if (0 < _countFailure) dictionary[JsonKeyCountFailure] = new JsonObject(_countFailure);
            if (_corruptIndex.HasValue) dictionary[JsonKeyCorruptIndex] = new JsonObject(_corruptIndex.Value);
            if (!string.IsNullOrEmpty(_detailedErrors)) dictionary[JsonKeyDetailedErrors] = new JsonObject(_detailedErrors);
            if (AvailableSyntheticLogServerError.NoError != ErrorStatus) dictionary[JsonKeyErrorStatus] = new JsonObject((byte)ErrorStatus);
            if (Version > 2)
            {
                _shouldRetry = ShouldRequestRetry();
                // Written only when true, so a missing key reads back as false.
                if (_shouldRetry) dictionary[JsonKeyShouldRetry] = new JsonObject(true);
            }
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Every field is reset first, and a key whose value has the wrong JSON type is ignored,
        /// leaving the default.
        /// </summary>
        public void Read(JsonObject reader)
        {
            _isReadFromBinary = false;
            reader.ValidateDictionary();
            var dictionary = reader.DictionaryObject;
            _corruptIndex = null;
            _countFailure = 0;
            _countSuccess = 0;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.NoError;
            _shouldRetry = false;
            // Integers pass through MathUtility.ValidateByte before being stored in the byte
            // fields.
            if (dictionary.TryGetValue(JsonKeyCountSuccess, out var jsonValue) && jsonValue.IsInteger) _countSuccess = MathUtility.ValidateByte(jsonValue.IntegerObject);
            if (dictionary.TryGetValue(JsonKeyCountFailure, out jsonValue) && jsonValue.IsInteger) _countFailure = MathUtility.ValidateByte(jsonValue.IntegerObject);
            if (dictionary.TryGetValue(JsonKeyCorruptIndex, out jsonValue) && jsonValue.IsInteger) _corruptIndex = MathUtility.ValidateByte(jsonValue.IntegerObject);
            if (dictionary.TryGetValue(JsonKeyDetailedErrors, out jsonValue) && jsonValue.IsString) DetailedErrors = jsonValue.StringObject;
            if (dictionary.TryGetValue(JsonKeyErrorStatus, out jsonValue) && jsonValue.IsInteger) ErrorStatus = (AvailableSyntheticLogServerError)jsonValue.IntegerObject;
            // Unlike the writer, this accepts the retry flag whatever the Version is.
            if (dictionary.TryGetValue(JsonKeyShouldRetry, out jsonValue) && jsonValue.IsBoolean) _shouldRetry = jsonValue.BooleanObject;
        }
        #endregion IJsonReaderWriter

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Column order must match the cells produced by GetMonitorContent.
            writer.Table().Tr().Th("Count<br/>Success").Th("Count<br/>Failure").Th("Corrupt<br/>Index").Th("Detailed<br/>Errors").Th("Error<br/>Status").Th("Should<br/>Retry?").TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Shows the stored retry field, not the computed ShouldRetry value.
            writer.Tr().Td(_countSuccess, "right").Td(_countFailure, "right").Td(_corruptIndex.HasValue ? _corruptIndex.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right").Td(_detailedErrors).Td(ErrorStatus).Td(_shouldRetry, "right").TrEnd();
            return writer.ToString();
        }
        #endregion Methods

        #region IEquatable<LogServerResponseData> Members

        public bool Equals(LogServerResponseData other)
        {
            // Base data is compared only when at least one side was read from binary; two
            // JSON-read or built objects skip it.
            var v = _isReadFromBinary || other._isReadFromBinary;
            // The retry flags are compared only when this instance's Version is 3 or higher, and
            // the stored fields are used, not the computed property.
            return (!v || base.Equals(other)) && ObjectUtility.Equals(_corruptIndex, other._corruptIndex) && _countFailure.Equals(other._countFailure) && _countSuccess.Equals(other._countSuccess) && string.Equals(_detailedErrors, other._detailedErrors) && ErrorStatus.Equals(other.ErrorStatus) && (Version < 3 || _shouldRetry.Equals(other._shouldRetry));
        }
        #endregion IEquatable<LogServerResponseData> Members
        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because it decides which fields are filled below.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var localVersion = Version;
            _countSuccess = RandomizeUtility.RandomByte(parameters, RandomizeCountSuccess);
            _countFailure = RandomizeUtility.RandomByte(parameters, RandomizeCountFailure);
            _corruptIndex = null;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.NoError;
            _shouldRetry = false;
            // The corrupt index is drawn before the version check, so version 1 objects can have
            // one too.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCorruptIndex)) _corruptIndex = RandomizeUtility.RandomByte(parameters, RandomizeCorruptIndex);
            if (localVersion <= 1) return;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDetailedErrors)) DetailedErrors = RandomizeUtility.RandomString(parameters, RandomizeDetailedErrors);
            // An error status is drawn only when there is a failure. TotalExpectedResults is not
            // set here, so at its default 0 only a retryable status can make the flag true.
            if (_countFailure > 0)
            {
                ErrorStatus = (AvailableSyntheticLogServerError)RandomizeUtility.RandomInt(parameters, RandomizeErrorStatus);
                _shouldRetry = ShouldRequestRetry();
            }
        }
        #endregion IRandomize Members

        /// <summary>
        /// Version and IsUsingNumericResponse are left unchanged.
        /// </summary>
        public void Clear()
        {
            _countFailure = 0;
            _countSuccess = 0;
            _corruptIndex = null;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.NoError;
            _shouldRetry = false;
            TotalExpectedResults = 0;
        }

        public bool ShouldRequestRetry()
        {
            // The subtraction yields an int, so TotalExpectedResults 0 gives -1 and no corrupt
            // index can trigger a retry.
            var maxExpectedIndex = TotalExpectedResults - 1;
            var corruptIndex = _corruptIndex;
            // Retries when a corrupt index lies before the last expected result, or when the
            // status is retryable. With 5 expected results the last index is 4, so index 2 retries
            // and index 4 does not.
            return maxExpectedIndex > corruptIndex.GetValueOrDefault() & corruptIndex.HasValue || RetryableErrorStatus.Contains(ErrorStatus);
        }

        public string GetResponseString()
        {
            if (IsUsingNumericResponse)
            {
                // Answers 1 only for exactly one success and NoError; 2 successes with NoError
                // fall through to the retry check, then to 2.
                if (AvailableSyntheticLogServerError.NoError == ErrorStatus && _countSuccess == 1) return "1";
                if (ShouldRequestRetry()) return "0";
                return "2";
            }
            // The JSON path also recomputes the stored retry flag when Version is above 2.
            Write(out var jsonWriter);
            return jsonWriter.ToString();
        }
    }
}
