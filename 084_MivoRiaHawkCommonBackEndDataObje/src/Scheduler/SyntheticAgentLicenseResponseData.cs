/*
 * Holds a license response made of a license status code, a scheduler status code and an optional
 * SHA-256 hash of accepted license data, with the hash set only when the license status is
 * OkNoError. The same three fields travel through three forms: a string-keyed JSON dictionary that
 * carries the hash as base64, a byte-keyed dictionary that carries raw hash bytes, and a binary
 * stream that writes the base class's versioned data before the byte-keyed fields. Each Read
 * overload mirrors its Write counterpart, so both must use the same keys and the same form.
 * Monitor methods render the fields as rows of an HTML key-value table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler {
    /// <summary>
    /// SyntheticAgent License Response
    /// </summary>
    [CPDataContract(14)]
    public class SyntheticAgentLicenseResponseData : BaseVersionedData, ICloneable, IEquatable<SyntheticAgentLicenseResponseData>,
        IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IRandomize {
        /// <summary>
        /// Version byte reported through CurrentVersion and also the only value RandomizeVersion
        /// offers.
        /// </summary>
        public const byte CurrentVersionValue = 0x01;

        public const String ClassName = "SyntheticAgentLicenseResponseData";

        /// <summary>
        /// Keys under which callers can override the matching RandomizeParameter defaults passed to
        /// Randomize.
        /// </summary>
        public const String RandomizeVersionKey = "SyntheticAgentLicenseResponseData.Version";
        public const String RandomizeAcceptedLicenseDataKey = "SyntheticAgentLicenseResponseData.AcceptedLicenseData";
        public const String RandomizeLicenseStatusCodeKey = "SyntheticAgentLicenseResponseData.LicenseStatusCode";
        public const String RandomizeSchedulerStatusCodeKey = "SyntheticAgentLicenseResponseData.SchedulerStatusCode";

        /// <summary>
        /// Byte keys used by the byte-keyed dictionary and binary forms; Write(BinaryWriter) relies
        /// on 3 being the highest.
        /// </summary>
        private const byte ByteKeyAcceptedLicenseDataHashed = 1;
        private const byte ByteKeyLicenseStatusCode = 2;
        private const byte ByteKeySchedulerStatusCode = 3;

        /// <summary>
        /// Short keys for the string-keyed JSON form, also reused as labels in ToString.
        /// </summary>
        private const String JsonKeyAcceptedLicenseDataHashed = "data";
        private const String JsonKeyLicenseStatusCode = "l_code";
        private const String JsonKeySchedulerStatusCode = "s_code";

        private const String AcceptedLicenseDataHashedSecret = "<license-data-secret>";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        private static readonly RandomizeParameter RandomizeAcceptedLicenseData =
            new EnglishStringRandomizeParameter(RandomizeAcceptedLicenseDataKey, 32, 64);

        /// <summary>
        /// Candidate license codes drawn by Randomize; the hash is generated only when the drawn
        /// value equals OkNoError.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLicenseStatusCode =
            new RandomizeParameter(RandomizeLicenseStatusCodeKey, new long[] {100, 101, 103 });

        /// <summary>
        /// Candidate scheduler codes drawn by Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSchedulerStatusCode =
            new RandomizeParameter(RandomizeSchedulerStatusCodeKey, new long[] {0,1, 61 });

        /// <summary>
        /// Shared SHA-256 helper used both for the license hash and for hashing random text in
        /// Randomize.
        /// </summary>
        private static readonly EncryptUtility EncryptHashSHA256 = new EncryptUtility(EncryptUtility.Choice.SHA256);

        private AvailableSchedulerStatusCode _licenseStatusCode;
        private AvailableSchedulerStatusCode _schedulerStatusCode;

        private byte[] _acceptedLicenseDataHashed = null;

        [CPMember(ByteKeyAcceptedLicenseDataHashed, Max = byte.MaxValue)]
        public byte[] AcceptedLicenseDataHashed { get { return _acceptedLicenseDataHashed; } set { _acceptedLicenseDataHashed = value; } }

        [CPMember(ByteKeyLicenseStatusCode, Max = byte.MaxValue)]
        public AvailableSchedulerStatusCode LicenseStatusCode { get { return _licenseStatusCode; } set { _licenseStatusCode = value; } }

        [CPMember(ByteKeySchedulerStatusCode, Max = byte.MaxValue)]
        public AvailableSchedulerStatusCode SchedulerStatusCode { get { return _schedulerStatusCode; } set { _schedulerStatusCode = value; } }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Initial capacity for the string-keyed dictionary built in Write(out JsonObject).
        /// </summary>
        public override int DictionaryCapacity { get { return 7; } }

        public SyntheticAgentLicenseResponseData() { }

        public SyntheticAgentLicenseResponseData(
            AvailableSchedulerStatusCode licenseStatusCode,
            AvailableSchedulerStatusCode schedulerStatusCode,
            string machineName,
            string macAddress) {

            _licenseStatusCode = licenseStatusCode;
            _schedulerStatusCode = schedulerStatusCode;

            // The hash is computed only for an accepted license; for any other status it stays
            // null.
            if(_licenseStatusCode == AvailableSchedulerStatusCode.OkNoError)
                SetAcceptedLicenseDataHashed(macAddress, macAddress);
        }

        public SyntheticAgentLicenseResponseData(SyntheticAgentLicenseResponseData copyFrom) : base(copyFrom) {
            _licenseStatusCode = copyFrom._licenseStatusCode;
            _schedulerStatusCode = copyFrom._schedulerStatusCode;

            // A null or zero-length source array yields 0 here, so the copy keeps a null hash; a
            // 32-byte hash is copied into a new 32-byte array rather than shared.
            var dataLen = copyFrom._acceptedLicenseDataHashed?.Length ?? 0;
            if(0 < dataLen){
                _acceptedLicenseDataHashed = new byte[dataLen];
                Array.Copy(copyFrom._acceptedLicenseDataHashed, _acceptedLicenseDataHashed, dataLen);
            }
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static String GetAcceptedLicenseData(string machineName, string macAddress, string secret = AcceptedLicenseDataHashedSecret) {
            string licenseData = null;
            // Any null or empty argument makes the result null; for example "host1", "00-11" and
            // "s" give "host1,00-11,s".
            if(!String.IsNullOrEmpty(machineName) && !String.IsNullOrEmpty(macAddress) && !String.IsNullOrEmpty(secret))
                licenseData = $"{machineName},{macAddress},{secret}";

            return licenseData;
        }

        public static byte[] GetAcceptedLicenseDataHashed(string machineName, string macAddress, string secret = AcceptedLicenseDataHashedSecret) {
            // Builds the comma-joined text through GetAcceptedLicenseData and hashes it; when that
            // text is null, no hash is made and null is returned.
            string acceptedLicenseData = GetAcceptedLicenseData(macAddress, macAddress, secret);
            var acceptedLicenseDataHashed = !String.IsNullOrEmpty(acceptedLicenseData) ? EncryptHashSHA256.Encrypt(acceptedLicenseData) : null;
            return acceptedLicenseDataHashed;
        }

        public override String ToString() {
            // Prints only the hash length, 0 when null, so the hash bytes never appear in logs.
            return $"{JsonKeyLicenseStatusCode}={_licenseStatusCode}, {JsonKeySchedulerStatusCode}={_schedulerStatusCode}, {JsonKeyAcceptedLicenseDataHashed}-len={_acceptedLicenseDataHashed?.Length ?? 0}";
        }

        /// <summary>
        /// The new modifier hides the base Clone; the copy constructor deep-copies the hash array.
        /// </summary>
        public new Object Clone() {
            return new SyntheticAgentLicenseResponseData(this);
        }

        public override void Write(IDictionary<String, JsonObject> writer) {
            var builder = new JsonSerializationBuilder(writer);

            // Null hash is written as a null entry; otherwise the bytes go out as base64 text
            // because this form is string based.
            builder.AddEntry(JsonKeyAcceptedLicenseDataHashed, _acceptedLicenseDataHashed != null ? Convert.ToBase64String(_acceptedLicenseDataHashed) : null)
                   .AddEntry(JsonKeyLicenseStatusCode, (long)_licenseStatusCode)
                   .AddEntry(JsonKeySchedulerStatusCode, (long)_schedulerStatusCode);
        }

        public override void Read(IDictionary<String, JsonObject> reader) {
            var deserializer = new JsonDeserializer(reader);

            // A missing or empty string becomes a null hash, so an empty array does not survive a
            // round trip through this form.
            var base64EncodedAcceptedLicenseDataHashed = deserializer.GetString(JsonKeyAcceptedLicenseDataHashed, null);
            AcceptedLicenseDataHashed = !String.IsNullOrEmpty(base64EncodedAcceptedLicenseDataHashed) ? Convert.FromBase64String(base64EncodedAcceptedLicenseDataHashed) : null;
            // Missing code keys default to 0, which is then cast to the enum whether or not a
            // member has that value.
            LicenseStatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(JsonKeyLicenseStatusCode, 0);
            SchedulerStatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(JsonKeySchedulerStatusCode, 0);
        }

        public override void Write(BinaryWriter writer) {
            // Base versioned data must be written first so Read(BinaryReader) can consume it
            // before the byte-keyed fields.
            base.Write(writer);
            // Passes 4, one above the highest byte key 3; adding a field needs a new key and an
            // updated bound.
            JsonObject.WriteByteBson(this, writer, true, ByteKeySchedulerStatusCode + 1);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);
            JsonObject.ReadByteBson(this, reader);
        }

        /// <summary>
        /// Unlike the string form, the hash is stored as raw bytes with no base64 step.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer) {
            var builder = new JsonSerializationByteBuilder(writer);

            builder.AddEntry(ByteKeyAcceptedLicenseDataHashed, _acceptedLicenseDataHashed)
                   .AddEntry(ByteKeyLicenseStatusCode, (long)_licenseStatusCode)
                   .AddEntry(ByteKeySchedulerStatusCode, (long)_schedulerStatusCode);
        }

        public void Read(IDictionary<byte, JsonObject> reader) {
            var deserializer = new JsonByteDeserializer(reader);

            // Missing hash key yields null; missing code keys fall back to 0 as in the
            // string-keyed Read.
            AcceptedLicenseDataHashed = deserializer.GetBinary(ByteKeyAcceptedLicenseDataHashed, (byte[]) null);
            LicenseStatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(ByteKeyLicenseStatusCode, 0);
            SchedulerStatusCode = (AvailableSchedulerStatusCode)deserializer.GetInt(ByteKeySchedulerStatusCode, 0);
        }

        public void Write(out JsonObject writer) {
            // Wraps the string-keyed form, so the resulting JsonObject is a string dictionary.
            Dictionary<String, JsonObject> serializer = new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(serializer);

            writer = new JsonObject(serializer);
        }

        public void Read(JsonObject reader) {
            // Chooses the reader by the object's shape; anything other than a string or byte
            // dictionary throws ArgumentException.
            if(reader.IsDictionary)
                Read(reader.DictionaryObject);
            else if(reader.IsByteDictionary)
                Read(reader.ByteDictionaryObject);
            else
                throw new ArgumentException("Invalid JSON object");
        }

        public override String GetMonitorHeader(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();

            // Header holds only the table opening and key/value header; GetMonitorContent supplies
            // the rows.
            writer.Table().TableKeyValueHeader();

            return writer.ToString();
        }

        public override String GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();

            // "&nbsp;" keeps the table cell from being empty when there is no hash.
            writer.TableKeyValueRecord("Accepted-License-Hash-Data (base-64)", _acceptedLicenseDataHashed != null ? Convert.ToBase64String(_acceptedLicenseDataHashed) : "&nbsp;")
                  .TableKeyValueRecord("License-Status-Code", _licenseStatusCode)
                  .TableKeyValueRecord("Scheduler-Status-Code", _schedulerStatusCode);

            return writer.ToString();
        }

        public bool Equals(SyntheticAgentLicenseResponseData other) {
            // Hash arrays are compared through ObjectUtility.Equals before the two codes; Version
            // is not part of the comparison.
            bool rc =
                ObjectUtility.Equals(_acceptedLicenseDataHashed, other._acceptedLicenseDataHashed)
                && _licenseStatusCode.Equals(other._licenseStatusCode)
                && _schedulerStatusCode.Equals(other._schedulerStatusCode);

            return rc;
        }

        public void Randomize(IDictionary<String, RandomizeParameter> parameters) {
            // Version comes from the caller's parameters when present, else from RandomizeVersion.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _licenseStatusCode = (AvailableSchedulerStatusCode)RandomizeUtility.RandomInt(parameters, RandomizeLicenseStatusCode);
            _schedulerStatusCode = (AvailableSchedulerStatusCode)RandomizeUtility.RandomInt(parameters, RandomizeSchedulerStatusCode);

            // Random text of 32 to 64 characters is hashed in place of real license data, and only
            // for OkNoError.
            var acceptedLicenseData = _licenseStatusCode == AvailableSchedulerStatusCode.OkNoError ?  RandomizeUtility.RandomString(parameters, RandomizeAcceptedLicenseData) : null;
            _acceptedLicenseDataHashed = !String.IsNullOrEmpty(acceptedLicenseData) ? EncryptHashSHA256.Encrypt(acceptedLicenseData) : null;
        }

        public void Clear() {
            _acceptedLicenseDataHashed = null;
            // Both codes become 255 rather than 0, so a cleared object is distinguishable from one
            // read with missing keys.
            _licenseStatusCode = (AvailableSchedulerStatusCode)byte.MaxValue;
            _schedulerStatusCode = (AvailableSchedulerStatusCode)byte.MaxValue;
        }

        public void SetAcceptedLicenseDataHashed(string machineName, string macAddress) {
            // Recomputes the hash through GetAcceptedLicenseDataHashed with the class's built-in
            // secret; a null result clears any earlier hash.
            _acceptedLicenseDataHashed = GetAcceptedLicenseDataHashed(machineName, macAddress, AcceptedLicenseDataHashedSecret);
        }
    }
}
