/*
 * Holds one instant-test record for the back end, either copied field by field from the
 * `InstantTest` entity or filled from serialized data. It has three serialized forms:
 * data-contract members, a keyed JSON dictionary through the `Write`/`Read(IDictionary)` pair, and
 * a binary form that writes the base data before a BSON block. Individual test flags are packed
 * into one nullable 64-bit field and read or changed through
 * `GetInstantTestFlag`/`SetInstantTestFlag`, which `InstantTestChargedFlag` wraps.
 * `GetMonitorContent` and `Randomize` both pick which optional fields matter from the monitor
 * type. The monitor page shows only those fields, and test instances get only those fields filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Equality compares every persistent field plus the base data, and `Key` exposes the numeric
    /// id, so two instances with the same id but different contents are equal as keys but not under
    /// `Equals`.
    /// </summary>
    [DataContract]
    public class FeederInstantTest : BaseVersionedData, IEquatable<FeederInstantTest>, IKey, IRandomize
    {
        /// <summary>
        /// Reported through `CurrentVersion`. `Randomize` compares `Version` against 1 to choose
        /// how the emulated user-agent id is generated, so raising this value affects test data as
        /// well as serialization.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "FeederInstantTest";

        /// <summary>
        /// Each randomize key is the class name, a dot and the field name, for example
        /// "FeederInstantTest.Url". Callers use these keys in the parameter dictionary to override
        /// the matching default `RandomizeParameter` declared at the bottom of the class.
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
        /// Leaves every field at its default: null for nullable and string fields, zero for ids,
        /// and `DateTime.MinValue` for the change date. This is the form used before `Read` or
        /// `Randomize` fill it.
        /// </summary>
        public FeederInstantTest()
        {
        }

        /// <summary>
        /// Sets only the id, which is also what `Key` returns. Every other field keeps its default.
        /// </summary>
        public FeederInstantTest(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Copies all nineteen persistent fields from the entity. A few source names differ from
        /// the ones here (`AuthenticationUserName`, `FilmstripFrequency`,
        /// `DisplayInstantTestTypeId`, `RequestPostDataFormatType`), so keep this mapping in step
        /// when either side is renamed. A null `data` throws on the first access.
        /// </summary>
        public FeederInstantTest(InstantTest data)
        {
            _authenticationMethodTypeId = data.AuthenticationMethodTypeId;
            _authenticationUsername = data.AuthenticationUserName;
            _changeDate = data.ChangeDate;
            _divisionId = data.DivisionId;
            _dnsQueryTypeId = data.DnsQueryTypeId;
            _emulatedPlusUserAgentTypeId = data.EmulatedPlusUserAgentTypeId;
            _filmStripFrequency = data.FilmstripFrequency;
            _ftpTestBitFlags = data.FtpTestBitFlags;
            _height = data.Height;
            _httpMethodTypeId = data.HttpMethodTypeId;
            _id = data.Id;
            _instantTestBitFlags = data.InstantTestBitFlags;
            _instantTestTypeDisplayId = data.DisplayInstantTestTypeId;
            _monitorTypeId = data.MonitorTypeId;
            _requestPostData = data.RequestPostData;
            _requestPostDataFormatTypeId = data.RequestPostDataFormatType;
            _statusTypeId = data.StatusTypeId;
            _url = data.Url;
            _width = data.Width;
        }

        #region Persistent Fields

        /// <summary>
        /// Backing fields for the data-contract properties below. `Write`, `Read`, `Equals` and the
        /// entity constructor each list them all, so adding a field means updating each of those
        /// places.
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
        public byte? AuthenticationMethodTypeId
        {
            get { return _authenticationMethodTypeId; }
            set { _authenticationMethodTypeId = value; }
        }

        [DataMember]
        public string AuthenticationUsername
        {
            get { return _authenticationUsername; }
            set { _authenticationUsername = value; }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        [DataMember]
        public int? DnsQueryTypeId
        {
            get { return _dnsQueryTypeId; }
            set { _dnsQueryTypeId = value; }
        }

        [DataMember]
        public short? EmulatedPlusUserAgentTypeId
        {
            get { return _emulatedPlusUserAgentTypeId; }
            set { _emulatedPlusUserAgentTypeId = value; }
        }

        [DataMember]
        public short? FilmStripFrequency
        {
            get { return _filmStripFrequency; }
            set { _filmStripFrequency = value; }
        }

        [DataMember]
        public int? FtpTestBitFlags
        {
            get { return _ftpTestBitFlags; }
            set { _ftpTestBitFlags = value; }
        }

        [DataMember]
        public short? Height
        {
            get { return _height; }
            set { _height = value; }
        }

        [DataMember]
        public byte HttpMethodTypeId
        {
            get { return _httpMethodTypeId; }
            set { _httpMethodTypeId = value; }
        }

        [DataMember]
        public Int64 Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public long? InstantTestBitFlags
        {
            get { return _instantTestBitFlags; }
            set { _instantTestBitFlags = value; }
        }

        [DataMember]
        public byte InstantTestTypeDisplayId
        {
            get { return _instantTestTypeDisplayId; }
            set { _instantTestTypeDisplayId = value; }
        }

        /// <summary>
        /// Not a data member of its own. It reads and writes one bit of `_instantTestBitFlags`, so
        /// its value is serialized only as part of that field. Setting it on an instance whose
        /// flags are null turns the flags into a number, even when the value set is false.
        /// </summary>
        [IgnoreDataMember]
        public bool InstantTestChargedFlag
        {
            get { return GetInstantTestFlag(AvailableTestFlag.BillingTestCharged); }
            set { SetInstantTestFlag(AvailableTestFlag.BillingTestCharged, value); }
        }

        [DataMember]
        public byte MonitorTypeId
        {
            get { return _monitorTypeId; }
            set { _monitorTypeId = value; }
        }

        [DataMember]
        public string RequestPostData
        {
            get { return _requestPostData; }
            set { _requestPostData = value; }
        }

        [DataMember]
        public byte? RequestPostDataFormatTypeId
        {
            get { return _requestPostDataFormatTypeId; }
            set { _requestPostDataFormatTypeId = value; }
        }

        [DataMember]
        public byte StatusTypeId
        {
            get { return _statusTypeId; }
            set { _statusTypeId = value; }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        [DataMember]
        public short? Width
        {
            get { return _width; }
            set { _width = value; }
        }

        #endregion

        #region Additional Persistent Fields

        /// <summary>
        /// Short keys for the JSON dictionary. `Write` and `Read` must use the same key for each
        /// field, and changing a key makes previously written data unreadable for that field.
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

        #endregion

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Fixed value reported to the base class. It does not depend on which optional fields are
        /// set.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                return 41; 
            }
        }

        /// <summary>
        /// Boxes the numeric id, so the key of an instance changes if `Id` is reassigned after it
        /// is stored under that key.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        /// <summary>
        /// Hands the requested version and parameter set to the shared utility, together with this
        /// class's current version and version key. Versioned callers get randomize parameters
        /// without repeating those two constants.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// A flag's enum value N maps to bit N-1 of the 64-bit set. A value of 0 has no bit and
        /// always reports false.
        /// </summary>
        public bool GetInstantTestFlag(AvailableTestFlag flag)
        {
            var flagValue = (byte) flag;
            // Null flags count as 0. Example: flag value 3 gives mask 1L << 2 = 4, and flags 5
            // (binary 101) give 5 & 4 = 4, so the result is true. Flags 3 (binary 011) give 0, so
            // the result is false.
            return 0 < flagValue && 
                   0 < ((_instantTestBitFlags ?? 0) & (1L << (flagValue - 1)));
        }

        /// <summary>
        /// Uses the same value-to-bit mapping as `GetInstantTestFlag`. A flag with value 0 changes
        /// nothing and leaves null flags null.
        /// </summary>
        public void SetInstantTestFlag(AvailableTestFlag flag, bool add)
        {
            var flagValue = (byte) flag;
            if (0 < flagValue)
            {
                var flagMask = 1L << (flagValue - 1);
                // Null flags become 0 before the change so the bit operations work on a number.
                // After any call with a non-zero flag, the field is therefore no longer null, even
                // when a bit is cleared.
                _instantTestBitFlags = _instantTestBitFlags ?? 0;
                if (add)
                {
                    _instantTestBitFlags |= flagMask;
                }
                else
                {
                    // Subtracting the masked bits clears the bit only if it was set. Flags 6
                    // (binary 110) with mask 4 become 2, and with mask 1 they stay 6 because 6 & 1
                    // is 0.
                    _instantTestBitFlags -= (_instantTestBitFlags & flagMask);
                }
            }
        }

        /// <summary>
        /// Short diagnostic text: division, monitor acronym, then either the URL or, when the URL
        /// is null or empty, the post-data length.
        /// </summary>
        public override string ToString()
        {
            // `InvariantCulture` keeps the division number free of culture-specific formatting.
            // Null post data prints as length 0, so this never throws on missing text.
            return string.Format(CultureInfo.InvariantCulture, "division={0}, monitor={1}, {2}", _divisionId, _monitorTypeId.GetMonitorTypeAcronym(), string.IsNullOrEmpty(_url) ? $"post_data_len={_requestPostData?.Length ?? 0}" : ("url=" + _url));
        }

        /// <summary>
        /// Writes all nineteen persistent fields under their short keys. The builder's `AddEntry`
        /// calls are chained, so the order here only needs to match nothing else. `Read` looks
        /// fields up by key.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId)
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
        /// Mirror of the dictionary `Write`. Each field is read back with the getter for its own
        /// type, nullable getters for nullable fields. A field type change must be made in the
        /// getter here and in the entry above.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            _authenticationMethodTypeId = deserializer.GetByteNullable(JsonKeyAuthenticationMethodTypeId);
            _authenticationUsername = deserializer.GetString(JsonKeyAuthenticationUsername);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
            _divisionId = deserializer.GetInt(JsonKeyDivisionId);
            _dnsQueryTypeId = deserializer.GetIntNullable(JsonKeyDnsQueryTypeId);
            _emulatedPlusUserAgentTypeId = deserializer.GetShortNullable(JsonKeyEmulatedPlusUserAgentTypeId);
            _filmStripFrequency = deserializer.GetShortNullable(JsonKeyFilmStripFrequency);
            _ftpTestBitFlags = deserializer.GetIntNullable(JsonKeyFtpTestBitFlags);
            _height = deserializer.GetShortNullable(JsonKeyHeight);
            _httpMethodTypeId = deserializer.GetByte(JsonKeyHttpMethodTypeId);
            _id = deserializer.GetLong(JsonKeyId);
            _instantTestBitFlags = deserializer.GetLongNullable(JsonKeyInstantTestBitFlags);
            _instantTestTypeDisplayId = deserializer.GetByte(JsonKeyInstantTestTypeDisplayId);
            _monitorTypeId = deserializer.GetByte(JsonKeyMonitorTypeId);
            _requestPostData = deserializer.GetString(JsonKeyRequestPostData);
            _requestPostDataFormatTypeId = deserializer.GetByteNullable(JsonKeyRequestPostDataFormatTypeIdKey);
            _statusTypeId = deserializer.GetByte(JsonKeyStatusTypeId);
            _url = deserializer.GetString(JsonKeyUrlKey);
            _width = deserializer.GetShortNullable(JsonKeyWidthKey);
        }

        /// <summary>
        /// The base data is written first and the BSON block after it. `Read(BinaryReader)`
        /// consumes them in the same order, so the two methods must change together.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, 4);
        }

        /// <summary>
        /// Reads the base part before the BSON block, matching the write order above. Reversing the
        /// two calls would misread the stream.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        /// <summary>
        /// Builds an HTML key-value table for a monitor page. The common fields come first, then at
        /// most one group of monitor-type-specific fields, then the URL, the post data and the
        /// change date.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var content = new HtmlWriter();
            // The raw numeric ids are cast to their enums for display, and the flag set is shown
            // as flag names. Null flags are shown through `GetValueOrDefault`, which gives 0.
            content.TableKeyValueRecord("Version", Version)
                   .TableKeyValueRecord(JsonKeyId, _id)
                   .TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _divisionId))
                   .TableKeyValueRecord("Monitor-Type", _monitorTypeId.GetMonitorTypeAcronym())
                   .TableKeyValueRecord("Instant-Test-Type-Display", (AvailableDisplayInstantTestType) _instantTestTypeDisplayId)
                   .TableKeyValueRecord("Instant-Test-Flags", _instantTestBitFlags.GetValueOrDefault().GetBitFlagsString<AvailableTestFlag>())
                   .TableKeyValueRecord("Status-Type", (AvailableStatusType) _statusTypeId);
            if (_authenticationMethodTypeId.HasValue)
                content.TableKeyValueRecord("Authentication-Method-Type", (AvailableAuthenticationMethodType)_authenticationMethodTypeId.Value);
            // The type checks form one else-if chain, so only the first matching monitor family
            // adds its fields. The order here is DNS, emulated, browser, FTP.
            if (_monitorTypeId.IsSyntheticDnsMonitorType())
            {
                if (_dnsQueryTypeId.HasValue)
                    content.TableKeyValueRecord("DNS-Query-Type", (AvailableDnsQueryType)_dnsQueryTypeId.Value);
            }
            else if (_monitorTypeId.IsSyntheticEmulatedMonitorType())
            {
                if (_emulatedPlusUserAgentTypeId.HasValue)
                    content.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", _emulatedPlusUserAgentTypeId.Value);
            }
            else if (_monitorTypeId.IsSyntheticBrowserMonitorType())
            {
                // The size is shown only when both height and width are positive. A null or zero
                // on either side hides the row instead of printing something like "0 x 600".
                if (0 < _height.GetValueOrDefault() && 0 < _width.GetValueOrDefault())
                    content.TableKeyValueRecord("Height x Width", $"{_height} x {_width}");
                if (_filmStripFrequency.HasValue)
                    content.TableKeyValueRecord("Film-Strip-Frequency", _filmStripFrequency.Value);
            }
            else if (_monitorTypeId.IsSyntheticFtpMonitorType())
            {
                // The 32-bit FTP flags are widened to long because the bit-flag formatter is
                // called on a long here. They are then shown as `AvailableFtpTestFlag` names.
                if (_ftpTestBitFlags.HasValue)
                    content.TableKeyValueRecord("FTP-Test-Bit-Flags", ((long)_ftpTestBitFlags.Value).GetBitFlagsString<AvailableFtpTestFlag>());
            }
            // The URL is HTML-encoded because it is placed into the HTML table as text.
            if (!string.IsNullOrEmpty(_url))
                content.TableKeyValueRecord(JsonKeyUrlKey, System.Web.HttpUtility.HtmlEncode(_url));
            if (!string.IsNullOrEmpty(_requestPostData))
            {
                if (_requestPostDataFormatTypeId.HasValue)
                    content.TableKeyValueRecord("Request-Post-Data-Format-Type", (AvailableRequestPostDataFormat)_requestPostDataFormatTypeId.Value);
                // The post data is encoded before newlines are replaced, so the inserted `<br/>`
                // tags stay markup while any markup inside the data is escaped. The format row
                // appears only when post data exists.
                content.TableKeyValueRecord("Request-Post-Data", System.Web.HttpUtility.HtmlEncode(_requestPostData).Replace("\n", "<br/>\n"));
            }
            // The change date is printed in a UTC day-and-seconds format from `DateTimeUtility`.
            // The label assumes the stored value is UTC.
            content.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.DateTimeWithDaySecondsZUTC));
            return content.ToString();
        }

        /// <summary>
        /// True only when the base data and all nineteen persistent fields match. Strings are
        /// compared with `string.Equals`, so two null strings match, but a null and an empty string
        /// do not.
        /// </summary>
        public bool Equals(FeederInstantTest other)
        {
            // Nullable fields compare through `Nullable.Equals`, so null equals null and null
            // never equals a value. The film-strip comparison reads the other side through its
            // property, which returns the same field.
            var result = base.Equals(other) &&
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
                         _instantTestTypeDisplayId.Equals(other._instantTestTypeDisplayId) &&
                         _monitorTypeId.Equals(other._monitorTypeId) &&
                         string.Equals(_requestPostData, other._requestPostData) &&
                         _requestPostDataFormatTypeId.Equals(other._requestPostDataFormatTypeId) &&
                         _statusTypeId.Equals(other._statusTypeId) &&
                         string.Equals(_url, other._url) &&
                         _width.Equals(other._width);
            return result;
        }

        /// <summary>
        /// Fills the instance with generated values, one optional-field group at a time. Values
        /// passed in `parameters` under the Randomize*Key names take part through
        /// `RandomizeUtility`, and the static `Randomize*` parameters below are handed over for
        /// each field.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // `Version` is set first because the emulated branch below reads it to pick the
            // generator for the user-agent id.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _authenticationMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            // A generated 0 is stored as null, so 0 never appears as an authentication method id.
            if (0 == _authenticationMethodTypeId.Value)
                _authenticationMethodTypeId = null;
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _httpMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeHttpMethodTypeId);
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _instantTestBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeInstantTestBitFlags);
            // Zero or negative flag values become null, so a generated instance holds either null
            // or a positive flag set.
            if (0 >= _instantTestBitFlags)
                _instantTestBitFlags = null;
            _instantTestTypeDisplayId = RandomizeUtility.RandomByte(parameters, RandomizeInstantTestTypeDisplayId);
            _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            _statusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);
            // Every optional field is reset before the branches below, so a reused instance never
            // keeps a value from an earlier call in a group its new types do not select.
            _dnsQueryTypeId = null;
            _emulatedPlusUserAgentTypeId = null;
            _filmStripFrequency = null;
            _ftpTestBitFlags = null;
            _height = null;
            _requestPostData = null;
            _requestPostDataFormatTypeId = null;
            _url = null;
            _width = null;
            // Display type 1 gets post data and a format and no URL. Every other display type gets
            // a URL and no post data, so exactly one of the two is set.
            if (1 == _instantTestTypeDisplayId)
            {
                _requestPostData = RandomizeUtility.RandomString(parameters, RandomizeRequestPostData);
                _requestPostDataFormatTypeId = RandomizeUtility.RandomByte(parameters, RandomizeRequestPostDataFormatTypeId);
                // A format equal to `AvailableRequestPostDataFormat.Unknown` is stored as null,
                // the same way `GetMonitorContent` then omits the format row.
                if ((int) AvailableRequestPostDataFormat.Unknown == _requestPostDataFormatTypeId)
                    _requestPostDataFormatTypeId = null;
            }
            else
            {
                _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            }
            // Only the first matching monitor family gets its fields. This chain checks emulated,
            // browser, FTP, then DNS, and a monitor type matching none leaves every group null.
            if (_monitorTypeId.IsSyntheticEmulatedMonitorType())
            {
                // For version 1 or lower, the id is generated as a byte and widened to short.
                // Later versions generate a short directly, so the same field gets a different
                // generator depending on `Version`.
                if (1 >= Version)
                    _emulatedPlusUserAgentTypeId = (short) RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                else
                    _emulatedPlusUserAgentTypeId = RandomizeUtility.RandomShort(parameters, RandomizeEmulatedPlusUserAgentTypeId);
            }
            else if (_monitorTypeId.IsSyntheticBrowserMonitorType())
            {
                _height = RandomizeUtility.RandomShort(parameters, RandomizeHeight);
                _width = RandomizeUtility.RandomShort(parameters, RandomizeWidth);
                _filmStripFrequency = RandomizeUtility.RandomShort(parameters, RandomizeFilmStripFrequency);
            }
            else if (_monitorTypeId.IsSyntheticFtpMonitorType())
            {
                _ftpTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);
            }
            else if (_monitorTypeId.IsSyntheticDnsMonitorType())
            {
                _dnsQueryTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDnsQueryTypeId);
            }
        }

        /// <summary>
        /// Built with only the current version value. The version used by `Randomize` comes from
        /// this parameter unless the caller's dictionary overrides the version key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Default generator settings per field, each stored under its randomize key. A caller
        /// overrides a field by supplying a parameter under the same key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId = new RandomizeParameter(RandomizeAuthenticationMethodTypeIdKey, 0, 10);
        private static readonly RandomizeParameter RandomizeAuthenticationUsername = new EnglishStringRandomizeParameter(RandomizeAuthenticationUsernameKey, RandomizeStringCase.Any, 8, 24);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        /// <summary>
        /// The six DNS query types are passed as enum values cast to long, matching the long-based
        /// constructor used for the other list parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsQueryTypeId = new RandomizeParameter(RandomizeDnsQueryTypeIdKey, 
                                                                                                    (long) AvailableDnsQueryType.A,
                                                                                                    (long) AvailableDnsQueryType.ANY,
                                                                                                    (long) AvailableDnsQueryType.CNAME,
                                                                                                    (long) AvailableDnsQueryType.MX,
                                                                                                    (long) AvailableDnsQueryType.NS,
                                                                                                    (long) AvailableDnsQueryType.SOA);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, 1, 22);
        /// <summary>
        /// The film-strip frequency parameter is given the three values 250, 500 and 1000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFilmStripFrequency = new RandomizeParameter(RandomizeFilmStripFrequencyKey, 250, 500, 1000);
        /// <summary>
        /// Each listed FTP flag combination is built with OR and adds one more flag to the previous
        /// one: `FtpCdup`, then `FtpNlst`, then `FtpList`, then `FtpDownload`. The combinations are
        /// cast to long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFtpTestBitFlags = new RandomizeParameter(RandomizeFtpTestBitFlagsKey,
                                                                                                     (long) AvailableFtpTestFlag.FtpCdup,
                                                                                                     (long) (AvailableFtpTestFlag.FtpNlst | AvailableFtpTestFlag.FtpCdup),
                                                                                                     (long) (AvailableFtpTestFlag.FtpList | AvailableFtpTestFlag.FtpNlst | AvailableFtpTestFlag.FtpCdup),
                                                                                                     (long) (AvailableFtpTestFlag.FtpDownload | AvailableFtpTestFlag.FtpList | AvailableFtpTestFlag.FtpNlst | AvailableFtpTestFlag.FtpCdup));
        /// <summary>
        /// Height and width share the same ten values from 100 to 1000 in steps of 100. Both are
        /// positive, so generated browser instances always pass the size check in
        /// `GetMonitorContent`.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHeight = new RandomizeParameter(RandomizeHeightKey, 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000);
        private static readonly RandomizeParameter RandomizeHttpMethodTypeId = new RandomizeParameter(RandomizeHttpMethodTypeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, long.MaxValue);
        private static readonly RandomizeParameter RandomizeInstantTestBitFlags = new RandomizeParameter(RandomizeInstantTestBitFlagsKey, 0, long.MaxValue);
        private static readonly RandomizeParameter RandomizeInstantTestTypeDisplayId = new RandomizeParameter(RandomizeInstantTestTypeDisplayIdKey, 0, 16);
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 0, 30);
        private static readonly RandomizeParameter RandomizeRequestPostData = new EnglishStringRandomizeParameter(RandomizeRequestPostDataKey, RandomizeStringCase.Any, 8, 24);
        private static readonly RandomizeParameter RandomizeRequestPostDataFormatTypeId = new RandomizeParameter(RandomizeRequestPostDataFormatTypeIdKey, 0, 2);
        /// <summary>
        /// The status parameter is given its values as an explicit array of 0 and 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStatusTypeId = new RandomizeParameter(RandomizeStatusTypeIdKey, new long[] { 0, 1 });
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Any, 8, 24);
        private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter(RandomizeWidthKey, 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000);
    }
}
