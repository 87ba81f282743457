namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Text;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Contains the SSL data collected through performing HTTPS tests.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(SslData))]
    public class SslDataFlyweight : BaseMonitorData, IEquatable<SslDataFlyweight>
    {
        /// <summary>
        /// Current version of SslDataFlyweight.
        /// </summary>
        public const byte CurrentVersionValueSslFlyweight = 0x01;

        private static readonly RandomizeParameter RandomizeVersionSslFlyweight = new RandomizeParameter(
            RandomizeVersionSslFlyweightKey, CurrentVersionValueSslFlyweight);

        /// <summary>
        /// Class name for use in debug messages, configs, etc.
        /// </summary>
        public const string ClassName = "SslDataFlyweight";

        /// <summary>
        /// Used for randomization, representing the version of the test.
        /// </summary>
        public const string RandomizeVersionSslFlyweightKey = ClassName + ".Version";

        /// <summary>
        /// Used for randomization, representing the error code.
        /// </summary>
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

        /// <summary>
        /// Used for randomization, representing whether an error code is set.
        /// </summary>
        public const string RandomizeHasErrorCodeKey = ClassName + ".HasErrorCode";

        private byte _versionSslFlyweight = CurrentVersionValueSslFlyweight;

        /// <summary>
        /// Gets or sets the version of the base SSL data.
        /// </summary>
        public byte VersionSslFlyweight // mapped to: version_ssl.
        {
            get { return _versionSslFlyweight; }
            // Reading goes through this setter, so a version from stored data is checked against
            // the current version before it is kept.
            private set { _versionSslFlyweight = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSslFlyweight); }
        }

        /// <summary>
        /// Gets or sets the version of the base SSL data.
        /// </summary>
        public byte VersionSslFlyweightForUnitTest // mapped to: version_ssl.
        {
            get { return _versionSslFlyweight; }
            // The unit test accessor writes the field directly without the version check, so tests
            // can build instances carrying versions the reading path would reject.
            set { _versionSslFlyweight = value; }
        }

        /// <summary>
        /// These are the candidate error codes for randomized data; 0 is left out here because it
        /// is produced through the HasErrorCode flag instead.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode =
            new RandomizeParameter(RandomizeErrorCodeKey, 1, 2, 3, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 89, 90, 91, 255);

        /// <summary>
        /// Used to randomize HasErrorCode flag. This is a hack to add some additional 
        /// randomization for error 0 (no error). If Has Error Code is false, 0 is set.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasErrorCode =
            new RandomizeParameter(RandomizeHasErrorCodeKey, 0, 0, 0, 0, 0, 0, 1);

        #region Data Members

        private int? _keyExchangeTimeMSec;

        /// <summary>
        /// Key exchange time in milliseconds.
        /// </summary>
        [DataMember]
        public int? KeyExchangeTimeMSec // mapped to: key_exch_time.
        {
            get { return _keyExchangeTimeMSec; }
            set { _keyExchangeTimeMSec = value; }
        }

        /// <summary>
        /// Randomized key exchange times fall between 1 and 1000 milliseconds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeKeyExchangeTimeMSec =
            new RandomizeParameter(RandomizeKeyExchangeTimeMSecKey, 0x00000001, 0x000003E8);

        /// <summary>
        /// Used for randomization, representing the SSL Key Exchange Time in Milliseconds.
        /// </summary>
        public const string RandomizeKeyExchangeTimeMSecKey = ClassName + ".KeyExchangeTimeMSec";

        private string _subjectAlternativeName;

        /// <summary>
        /// The server name as indicated by the URL for the SSL certificate. Mapped to: subject_alternative_name.
        /// </summary>
        [DataMember]
        public string SubjectAlternativeName // mapped to: subject_alternative_name.
        {
            get { return _subjectAlternativeName; }
            set 
            {
                // The value is limited to 8192 characters. The randomization key is passed along
                // as well, so the set rules can refer back to the matching randomization
                // parameter.
                ConfigParameter.SetMember(ref _subjectAlternativeName, value, 8192, RandomizeSubjectAlternativeNameKey);
            }
        }

        /// <summary>
        /// Randomized names are 300 characters long at most, which is well under the 8192 limit on
        /// the setter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSubjectAlternativeName =
            new EnglishStringRandomizeParameter(RandomizeSubjectAlternativeNameKey, 300);

        /// <summary>
        /// Used for randomization, representing the Subject Alternative Name in SSL Certificate.
        /// </summary>
        public const string RandomizeSubjectAlternativeNameKey = ClassName + ".SubjectAlternativeName";

        private DateTime _validFrom;

        /// <summary>
        /// Beginning of the certificate's validity.
        /// </summary>
        [DataMember]
        public DateTime ValidFrom // mapped to: valid_from.
        {
            get { return _validFrom; }
            set { _validFrom = value; }
        }

        private static readonly RandomizeParameter RandomizeValidFrom =
            new RandomizeParameter(RandomizeValidFromKey, 1, 100);

        /// <summary>
        /// Used for randomization, representing the SSL Certificate Valid From Date.
        /// </summary>
        public const string RandomizeValidFromKey = ClassName + ".ValidFrom";

        private DateTime _validTo;

        /// <summary>
        /// Ending of the certificate's validity.
        /// </summary>
        [DataMember]
        public DateTime ValidTo // mapped to: valid_to.
        {
            get { return _validTo; }
            set { _validTo = value; }
        }

        private static readonly RandomizeParameter RandomizeValidTo =
            new RandomizeParameter(RandomizeValidToKey, 1, 100);

        /// <summary>
        /// Used for randomization, representing the SSL Certificate Valid To Date.
        /// </summary>
        public const string RandomizeValidToKey = ClassName + ".ValidTo";

        #endregion
        #region Overriden Methods

        /// <summary>
        /// Gets or sets the Response Time in Milliseconds.
        /// </summary>
        [DataMember]
        public override Int32 ResponseTimeMSec
        {
            get
            {
                // The response time is always derived as connect time plus key exchange time, both
                // normalized, with a missing part counting as zero. For example, a connect time of
                // 40 and a key exchange time of 25 give 65. The assigned value only reaches the
                // base property and is not what this getter returns.
                return this.ConnectTimeMSecNormalized.GetValueOrDefault() +
                    this.KeyExchangeTimeMSecNormalized.GetValueOrDefault();
            }
            set
            {
                // The setter is kept so that data contract deserialization and base code can
                // assign the value, but reads through this class never return what was stored
                // here.
                base.ResponseTimeMSec = value;
            }
        }

        /// <summary>
        /// Gets the days left to expiration of the certificate based on the actual runtime.
        /// </summary>
        /// <param name="actualRuntime">The runtime to use for calculations, UTC.</param>
        /// <returns>value in days or null is not applicable.</returns>
        public double? GetExpirationTimeInDays(DateTime actualRuntime)
        {
            // The expiry is computed from ValidTo alone; ValidFrom has no effect on the result.
            return PrimaryBaseSyntheticNodeTestResultsData.GetExpirationTimeInDays(actualRuntime, _validTo);
        }

        /// <summary>
        /// Get normalized key exchange time, or null if not used.
        /// </summary>
        public int? KeyExchangeTimeMSecNormalized
        {
            get
            {
                if (!_keyExchangeTimeMSec.HasValue)
                {
                    return null;
                }

                // Only a value that is present is normalized; a null stays null, so callers can
                // tell an unused phase apart from a zero.
                return BaseWaterfallMetric.GetNormalizedMSec(_keyExchangeTimeMSec.Value);
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public SslDataFlyweight()
        {
        }

        /// <summary>
        /// Creates a new instance of this class, setting the address and the error code.
        /// </summary>
        /// <param name="address">The IP address.</param>
        /// <param name="errorCode">The error code.</param>
        public SslDataFlyweight(IPAddress address, AvailableSslErrorCode errorCode)
            : base(address, (Int32)errorCode)
        {
        }

        /// <summary>
        /// Creates a new instance of this class, copying the provided object.
        /// </summary>
        /// <param name="copyFrom">The object to copy from.</param>
        public SslDataFlyweight(SslDataFlyweight copyFrom)
            : base(copyFrom)
        {
            // Every field declared in this class is copied here. A new field must be added here as
            // well, or Clone will drop it.
            _keyExchangeTimeMSec = copyFrom._keyExchangeTimeMSec;
            _subjectAlternativeName = copyFrom._subjectAlternativeName;
            _validFrom = copyFrom._validFrom;
            _validTo = copyFrom._validTo;
        }

        #endregion
        #region Implementation

        /// <summary>
        /// Given a parameter set with required version, clone input and adjust it to conform
        /// to the requested version.
        /// </summary>
        /// <param name="version">The version to adjust for.</param>
        /// <param name="parameters">The parameters to adjust.</param>
        /// <returns>corrected set of parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base set is adjusted to version 2 first, and only then is this class's own
            // version applied to that result, so the layers are resolved from the base outward.
            var originalVersionParameters = BaseMonitorData.GetVersionParameters(2, parameters); // call this first to be consistent
            return RandomizeUtility.GetVersionParameters(version, originalVersionParameters, CurrentVersionValueSslFlyweight, RandomizeVersionSslFlyweightKey);
        }

        /// <summary>
        /// Returns the CSV header.
        /// </summary>
        /// <returns>The header.</returns>
        public static string GetCsvHeader()
        {
            return BaseMonitorData.GetCsvHeader() +
                ",key-exch-time,subject-alternative-name,valid-from,valid-to";
        }

        #endregion
        #region Serialization

        /* With updates to serialization of objects, make sure to:
         * 1. Copy to skeleton implementation.
         * 2. Copy to Mobile implementation(s).
         * 3. Persist object from DB and make sure de-serialization still works.
         * 4. Send object to older file pipe and make sure it are read correctly.
         */

        /// <summary>
        /// This is used mainly for debugging and not for anything beyond that.
        /// </summary>
        /// <returns>The object serialized to a string.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            if (_keyExchangeTimeMSec.HasValue)
            {
                // The raw value is printed here, unlike the text file, which writes the normalized
                // value.
                sb.AppendFormat(CultureInfo.InvariantCulture, ", keyexch_time={0}", BaseWaterfallMetric.GetTimingString(_keyExchangeTimeMSec.Value, true));
            }
            if (!String.IsNullOrEmpty(_subjectAlternativeName))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", subject_alternative_name={0}", _subjectAlternativeName);
            }
            // Both dates are always printed, even when they are still default(DateTime).
            sb.AppendFormat(CultureInfo.InvariantCulture, ", valid_from={0}", _validFrom);
            sb.AppendFormat(CultureInfo.InvariantCulture, ", valid_to={0}", _validTo);
            return sb.ToString();
        }

        /// <summary>
        /// Creates a copy of the object.
        /// </summary>
        /// <returns>A copy of the object.</returns>
        public override Object Clone()
        {
            return new SslDataFlyweight(this);
        }

        private const string JsonKeyVersionSslFlyweight = "VSF";
        private const string JsonKeyKeyExchangeTimeMSec = "KX";
        private const string JsonKeySubjectAlternativeName = "SR";
        private const string JsonKeyValidFrom = "VF";
        private const string JsonKeyValidTo = "VT";

        /// <summary>
        /// Writes this object to a file in JSON format.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            // The third argument to each entry is the default value for that key. The JSON keys
            // are short codes, and renaming them would make data that was already written
            // unreadable.
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyVersionSslFlyweight, _versionSslFlyweight, (byte)0)
                .AddEntry(JsonKeyKeyExchangeTimeMSec, _keyExchangeTimeMSec, null)
                .AddEntry(JsonKeySubjectAlternativeName, _subjectAlternativeName, null)
                .AddEntry(JsonKeyValidFrom, _validFrom, default(DateTime))
                .AddEntry(JsonKeyValidTo, _validTo, default(DateTime));
        }

        /// <summary>
        /// Reads this object from a file in JSON format.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            var deserializer = new JsonDeserializer(reader);
            // The property setter is used here rather than the field, so a version read from JSON
            // passes the same check as other reads. A missing key falls back to the current
            // version.
            VersionSslFlyweight = deserializer.GetByte(JsonKeyVersionSslFlyweight, CurrentVersionValueSslFlyweight);
            _keyExchangeTimeMSec = deserializer.GetIntNullable(JsonKeyKeyExchangeTimeMSec, null);
            _subjectAlternativeName = deserializer.GetString(JsonKeySubjectAlternativeName, null);
            // A missing date reads back as DateTime.MinValue, which equals default(DateTime), so
            // the Write-then-Read round trip and Clear agree on the empty value.
            _validFrom = deserializer.GetDateTime(JsonKeyValidFrom, DateTime.MinValue);
            _validTo = deserializer.GetDateTime(JsonKeyValidTo, DateTime.MinValue);
        }

        /// <summary>
        /// Writes this object to a file.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(TextFile writer)
        {
            base.Write(writer);

            // The text file holds the normalized key exchange time, while JSON holds the raw
            // value, so the two outputs can differ for the same object. A missing time is written
            // as an empty field.
            writer.WriteNextField((_keyExchangeTimeMSec.HasValue ?
                KeyExchangeTimeMSecNormalized.Value.ToString(CultureInfo.InvariantCulture) :
                String.Empty));
            // The field order here must follow GetCsvHeader: key exchange time, subject
            // alternative name, valid from, valid to.
            writer.WriteNextField(_subjectAlternativeName);
            writer.WriteNextField(DateTimeUtility.GetString(_validFrom, DateTimeUtility.Format.SQLite3_2));
            writer.WriteNextField(DateTimeUtility.GetString(_validTo, DateTimeUtility.Format.SQLite3_2));
        }

        /// <summary>
        /// Checks object for equality.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>True if equals otherwise false.</returns>
        public bool Equals(SslDataFlyweight other)
        {
            // The version is left out of the comparison when either side came from non-binary raw
            // data, because such a source may not carry the version; every data field must still
            // match.
            bool ignoreVersion = this.IsReadFromNonBinaryRawData || other.IsReadFromNonBinaryRawData;

            bool result =
                base.Equals(other) &&
                (ignoreVersion || _versionSslFlyweight.Equals(other._versionSslFlyweight)) &&
                ObjectUtility.Equals(_keyExchangeTimeMSec, other._keyExchangeTimeMSec) &&
                _subjectAlternativeName == other._subjectAlternativeName &&
                _validFrom == other._validFrom &&
                _validTo == other._validTo;

            return result;
        }

        #endregion
        #region Randomize Members

        /// <summary>
        /// Gets a randomized error code, using hack to randomize HasErrorCode flag.
        /// </summary>
        /// <param name="parameters">The randomization parameters.</param>
        /// <returns>The randomized error code</returns>
        protected override int GetRandomizedErrorCode(IDictionary<string, RandomizeParameter> parameters)
        {
            Int32 errorCode = 0;
            // The error code is only drawn when the flag comes up true; otherwise it stays 0.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorCode))
            {
                errorCode = RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            }

            return errorCode;
        }
        /// <summary>
        /// Randomizes the object.
        /// </summary>
        /// <param name="parameters">The parameters for randomization.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            _keyExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeKeyExchangeTimeMSec);
            // This assignment goes through the property so that the length rule also applies to
            // random strings, whereas the other fields are written directly.
            SubjectAlternativeName = RandomizeUtility.RandomString(parameters, RandomizeSubjectAlternativeName);
            _validFrom = RandomizeUtility.RandomDateTime(parameters, RandomizeValidFrom);
            _validTo = RandomizeUtility.RandomDateTime(parameters, RandomizeValidTo);
        }

        #endregion
        #region Clear

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Clear resets the values to the same defaults that Read uses when a key is missing.
            _keyExchangeTimeMSec = null;
            _subjectAlternativeName = null;
            _validFrom = default(DateTime);
            _validTo = default(DateTime);
        }

        #endregion
        #region Serialization Support Methods

        /// <summary>
        /// Writes data object in human-readable format.
        /// </summary>
        /// <param name="format">Monitor format.</param>
        public override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var builder = new HtmlWriter();
            builder
                .Append(base.GetMonitorContentAdditional(format))
                .Td(BaseWaterfallMetric.GetTimingString(_keyExchangeTimeMSec.GetValueOrDefault(), false, false) ?? "&nbsp;", "right")
                .Td(_subjectAlternativeName)
                .Td(DateTimeUtility.GetString(_validFrom, DateTimeUtility.Format.PreciseHumanFriendly))
                .Td(DateTimeUtility.GetString(_validTo, DateTimeUtility.Format.PreciseHumanFriendly));
            return builder.ToString();
        }
        /// <summary>
        /// Writes data header in human-readable format.
        /// </summary>
        /// <param name="format">Monitor format.</param>
        public override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var builder = new HtmlWriter();
            builder
                .Append(base.GetMonitorHeaderAdditional(format))
                .Th("Key-Exchange<br/>Time (msec)")
                .Th("Subject-Alternative-Name")
                .Th("Valid-From")
                .Th("Valid-To");
            return builder.ToString();
        }
        #endregion

        /// <summary>
        /// Validates the version of this instance.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// VersionSslFlyweight:If the version is out of range.
        /// </exception>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // The version is checked against the current version only after the base version has
            // been checked.
            BinaryFileUtility.ValidateVersion(this, "VersionSslFlyweight", VersionSslFlyweight,
                CurrentVersionValueSslFlyweight);
        }
    }
}
