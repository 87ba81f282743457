/*
 * Holds one instant test definition as a versioned data object. It can be filled from an
 * InstantTest entity, written to and read from a JSON dictionary or a BSON stream, rendered as an
 * HTML key/value table for monitoring, and filled with random values for tests. Each field has a
 * short JSON key that Write and Read both use, and a randomize key with a default parameter that
 * Randomize uses. Optional settings are nullable, and the monitor type decides which of them are
 * shown or randomized. The instant test flags live in one nullable long, which GetInstantTestFlag
 * and SetInstantTestFlag treat as a bit set indexed by the flag's numeric value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    /// Every stored field is exposed through a DataMember property for data contract serialization.
    /// The derived InstantTestChargedFlag is excluded because its value already travels inside
    /// InstantTestBitFlags.
    /// </summary>
    [DataContract]
    public class FeederInstantTest : BaseVersionedData, IEquatable<FeederInstantTest>, IKey, IRandomize {
        /// <summary>
        /// Returned by CurrentVersion, passed to RandomizeUtility.GetVersionParameters, and the
        /// only value the default version randomize parameter offers. Randomize also compares
        /// Version against 1 to pick how the emulated user agent is drawn.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "FeederInstantTest";

        /// <summary>
        /// Each randomize key is the class name, a dot and the field name, so the version key reads
        /// "FeederInstantTest.Version". These keys identify a field's parameter in the dictionary
        /// that callers pass to Randomize.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAuthenticationMethodTypeIdKey = ClassName + ".AuthenticationMethodTypeId";
        public const string RandomizeAuthenticationUsernameKey = ClassName + ".AuthenticationUsername";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeDnsQueryTypeIdKey = ClassName + ".DnsQueryTypeId";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = ClassName + ".EmulatedPlusUserAgentTypeId";
        public const string RandomizeFilmStripFrequencyKey = ClassName + ".FilmStripFrequency";
        public const string RandomizeFtpTestBitFlagsKey = ClassName + ".FtpTestBitFlags";
        public const string RandomizeHeightKey = ClassName + ".Height";
        public const string RandomizeHttpMethodTypeIdKey = ClassName + ".HttpMethodTypeId";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeInstantTestBitFlagsKey = ClassName + ".InstantTestBitFlags";
        public const string RandomizeInstantTestTypeDisplayIdKey = ClassName + ".InstantTestTypeDisplayId";
        public const string RandomizeMonitorTypeIdKey = ClassName + ".MonitorTypeId";
        public const string RandomizeRequestPostDataKey = ClassName + ".RequestPostData";
        public const string RandomizeRequestPostDataFormatTypeIdKey = ClassName + ".RequestPostDataFormatTypeId";
        public const string RandomizeStatusTypeIdKey = ClassName + ".StatusTypeId";
        public const string RandomizeUrlKey = ClassName + ".Url";
        public const string RandomizeWidthKey = ClassName + ".Width";

        /// <summary>
        /// Write stores each field under these short keys and Read looks fields up by the same
        /// keys. Renaming one makes data written earlier unreadable for that field. JsonKeyId and
        /// JsonKeyUrlKey also serve as row labels in GetMonitorContent.
        /// </summary>
        public const string JsonKeyAuthenticationMethodTypeId = "AMI";
        public const string JsonKeyAuthenticationUsername = "AU";
        public const string JsonKeyChangeDate = "CD";
        public const string JsonKeyDivisionId = "DI";
        public const string JsonKeyDnsQueryTypeId = "DQI";
        public const string JsonKeyEmulatedPlusUserAgentTypeId = "EPA";
        public const string JsonKeyFilmStripFrequency = "FSF";
        public const string JsonKeyFtpTestBitFlags = "FTF";
        public const string JsonKeyHeight = "HGT";
        public const string JsonKeyHttpMethodTypeId = "HMT";
        public const string JsonKeyId = "ID";
        public const string JsonKeyInstantTestBitFlags = "IBF";
        public const string JsonKeyInstantTestTypeDisplayId = "IDI";
        public const string JsonKeyMonitorTypeId = "MTI";
        public const string JsonKeyRequestPostData = "RPD";
        public const string JsonKeyRequestPostDataFormatTypeIdKey = "RFT";
        public const string JsonKeyStatusTypeId = "STI";
        public const string JsonKeyUrlKey = "URL";
        public const string JsonKeyWidthKey = "WDH";

        /// <summary>
        /// Default parameters for Randomize. A long array lists the allowed values, and two numbers
        /// give a range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        /// <summary>
        /// Randomize turns a drawn 0 into null, so 0 in this range stands for "no authentication
        /// method".
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId = new RandomizeParameter(RandomizeAuthenticationMethodTypeIdKey, 0, 10);
        /// <summary>
        /// No Randomize step draws from this parameter; it only supplies a key and a default.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationUsername = new EnglishStringRandomizeParameter(RandomizeAuthenticationUsernameKey, RandomizeStringCase.Mixed, 8, 24);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeDnsQueryTypeId = new RandomizeParameter(RandomizeDnsQueryTypeIdKey, new long[] { 1, 255, 5, 15, 2, 6 });
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, 1, 22);
        private static readonly RandomizeParameter RandomizeFilmStripFrequency = new RandomizeParameter(RandomizeFilmStripFrequencyKey, new long[] { 250, 500, 1000 });
        /// <summary>
        /// Each listed value is an FTP flag set. In binary they are 100, 1100, 11100 and 111100, so
        /// each adds one more bit to the previous one.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFtpTestBitFlags = new RandomizeParameter(RandomizeFtpTestBitFlagsKey, new long[] { 4, 12, 28, 60 });
        private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter(RandomizeHeightKey, new long[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 });
        private static readonly RandomizeParameter RandomizeHttpMethodTypeId = new RandomizeParameter(RandomizeHttpMethodTypeIdKey, 1, 10);
        /// <summary>
        /// Ids start at 1 and may reach long.MaxValue, so a randomized Id is never 0.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, long.MaxValue);
        /// <summary>
        /// Randomize maps any drawn value of 0 or less to null, leaving the flags absent rather
        /// than empty.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInstantTestBitFlags = new RandomizeParameter(RandomizeInstantTestBitFlagsKey, 0, long.MaxValue);
        private static readonly RandomizeParameter RandomizeInstantTestTypeDisplayId = new RandomizeParameter(RandomizeInstantTestTypeDisplayIdKey, 0, 16);
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 0, 30);
        private static readonly RandomizeParameter RandomizeRequestPostData = new EnglishStringRandomizeParameter(RandomizeRequestPostDataKey, RandomizeStringCase.Mixed, 8, 24);
        private static readonly RandomizeParameter RandomizeRequestPostDataFormatTypeId = new RandomizeParameter(RandomizeRequestPostDataFormatTypeIdKey, 0, 2);
        /// <summary>
        /// Only the two status ids 0 and 1 are drawn by default.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStatusTypeId = new RandomizeParameter(RandomizeStatusTypeIdKey, new long[] { 0, 1 });
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Mixed, 8, 24);
        private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(RandomizeWidthKey, new long[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 });
        /// <summary>
        /// Nullable fields mean "not set". Write, Read and Equals treat null as a distinct value,
        /// so null and 0 do not compare equal.
        /// </summary>
        private byte? _authenticationMethodTypeId;
        private string _authenticationUsername;
        private DateTime _changeDate;
        private int _divisionId;
        private int? _dnsQueryTypeId;
        private short? _emulatedPlusUserAgentTypeId;
        private short? _filmStripFrequency;
        private int? _ftpTestBitFlags;
        private short? _height;
        private byte _httpMethodTypeId;
        private long _id;
        private long? _instantTestBitFlags;
        private byte _instantTestTypeDisplayId;
        private byte _monitorTypeId;
        private string _requestPostData;
        private byte? _requestPostDataFormatTypeId;
        private byte _statusTypeId;
        private string _url;
        private short? _width;

        [DataMember]
        public byte? AuthenticationMethodTypeId {
            get { return _authenticationMethodTypeId; }
            set { _authenticationMethodTypeId = value; }
        }
        [DataMember]
        public string AuthenticationUsername {
            get { return _authenticationUsername; }
            set { _authenticationUsername = value; }
        }
        [DataMember]
        public DateTime ChangeDate {
            get { return _changeDate; }
            set { _changeDate = value; }
        }
        [DataMember]
        public int DivisionId {
            get { return _divisionId; }
            set { _divisionId = value; }
        }
        [DataMember]
        public int? DnsQueryTypeId {
            get { return _dnsQueryTypeId; }
            set { _dnsQueryTypeId = value; }
        }
        [DataMember]
        public short? EmulatedPlusUserAgentTypeId {
            get { return _emulatedPlusUserAgentTypeId; }
            set { _emulatedPlusUserAgentTypeId = value; }
        }
        [DataMember]
        public short? FilmStripFrequency {
            get { return _filmStripFrequency; }
            set { _filmStripFrequency = value; }
        }
        [DataMember]
        public int? FtpTestBitFlags {
            get { return _ftpTestBitFlags; }
            set { _ftpTestBitFlags = value; }
        }
        [DataMember]
        public short? Height {
            get { return _height; }
            set { _height = value; }
        }
        [DataMember]
        public byte HttpMethodTypeId {
            get { return _httpMethodTypeId; }
            set { _httpMethodTypeId = value; }
        }
        [DataMember]
        public long Id {
            get { return _id; }
            set { _id = value; }
        }
        [DataMember]
        public long? InstantTestBitFlags {
            get { return _instantTestBitFlags; }
            set { _instantTestBitFlags = value; }
        }
        [DataMember]
        public byte InstantTestTypeDisplayId {
            get { return _instantTestTypeDisplayId; }
            set { _instantTestTypeDisplayId = value; }
        }
        /// <summary>
        /// Reads and writes the Charged bit of InstantTestBitFlags. Setting it turns a null flag
        /// field into a number, even when the bit is cleared.
        /// </summary>
        [IgnoreDataMember]
        public bool InstantTestChargedFlag {
            get { return GetInstantTestFlag(AvailableTestFlag.Charged); }
            set { SetInstantTestFlag(AvailableTestFlag.Charged, value); }
        }
        [DataMember]
        public byte MonitorTypeId {
            get { return _monitorTypeId; }
            set { _monitorTypeId = value; }
        }
        [DataMember]
        public string RequestPostData {
            get { return _requestPostData; }
            set { _requestPostData = value; }
        }
        [DataMember]
        public byte? RequestPostDataFormatTypeId {
            get { return _requestPostDataFormatTypeId; }
            set { _requestPostDataFormatTypeId = value; }
        }
        [DataMember]
        public byte StatusTypeId {
            get { return _statusTypeId; }
            set { _statusTypeId = value; }
        }
        [DataMember]
        public string Url {
            get { return _url; }
            set { _url = value; }
        }
        [DataMember]
        public short? Width {
            get { return _width; }
            set { _width = value; }
        }

        // IBaseVersionedData implementation

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Reported to the versioned base as the capacity for its dictionary.
        /// </summary>
        public override int DictionaryCapacity {
            get { return 41; }
        }

        // IKey implementation

        public object Key {
            get { return _id; }
        }

        // Constructor

        public FeederInstantTest() {
        }

        // Construction

        public FeederInstantTest(int id) {
            _id = id;
        }

        /// <summary>
        /// Copies every field from the entity one to one. FilmstripFrequency, Height, Width and
        /// DisplayInstantTestTypeId are cast down to the narrower field types. A null data argument
        /// throws on the first access.
        /// </summary>
        public FeederInstantTest(InstantTest data) {
            _authenticationMethodTypeId = data.AuthenticationMethodTypeId;
            _authenticationUsername = data.AuthenticationUserName;
            _changeDate = data.ChangeDate;
            _divisionId = data.DivisionId;
            _dnsQueryTypeId = data.DnsQueryTypeId;
            _emulatedPlusUserAgentTypeId = data.EmulatedPlusUserAgentTypeId;
            _filmStripFrequency = (short?)data.FilmstripFrequency;
            _ftpTestBitFlags = data.FtpTestBitFlags;
            _height = (short?)data.Height;
            _httpMethodTypeId = data.HttpMethodTypeId;
            _id = data.Id;
            _instantTestBitFlags = data.InstantTestBitFlags;
            _instantTestTypeDisplayId = (byte)data.DisplayInstantTestTypeId;
            _monitorTypeId = data.MonitorTypeId;
            _requestPostData = data.RequestPostData;
            _requestPostDataFormatTypeId = data.RequestPostDataFormatType;
            _statusTypeId = data.StatusTypeId;
            _url = data.Url;
            _width = (short?)data.Width;
        }

        /// <summary>
        /// get the version parameter based on a given dictionary
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Passes this class's current version and version key along, so the shared utility can
            // build a parameter set for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// determine if a flag is defined
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool GetInstantTestFlag(AvailableTestFlag flag) {
            // The flag's numeric value is a 1-based bit position, so a flag value of 3 tests mask
            // 1 << 2 = 4. With flags 6 (binary 110), 6 & 4 = 4 and the result is true. A flag
            // value of 0 always gives false, and null flags count as 0.
            byte shiftBits = (byte)flag;

            return 0 < shiftBits && 0 < ((_instantTestBitFlags ?? 0) & ((long)1 << (shiftBits - 1)));
        }

        /// <summary>
        /// add/remove flag in the bit flag
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="add"></param>
        public void SetInstantTestFlag(AvailableTestFlag flag, bool add) {
            // Uses the same 1-based bit position as GetInstantTestFlag. A flag value of 0 leaves
            // the field untouched.
            byte shiftBits = (byte)flag;

            if (0 < shiftBits) {
                // The mask has exactly one bit set. For a flag value of 3, the mask is binary 100
                // (4).
                long bitFlags = (long)1 << (shiftBits - 1);

                // Null becomes 0 first, because a lifted |= on a null long? would leave it null
                // and drop the bit. As a result, clearing a flag on a null field still stores 0,
                // and that 0 no longer equals null in Equals.
                _instantTestBitFlags = _instantTestBitFlags ?? 0;
                if (add) {
                    _instantTestBitFlags |= bitFlags;
                }
                else {
                    // Subtracts only the bit that is actually set. For flags 6 and mask 4, 6 - (6
                    // & 4) = 2. For flags 2, the subtraction is 2 - 0, so clearing an unset bit
                    // changes nothing.
                    _instantTestBitFlags -= (_instantTestBitFlags & bitFlags);
                }
            }
        }

        /// <summary>
        /// Produces a short log line. The last part shows the URL when one is set, otherwise the
        /// post data length, with 0 for null data. An example is "division=3,
        /// monitor=&lt;acronym&gt;, post_data_len=12".
        /// </summary>
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "division={0}, monitor={1}, {2}", _divisionId, SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)_monitorTypeId), (string.IsNullOrEmpty(_url) ? string.Format("post_data_len={0}", _requestPostData == null ? 0 : _requestPostData.Length) : ("url=" + _url)));
        }

        /// <summary>
        /// Adds one entry per field under its short key, and Read must pull the same keys back.
        /// Nullable and string fields are passed as they are, so the builder sees null for unset
        /// values.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId)
                .AddEntry(JsonKeyAuthenticationUsername, _authenticationUsername)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDivisionId, _divisionId)
                .AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId)
                .AddEntry(JsonKeyEmulatedPlusUserAgentTypeId, _emulatedPlusUserAgentTypeId)
                .AddEntry(JsonKeyFilmStripFrequency, _filmStripFrequency)
                .AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags)
                .AddEntry(JsonKeyHeight, _height)
                .AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyInstantTestBitFlags, _instantTestBitFlags)
                .AddEntry(JsonKeyInstantTestTypeDisplayId, _instantTestTypeDisplayId)
                .AddEntry(JsonKeyMonitorTypeId, _monitorTypeId)
                .AddEntry(JsonKeyRequestPostData, _requestPostData)
                .AddEntry(JsonKeyRequestPostDataFormatTypeIdKey, _requestPostDataFormatTypeId)
                .AddEntry(JsonKeyStatusTypeId, _statusTypeId)
                .AddEntry(JsonKeyUrlKey, _url)
                .AddEntry(JsonKeyWidthKey, _width);
        }

        /// <summary>
        /// Fills every field from the dictionary by the keys Write used. The getter for each key
        /// matches the field's type: nullable getters for nullable fields and plain ones for
        /// required fields.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);

            _authenticationMethodTypeId = jsonDeserializer.GetByteNullable(JsonKeyAuthenticationMethodTypeId);
            _authenticationUsername = jsonDeserializer.GetString(JsonKeyAuthenticationUsername);
            _changeDate = jsonDeserializer.GetDateTime(JsonKeyChangeDate);
            _divisionId = jsonDeserializer.GetInt(JsonKeyDivisionId);
            _dnsQueryTypeId = jsonDeserializer.GetIntNullable(JsonKeyDnsQueryTypeId);
            _emulatedPlusUserAgentTypeId = jsonDeserializer.GetShortNullable(JsonKeyEmulatedPlusUserAgentTypeId);
            _filmStripFrequency = jsonDeserializer.GetShortNullable(JsonKeyFilmStripFrequency);
            _ftpTestBitFlags = jsonDeserializer.GetIntNullable(JsonKeyFtpTestBitFlags);
            _height = jsonDeserializer.GetShortNullable(JsonKeyHeight);
            _httpMethodTypeId = jsonDeserializer.GetByte(JsonKeyHttpMethodTypeId);
            _id = jsonDeserializer.GetLong(JsonKeyId);
            _instantTestBitFlags = jsonDeserializer.GetLongNullable(JsonKeyInstantTestBitFlags);
            _instantTestTypeDisplayId = jsonDeserializer.GetByte(JsonKeyInstantTestTypeDisplayId);
            _monitorTypeId = jsonDeserializer.GetByte(JsonKeyMonitorTypeId);
            _requestPostData = jsonDeserializer.GetString(JsonKeyRequestPostData);
            _requestPostDataFormatTypeId = jsonDeserializer.GetByteNullable(JsonKeyRequestPostDataFormatTypeIdKey);
            _statusTypeId = jsonDeserializer.GetByte(JsonKeyStatusTypeId);
            _url = jsonDeserializer.GetString(JsonKeyUrlKey);
            _width = jsonDeserializer.GetShortNullable(JsonKeyWidthKey);
        }

        // binary serialization

        /// <summary>
        /// converts instance into binary and writes it to the given writer
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer) {
            // The base data is written first and then this object as BSON. Read consumes them in
            // the same order, so the two methods must change together.
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, 4);
        }

        /// <summary>
        /// reads and initializes the properties in the instance using the binaryReader
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader) {
            // Mirrors Write(BinaryWriter): the base part comes first, then the BSON body fills
            // this instance's fields.
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        /// <summary>
        /// get the content that goes in a monitor
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override string GetMonitorContent(MonitorFormat format) {
            // Builds an HTML key/value table. Common rows come first, then rows for one monitor
            // type, then URL, post data and change date.
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord(JsonKeyId, _id);
            // The division row is rendered as a monitor anchor for the division job rather than as
            // a bare number.
            writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _divisionId));
            writer.TableKeyValueRecord("Monitor-Type", SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)_monitorTypeId));
            writer.TableKeyValueRecord("Instant-Test-Type-Display", (AvailableDisplayInstantTestType)_instantTestTypeDisplayId);
            // Null flags are shown as 0, which gives the text for an empty flag set.
            writer.TableKeyValueRecord("Instant-Test-Flags", EnumerationUtility.GetBitFlagsString<AvailableTestFlag>(_instantTestBitFlags ?? 0));
            writer.TableKeyValueRecord("Status-Type", (AvailableStatusType)_statusTypeId);
            if (_authenticationMethodTypeId != null) {
                writer.TableKeyValueRecord("Authentication-Method-Type", (AvailableAuthenticationMethodType)_authenticationMethodTypeId.Value);
            }

            // Only one monitor-specific block is rendered, and DNS is tested first. Within a
            // block, each optional row appears only when its value is set.
            if (SyntheticUtility.IsSyntheticDnsMonitorType((AvailableMonitorType)_monitorTypeId)) {
                if (_dnsQueryTypeId != null) {
                    writer.TableKeyValueRecord("DNS-Query-Type", (AvailableDnsQueryType)_dnsQueryTypeId.Value);
                }
            }
            else if (SyntheticUtility.IsSyntheticEmulatedMonitorType((AvailableMonitorType)_monitorTypeId)) {
                if (_emulatedPlusUserAgentTypeId != null) {
                    writer.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentTypeId.Value);
                }
            }
            else if (SyntheticUtility.IsSyntheticBrowserMonitorType((AvailableMonitorType)_monitorTypeId)) {
                // The size row needs both Height and Width above 0. A null dimension counts as 0,
                // so a browser test with only a height shows no size row.
                if ((_height ?? 0) > 0 && (_width ?? 0) > 0) {
                    writer.TableKeyValueRecord("Height x Width", string.Format("{0} x {1}", _height, _width));
                }
                if (_filmStripFrequency != null) {
                    writer.TableKeyValueRecord("Film-Strip-Frequency", _filmStripFrequency.Value);
                }
            }
            else if (SyntheticUtility.IsSyntheticFtpMonitorType((AvailableMonitorType)_monitorTypeId) && _ftpTestBitFlags != null) {
                writer.TableKeyValueRecord("FTP-Test-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableFtpTestFlag>(_ftpTestBitFlags.Value));
            }

            if (!string.IsNullOrEmpty(_url)) {
                // The URL is HTML-encoded because the output is HTML, and a raw "<" in it would
                // otherwise become markup.
                writer.TableKeyValueRecord(JsonKeyUrlKey, HttpUtility.HtmlEncode(_url));
            }
            if (!string.IsNullOrEmpty(_requestPostData)) {
                if (_requestPostDataFormatTypeId != null) {
                    writer.TableKeyValueRecord("Request-Post-Data-Format-Type", (AvailableRequestPostDataFormat)_requestPostDataFormatTypeId.Value);
                }
                // Encoding runs before the newline replacement so that the inserted <br/> tags
                // stay markup and are not escaped. Text "a\nb" becomes "a<br/>\nb".
                writer.TableKeyValueRecord("Request-Post-Data", HttpUtility.HtmlEncode(_requestPostData).Replace("\n", "<br/>\n"));
            }
            // The change date is shown with millisecond precision, and its label marks it as UTC.
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.YearMonthDayHourMinuteSecondFraction3));

            return writer.ToString();
        }

        /// <summary>
        /// Compares the base part and then every field. Nullable Equals treats two nulls as equal,
        /// and the static string.Equals handles null strings on either side.
        /// </summary>
        public bool Equals(FeederInstantTest other) {
            bool result = base.Equals(other) &&
                _authenticationMethodTypeId.Equals(other._authenticationMethodTypeId) &&
                string.Equals(_authenticationUsername, other._authenticationUsername) &&
                _changeDate.Equals(other._changeDate) &&
                _divisionId.Equals(other._divisionId) &&
                _dnsQueryTypeId.Equals(other._dnsQueryTypeId) &&
                _emulatedPlusUserAgentTypeId.Equals(other._emulatedPlusUserAgentTypeId) &&
                _filmStripFrequency.Equals(other.FilmStripFrequency) &&
                _ftpTestBitFlags.Equals(other._ftpTestBitFlags) &&
                _height.Equals(other._height) &&
                _httpMethodTypeId.Equals(other._httpMethodTypeId) &&
                _id.Equals(other._id) &&
                _instantTestBitFlags.Equals(other._instantTestBitFlags) &&
                _instantTestTypeDisplayId.Equals(other._instantTestTypeDisplayId) && _monitorTypeId.Equals(other._monitorTypeId) &&
                string.Equals(_requestPostData, other._requestPostData) && _requestPostDataFormatTypeId.Equals(other._requestPostDataFormatTypeId) &&
                _statusTypeId.Equals(other._statusTypeId) &&
                string.Equals(_url, other._url) && _width.Equals(other._width);

            return result;
        }

        /// <summary>
        /// creates a randomized instance using random numbers and bit flags, explicitly rendering a "unit test friendly" object
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // Version is drawn first because the emulated branch below depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _authenticationMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            // A drawn 0 is stored as null, so randomized objects include unset authentication
            // methods.
            if (_authenticationMethodTypeId == 0)
                _authenticationMethodTypeId = null;
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _httpMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeHttpMethodTypeId);
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _instantTestBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeInstantTestBitFlags);
            if (0 >= _instantTestBitFlags)
                _instantTestBitFlags = null;
            _instantTestTypeDisplayId = RandomizeUtility.RandomByte(parameters, RandomizeInstantTestTypeDisplayId);
            _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            _statusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);

            // Every optional field is cleared before the branches below, so calling Randomize
            // again on the same instance keeps no values from an earlier call. Only the branch
            // matching the drawn display type and monitor type fills its fields back in.
            _dnsQueryTypeId = null;
            _emulatedPlusUserAgentTypeId = null;
            _filmStripFrequency = null;
            _ftpTestBitFlags = null;
            _height = null;
            _requestPostData = null;
            _requestPostDataFormatTypeId = null;
            _url = null;
            _width = null;

            // The HttpPost display type gets post data and a format. Every other display type gets
            // a URL instead, so a randomized object never carries both.
            if (AvailableDisplayInstantTestType.HttpPost == (AvailableDisplayInstantTestType)_instantTestTypeDisplayId) {
                _requestPostData = RandomizeUtility.RandomString(parameters, RandomizeRequestPostData);
                _requestPostDataFormatTypeId = RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatTypeId);
                // A drawn format of 0 is stored as null, just like the authentication method.
                if (_requestPostDataFormatTypeId == 0)
                    _requestPostDataFormatTypeId = null;
            }
            else {
                _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            }
            // The monitor type picks at most one group of type-specific fields. A type that
            // matches none of the four checks leaves all of them null.
            if (SyntheticUtility.IsSyntheticEmulatedMonitorType((AvailableMonitorType)_monitorTypeId)) {
                // For version 1 or lower, the user agent id is drawn as a byte and widened to
                // short. Later versions draw a short directly from the same parameter.
                if (1 >= Version)
                    _emulatedPlusUserAgentTypeId = (short)RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                else
                    _emulatedPlusUserAgentTypeId = RandomizeUtility.RandomShort(parameters, RandomizeEmulatedPlusUserAgentTypeId);
            }
            else if (SyntheticUtility.IsSyntheticBrowserMonitorType((AvailableMonitorType)_monitorTypeId)) {
                // Height, Width and film strip frequency are each drawn from their own value
                // lists. Because both dimensions are set together, the size row in
                // GetMonitorContent appears for every randomized browser test.
                _height = RandomizeUtility.RandomShort(parameters, RandomizeHeight);
                _width = RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                _filmStripFrequency = RandomizeUtility.RandomShort(parameters, RandomizeFilmStripFrequency);
            }
            else if (SyntheticUtility.IsSyntheticFtpMonitorType((AvailableMonitorType)_monitorTypeId)) {
                // With default parameters, this picks one of the four FTP flag sets listed above.
                _ftpTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);
            }
            else if (SyntheticUtility.IsSyntheticDnsMonitorType((AvailableMonitorType)_monitorTypeId)) {
                // With default parameters, this picks one of the six listed DNS query type ids.
                _dnsQueryTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDnsQueryTypeId);
            }
        }
    }
}
