/*
 * Models a log server's reply to submitted results: success and failure counts, an optional
 * corrupt index, detailed error text, an error status and a retry flag. It stores this data in a
 * versioned binary layout (versions 1 to 3), in JSON that leaves out default values, and as HTML
 * monitor table rows. The retry decision comes from ShouldRequestRetry, which combines
 * TotalExpectedResults, the corrupt index and a fixed set of retryable statuses. The binary Write,
 * the JSON Write and Randomize all store that decision into the retry field. GetResponseString
 * returns either a one-character numeric code or the JSON text, depending on
 * IsUsingNumericResponse.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

// ReSharper disable once CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    ///     Represents the response of a log server to submitted results.
    /// </summary>
    /// <seealso cref="BaseVersionedData" />
    [Serializable]
    [DataContract]
    public class LogServerResponseData : BaseVersionedData, ICloneable, IEquatable<LogServerResponseData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        /// <summary>
        /// Randomize reads these defaults through RandomizeUtility, and a caller's parameter
        /// dictionary can replace them under the matching public key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion;
        private static readonly RandomizeParameter RandomizeCorruptIndex;
        private static readonly RandomizeParameter RandomizeCountSuccess;
        private static readonly RandomizeParameter RandomizeCountFailure;
        private static readonly RandomizeParameter RandomizeDetailedErrors;
        private static readonly RandomizeParameter RandomizeErrorStatus;
        private static readonly RandomizeParameter RandomizeHasCorruptIndex;
        private static readonly RandomizeParameter RandomizeHasDetailedErrors;
        /// <summary>
        /// ShouldRequestRetry uses this set, so any of these statuses asks for a retry whatever the
        /// corrupt index is.
        /// </summary>
        private static readonly HashSet<AvailableSyntheticLogServerError> RetryableErrorStatus;

        public const string ClassName = @"LogServerResponseData";
        /// <summary>
        /// Read, Write, Equals and Randomize compare Version against this: version 2 adds errors
        /// and status, and version 3 adds the retry flag.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        public const string RandomizeVersionKey = @"LogServerResponseData.Version";
        public const string RandomizeCorruptIndexKey = @"LogServerResponseData.CorruptIndex";
        public const string RandomizeCountFailureKey = @"LogServerResponseData.CountFailure";
        public const string RandomizeCountSuccessKey = @"LogServerResponseData.CountSuccess";
        public const string RandomizeDetailedErrorsKey = @"LogServerResponseData.DetailedErrors";
        public const string RandomizeErrorStatusKey = @"LogServerResponseData.ErrorStatus";
        public const string RandomizeHasCorruptIndexKey = @"LogServerResponseData.HasCorruptIndex";
        public const string RandomizeHasDetailedErrorsKey = @"LogServerResponseData.HasDetailedErrors";

        /// <summary>
        /// JSON property names; Write leaves out each one whose value is the default, and Read
        /// falls back to the default when a key is missing.
        /// </summary>
        private const string JsonKeyCorruptIndex = @"corrupt_index";
        private const string JsonKeyCountSuccess = @"ok";
        private const string JsonKeyCountFailure = @"reject";
        private const string JsonKeyDetailedErrors = @"errors";
        private const string JsonKeyErrorStatus = @"error_status";
        private const string JsonKeyShouldRetry = @"should_retry";

        /// <summary>
        /// Null means no corrupt index; ShouldRequestRetry then relies on the error status alone,
        /// because a lifted comparison with null is false.
        /// </summary>
        private byte? _corruptIndex;
        private byte _countFailure;
        private byte _countSuccess;
        private string _detailedErrors;
        private bool _shouldRetry;

        /// <summary>
        /// Set by the binary Read and cleared by the JSON Read; Equals uses it to decide whether
        /// the base class fields take part in the comparison.
        /// </summary>
        private bool _isReadFromBinary;

        [DataMember]
        public byte? CorruptIndex
        {
            get => _corruptIndex;
            set => _corruptIndex = value;
        }

        [DataMember]
        public byte CountFailure
        {
            get => _countFailure;
            set => _countFailure = value;
        }

        [DataMember]
        public byte CountSuccess
        {
            get => _countSuccess;
            set => _countSuccess = value;
        }

        [DataMember]
        public AvailableSyntheticLogServerError ErrorStatus { get; set; }

        [DataMember]
        public string DetailedErrors
        {
            get => _detailedErrors;
            // The constructor, the JSON Read and Randomize assign through this setter, but the
            // binary Read and the copy constructor write the field directly and skip
            // ConfigParameter.SetMember.
            set => ConfigParameter.SetMember(ref _detailedErrors, value, 65536, RandomizeDetailedErrorsKey);
        }

        [DataMember]
        public bool ShouldRetry
        {
            // Returns true if the stored flag is set or if the retry rule holds now, so a false
            // assignment does not hide a computed retry.
            get => _shouldRetry || ShouldRequestRetry();
            set => _shouldRetry = value;
        }

        /// <summary>
        /// Selects the numeric code in GetResponseString instead of the JSON text; it is not
        /// serialized and is not copied.
        /// </summary>
        public bool IsUsingNumericResponse { get; set; }

        /// <summary>
        /// Used only by ShouldRequestRetry. Clear resets it, but it is not serialized, so after any
        /// Read it keeps its earlier value.
        /// </summary>
        public byte TotalExpectedResults { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        static LogServerResponseData()
        {
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
            RandomizeCorruptIndex = new RandomizeParameter(RandomizeCorruptIndexKey, 0, 3);
            RandomizeCountSuccess = new RandomizeParameter(RandomizeCountSuccessKey,0,10);
            RandomizeCountFailure = new RandomizeParameter(RandomizeCountFailureKey, 0, 5);
            RandomizeDetailedErrors = new EnglishStringRandomizeParameter(RandomizeDetailedErrorsKey,10,50);
            // The choices are every value of the error enum, converted to long, so a randomized
            // status can be any defined member, including None.
            RandomizeErrorStatus = new RandomizeParameter(RandomizeErrorStatusKey, ((AvailableSyntheticLogServerError[]) Enum.GetValues(typeof (AvailableSyntheticLogServerError))).Cast<AvailableSyntheticLogServerError>()
                .Select(x => (long)x).ToArray());
            RandomizeHasCorruptIndex = new RandomizeParameter(RandomizeCorruptIndexKey,0,0,0,0,1);
            RandomizeHasDetailedErrors = new BooleanRandomizeParameter(RandomizeHasDetailedErrorsKey, 50);
            RetryableErrorStatus = new HashSet<AvailableSyntheticLogServerError>(new[] { AvailableSyntheticLogServerError.StoredDataIsCorrupt, AvailableSyntheticLogServerError.RejectedPublishIdInvalid, AvailableSyntheticLogServerError.RejectedPublishCompanyUnauthorized, AvailableSyntheticLogServerError.RejectedPublishIdMissing, AvailableSyntheticLogServerError.UnknownError });
        }

        public LogServerResponseData()
        {
        }

        /// <summary>
        /// Detailed errors go through the property setter; the other arguments are stored in their
        /// fields as given.
        /// </summary>
        public LogServerResponseData(byte countSuccess, byte countFailure, byte? corruptIndex = null, AvailableSyntheticLogServerError errorStatus = AvailableSyntheticLogServerError.None, string detailedErrors = null, bool shouldRetry = false)
        {
            _countSuccess = countSuccess;
            _countFailure = countFailure;
            _corruptIndex = corruptIndex;
            DetailedErrors = detailedErrors;
            ErrorStatus = errorStatus;
            _shouldRetry = shouldRetry;
        }

        /// <summary>
        /// Copies ShouldRetry through its getter, so a computed retry becomes a stored true.
        /// TotalExpectedResults, IsUsingNumericResponse and the binary-read marker are not copied.
        /// </summary>
        public LogServerResponseData(LogServerResponseData copyFrom) : base(copyFrom)
        {
            _corruptIndex = copyFrom._corruptIndex;
            _countFailure = copyFrom._countFailure;
            _countSuccess = copyFrom._countSuccess;
            _detailedErrors = copyFrom._detailedErrors;
            ErrorStatus = copyFrom.ErrorStatus;
            _shouldRetry = copyFrom.ShouldRetry;
        }

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and its version key.
        /// </summary>
        public static IDictionary<string,RandomizeParameter> GetVersionParameters(byte version, IDictionary<string,RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #region | Namespace Member Overrides |

        /// <summary>
        /// Goes through the JSON Write, so at version 3 and above this call also updates the stored
        /// retry flag.
        /// </summary>
        public override string ToString()
        {
            JsonObject containerObject;
            Write(out containerObject);
            return containerObject.ToString();
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new LogServerResponseData(this);
        }
        #endregion

        #region IDataStream Members

        /// <summary>
        /// Field order is success, failure, nullable corrupt index, then errors and status from
        /// version 2, then the retry flag from version 3, then an end-of-record marker; Read must
        /// consume exactly the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_countSuccess);
            writer.Write(_countFailure);
            BinaryFileUtility.WriteNullable(writer, _corruptIndex);
            // Uses the Version value on the instance, so an object set to version 1 writes neither
            // the errors nor the status.
            var version = Version;
            if (version > 1)
            {
                BinaryFileUtility.WriteVarString2(writer, _detailedErrors);
                writer.Write((byte)ErrorStatus);
                if (version > 2)
                {
                    // Replaces the stored flag with the computed rule before writing it. A true
                    // value set through the setter is therefore written as false when the rule
                    // does not hold.
                    _shouldRetry = ShouldRequestRetry();
                    writer.Write(_shouldRetry);
                }
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Uses the same field order as the binary Write; the Version read by base.Read decides
        /// which optional fields follow.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadFromBinary = true;
            base.Read(reader);
            _countSuccess = reader.ReadByte();
            _countFailure = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _corruptIndex);
            // Resets the fields that later versions add, so a version 1 record leaves no values
            // behind from an earlier read.
            _detailedErrors = null;
            ErrorStatus = AvailableSyntheticLogServerError.None;
            _shouldRetry = false;
            var version = Version;
            if (version > 1)
            {
                BinaryFileUtility.ReadVarString2(reader, ref _detailedErrors);
                ErrorStatus = (AvailableSyntheticLogServerError)reader.ReadByte();
                if (version > 2)
                {
                    _shouldRetry = reader.ReadBoolean();
                }
             
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Omits zero counts, a null index, empty errors and a None status. For example, 3
        /// successes and 0 failures at version 1 produce only the "ok" property.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var properties = new Dictionary<string, JsonObject>();
            if (0 < _countSuccess)
            {
                properties[JsonKeyCountSuccess] = new JsonObject((long)_countSuccess);
            }
            if (0 < _countFailure)
            {
                properties[JsonKeyCountFailure] = new JsonObject((long)_countFailure);
            }
            if (_corruptIndex.HasValue)
            {
                properties[JsonKeyCorruptIndex] = new JsonObject((long)_corruptIndex.Value);
            }
            if (!string.IsNullOrEmpty(_detailedErrors))
            {
                properties[JsonKeyDetailedErrors] = new JsonObject(_detailedErrors);
            }
            if(ErrorStatus != AvailableSyntheticLogServerError.None)
            {
                properties[JsonKeyErrorStatus] = new JsonObject((long)(byte)ErrorStatus);
            }
            // The retry flag is emitted only when it is true, and only at version 3 and above; the
            // recomputed value is also kept in the field.
            if (Version > 2)
            {
                _shouldRetry = ShouldRequestRetry();
                if (_shouldRetry)
                {
                    properties[JsonKeyShouldRetry] = new JsonObject(true);
                }
            }
            writer = new JsonObject(properties);
        }

        /// <summary>
        /// Resets every field first, so each key missing from the dictionary leaves its default.
        /// The integer values go through MathUtility.ValidateByte before they are stored.
        /// </summary>
        public void Read(JsonObject reader)
        {
            _isReadFromBinary = false;
            reader.ValidateDictionary();
            var properties = reader.DictionaryObject;
            // Version and TotalExpectedResults are left untouched here, because JSON carries
            // neither of them.
            _corruptIndex = null;
            _countFailure = 0;
            _countSuccess = 0;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.None;
            _shouldRetry = false;
            if (properties.TryGetValue(JsonKeyCountSuccess, out JsonObject jsonObject) && jsonObject.IsInteger)
            {
                _countSuccess = MathUtility.ValidateByte(jsonObject.IntegerObject);
            }
            if (properties.TryGetValue(JsonKeyCountFailure, out jsonObject) && jsonObject.IsInteger)
            {
                _countFailure = MathUtility.ValidateByte(jsonObject.IntegerObject);
            }
            if (properties.TryGetValue(JsonKeyCorruptIndex, out jsonObject) && jsonObject.IsInteger)
            {
                _corruptIndex = MathUtility.ValidateByte(jsonObject.IntegerObject);
            }
            if (properties.TryGetValue(JsonKeyDetailedErrors, out jsonObject) && jsonObject.IsString)
            {
                DetailedErrors = jsonObject.StringObject;
            }
            if (properties.TryGetValue(JsonKeyErrorStatus, out jsonObject) && jsonObject.IsInteger)
            {
                ErrorStatus = (AvailableSyntheticLogServerError)jsonObject.IntegerObject;
            }
            if (properties.TryGetValue(JsonKeyShouldRetry, out jsonObject) && jsonObject.IsBoolean)
            {
                _shouldRetry = jsonObject.BooleanObject;
            }
        }
        #endregion

        #region IMonitorStreamObject Members

        /// <summary>
        /// Column order must match the cells that GetMonitorContent emits for each row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table()
                .Tr()
                .Th("Count<br/>Success")
                .Th("Count<br/>Failure")
                .Th("Corrupt<br/>Index")
                .Th("Detailed<br/>Errors")
                .Th("Error<br/>Status")
                .Th("Should<br/>Retry?")
                .TrEnd()
                ;
            return writer.ToString();
        }

        /// <summary>
        /// A null corrupt index is shown as a non-breaking space, and a number uses invariant
        /// culture. The retry cell shows the stored field, not the computed ShouldRetry.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr()
                .Td(_countSuccess,"right")
                .Td(_countFailure,"right")
                .Td(_corruptIndex.HasValue ? _corruptIndex.Value.ToString(CultureInfo.InvariantCulture) : @"&nbsp;" ,"right")
                .Td(_detailedErrors)
                .Td(ErrorStatus)
                .Td(_shouldRetry,"right")
                .TrEnd()
                ;
            return writer.ToString();
        }
        #endregion

        #region IEquatable<LogServerResponseData> Members

        /// <summary>
        /// Calls other members directly, so a null argument is dereferenced.
        /// </summary>
        public bool Equals(LogServerResponseData other)
        {
            // Base class data, such as the version, takes part only when at least one side came
            // from binary.
            var containsBinary = _isReadFromBinary || other._isReadFromBinary;
            // The retry flag is compared only when this instance is at version 3 or above, which
            // matches the versions that store it.
            return (!containsBinary || base.Equals(other)) && _corruptIndex.Equals(other._corruptIndex) && _countFailure.Equals(other._countFailure) && _countSuccess.Equals(other._countSuccess) && string.Equals(_detailedErrors, other._detailedErrors) && ErrorStatus.Equals(other.ErrorStatus) && (Version < 3 || _shouldRetry.Equals(other._shouldRetry));
        }
        #endregion

        #region IRandomize Members

        [SuppressMessage("Microsoft.Usage","CA1806")]
        public void Randomize(IDictionary<string,RandomizeParameter> parameters)
        {
            // Version is chosen first, because the later steps decide from it whether to fill the
            // version 2 fields.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _countSuccess = RandomizeUtility.RandomByte(parameters, RandomizeCountSuccess);
            _countFailure = RandomizeUtility.RandomByte(parameters, RandomizeCountFailure);
            _corruptIndex = null;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.None;
            _shouldRetry = false;
            // Decides whether an index is present and then draws its value, so the randomized
            // index is null or comes from the configured range.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCorruptIndex))
            {
                _corruptIndex = RandomizeUtility.RandomByte(parameters, RandomizeCorruptIndex);
            }
            if (version > 1)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDetailedErrors))
                {
                    DetailedErrors = RandomizeUtility.RandomString(parameters, RandomizeDetailedErrors);
                }
                // An error status is drawn only when there is at least one failure. With zero
                // failures the status stays None and the retry flag stays false.
                if (_countFailure > 0)
                {
                    ErrorStatus = (AvailableSyntheticLogServerError) RandomizeUtility.RandomInt(parameters, RandomizeErrorStatus);
                    _shouldRetry = ShouldRequestRetry();
                }
                
            }
        }


        #endregion

        /// <summary>
        /// Resets the data fields and TotalExpectedResults; Version, IsUsingNumericResponse and the
        /// binary-read marker keep their values.
        /// </summary>
        public void Clear()
        {
            _countFailure = 0;
            _countSuccess = 0;
            _corruptIndex = null;
            _detailedErrors = null;
            _shouldRetry = false;
            ErrorStatus = AvailableSyntheticLogServerError.None;
            _shouldRetry = false;
            TotalExpectedResults = 0;
        }

        /// <summary>
        /// Returns true when the corrupt index lies before the last expected result, or when the
        /// status is retryable. For example, 5 expected with index 2 gives 4 &gt; 2, which is true,
        /// while index 4 gives 4 &gt; 4, which is false.
        /// </summary>
        public bool ShouldRequestRetry()
        {
            // The subtraction promotes to int, so TotalExpectedResults 0 gives -1, and no byte
            // index passes the test.
            return (TotalExpectedResults - 1) > _corruptIndex || RetryableErrorStatus.Contains(ErrorStatus);
        }

        /// <summary>
        /// In numeric mode "1" means accepted, "0" means retry and "2" means no retry; otherwise
        /// the JSON text is returned.
        /// </summary>
        public string GetResponseString()
        {
           if (IsUsingNumericResponse)
           {
               // Only a single success with no error counts as accepted. Two successes with status
               // None fall through to the retry check.
               if (ErrorStatus == AvailableSyntheticLogServerError.None && _countSuccess == 1)
               {
                   return "1";
               }
               else
               {
                   // Computed on the spot rather than read from the stored flag, so the result
                   // follows the current index, total and status.
                   if (ShouldRequestRetry())
                   {
                       return "0";
                   }
                   else
                   {
                       return "2";
                   }
               }
           }
           else
           {
               // Same output as ToString, including the update of the stored retry flag at version
               // 3 and above.
               JsonObject containerObject;
               Write(out containerObject);
               return containerObject.ToString();
           }
        }
    }
}
