/*
 * Holds the settings of one push endpoint that pushed data is sent to. These settings cover the
 * target URL, protocol, HTTP method, format and template choice, encrypted credentials,
 * certificates, request header overrides and a bit-flag set of options. Instances are filled from
 * a PushApiEndpoint database row, copied, cleared, or filled with random values through Randomize.
 * They persist in two forms: a dictionary keyed by short JSON keys, and a binary record whose
 * layout depends on the record version. Binary records above version 3 go through BSON, while
 * versions 1 to 3 use a fixed field order. The monitor methods render the same fields as HTML and
 * mask the credentials.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Implements the cloning, validation, equality, activity, key, name, pivoted monitor and
    /// randomizing contracts on top of BaseVersionedData. BaseVersionedData supplies the Version
    /// that selects the binary layout and decides which fields Randomize fills.
    /// </summary>
    [DataContract]
    public class FeederPushApiEndpoint : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederPushApiEndpoint>, IIsActive, IKey, IMonitorHeaderContentFooterPivoted,
        IName, IRandomize
    {
        /// <summary>
        /// Highest record version. CurrentVersion reports it, GetVersionParameters passes it on,
        /// and Randomize has a nested branch for each version up to it; the certificate authority
        /// data is drawn only above version 8.
        /// </summary>
        public const byte CurrentVersionValue = 9;
        public const string ClassName = "FeederPushApiEndpoint";

        /// <summary>
        /// Keys under which randomizing parameters are looked up. Each key is ClassName, a dot and
        /// the member name, e.g. FeederPushApiEndpoint.Url.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeAuthenticationMethodTypeKey = ClassName + ".AuthenticationMethodType";

        public const string RandomizeAuthenticationPasswordKey = ClassName + ".AuthenticationPassword";

        public const string RandomizeAuthenticationUserNameKey = ClassName + ".AuthenticationUserName";

        public const string RandomizeCertificateAuthorityDataKey = ClassName + ".CertificateAuthorityData";

        public const string RandomizeCertificateDataKey = ClassName + ".CertificateData";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

        public const string RandomizeCountPushAttemptsBeforeAlertKey = ClassName + ".CountPushAttemptsBeforeAlert";

        public const string RandomizeCountRequestHeadersKey = ClassName + ".CountRequestHeaders";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";

        public const string RandomizeEndpointTypeKey = ClassName + ".EndpointType";

        public const string RandomizeFormatTypeKey = ClassName + ".FormatType";

        public const string RandomizeHasCertificateAuthorityDataKey = ClassName + ".HasCertificateAuthorityData";

        public const string RandomizeHasCertificateDataKey = ClassName + ".HasCertificateData";
        public const string RandomizeHttpMethodKey = ClassName + ".HttpMethod";

        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";

        public const string RandomizeProtocolTypeKey = ClassName + ".ProtocolType";

        public const string RandomizePushApiAlertGroupIdKey = ClassName + ".PushApiAlertGroupId";

        public const string RandomizePushApiEndpointBitFlagsKey = ClassName + ".PushApiEndpointBitFlags";
        public const string RandomizeUrlKey = ClassName + ".Url";

        public const string RandomizeTemplateIdKey = ClassName + ".TemplateId";

        #region JSON Keys

        /// <summary>
        /// Short keys shared by the JSON Write and Read. A key renamed in one method must be
        /// renamed in the other, and each key must stay unique, or stored records read back with
        /// fields missing or crossed.
        /// </summary>
        private const string JsonKeyPushApiAlertGroupId = "AP";
        private const string JsonKeyCountAttemptsBeforeAlert = "APU";
        private const string JsonKeyAuthenticationMethodType = "AM";
        private const string JsonKeyAuthenticationPassword = "AUP";
        private const string JsonKeyAuthenticationPasswordKey = "APK";
        private const string JsonKeyAuthenticationUserName = "AU";
        private const string JsonKeyCertificateAuthorityData = "CA";
        private const string JsonKeyCertificateData = "C";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyEndpointType = "ET";
        private const string JsonKeyFormatType = "FT";
        private const string JsonKeyHttpMethod = "HM";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyListRequestHeaders = "LR";
        private const string JsonKeyProtocolType = "PT";
        private const string JsonKeyPushApiEndpointBitFlags = "BF";
        private const string JsonKeyTemplateId = "TI";
        private const string JsonKeyUrl = "U";

        #endregion

        private AvailableApiPostFormatType _formatType;

        private AvailableApiPushTemplateType _endpointType;
        private AvailableAuthenticationMethodType _authenticationMethodType;
        private AvailablePushApiEndpointProtocolType _protocolType;
        private bool _isActive;

        /// <summary>
        /// The property setter runs this value through CountPushAttemptsBeforeAlertLimits. Clear,
        /// the JSON Read and the binary reader assign the field directly, so 0 can be stored.
        /// </summary>
        private byte _countPushAttemptsBeforeAlert;
        /// <summary>
        /// Encrypted password bytes and the key that decrypts them. DecryptPassword needs both, and
        /// HasAuthenticationSettings requires both to be non-null.
        /// </summary>
        private byte[] _authenticationPassword;
        private byte[] _authenticationPasswordKey;

        private DateTime _changeDate;
        private int _divisionId;

        private int _id;
        private int _pushApiAlertGroupId;

        /// <summary>
        /// Null means no template. Randomize turns drawn values of 0 or less into null, and the
        /// monitor output shows a blank cell for null.
        /// </summary>
        private int? _templateId;

        private List<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;
        private string _authenticationUserName;
        private string _url;
        /// <summary>
        /// Holds AvailablePushApiEndpointFlags bits. The Do... properties read and change single
        /// bits through HasPushApiEndpointFlag and SetPushApiEndpointFlag, while the
        /// PushApiEndpointBitFlags property and Randomize replace the whole word.
        /// </summary>
        private int _pushApiEndpointBitFlags;
        /// <summary>
        /// Null when no method is set. JSON stores it as a nullable byte, and the version 1 to 3
        /// binary layout does not carry it, so the binary reader resets it to null.
        /// </summary>
        private WinHttpMethod? _httpMethod;

        /// <summary>
        /// Cached plain-text password, filled on demand by AuthenticationPasswordDecrypted. The
        /// password and key setters, both readers and Clear reset it to null, so the next read
        /// decrypts the current bytes.
        /// </summary>
        private string _authenticationPasswordDecrypted;

        /// <summary>
        /// Applied by the CountPushAttemptsBeforeAlert setter through Validate.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits CountPushAttemptsBeforeAlertLimits = new ConfigParameterIntegerLimits(3, 1, 9);

        /// <summary>
        /// Default parameters for Randomize, one per randomized field, each tied to its key above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeAuthenticationMethodType = new RandomizeParameter(RandomizeAuthenticationMethodTypeKey,
                                                                                                    (long)AvailableAuthenticationMethodType.None,
                                                                                                    (long)AvailableAuthenticationMethodType.Form);

        private static readonly RandomizeParameter RandomizeAuthenticationPassword = new EnglishStringRandomizeParameter(RandomizeAuthenticationPasswordKey,
                                                                                                             RandomizeStringCase.Mixture, 8, 24);

        private static readonly RandomizeParameter RandomizeAuthenticationUserName = new EnglishStringRandomizeParameter(RandomizeAuthenticationUserNameKey,
                                                                                                               RandomizeStringCase.Mixture, 8, 24);

        private static readonly RandomizeParameter RandomizeCertificateAuthorityData = new EnglishStringRandomizeParameter(RandomizeCertificateAuthorityDataKey,
            1000, 10000);

        private static readonly RandomizeParameter RandomizeCertificateData = new EnglishStringRandomizeParameter(RandomizeCertificateDataKey,
                                                                                                                  1000, 10000);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey,
                                                                              0, 100);

        private static readonly RandomizeParameter RandomizeCountPushAttemptsBeforeAlert = new RandomizeParameter(RandomizeCountPushAttemptsBeforeAlertKey,
                                                                              1, 9);
        private static readonly RandomizeParameter RandomizeCountRequestHeaders= new RandomizeParameter(RandomizeCountRequestHeadersKey,
                                                                              0, 5);

        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeEndpointType = new RandomizeParameter(RandomizeEndpointTypeKey,
                                                                              new long[] { (long)AvailableApiPushTemplateType.Generic, (long)AvailableApiPushTemplateType.MicrosoftTeams });

        private static readonly RandomizeParameter RandomizeFormatType = new RandomizeParameter(RandomizeFormatTypeKey,
                                                                             1, 3);

        private static readonly RandomizeParameter RandomizeHasCertificateAuthorityData = new BooleanRandomizeParameter(RandomizeHasCertificateDataKey, 20);

        private static readonly RandomizeParameter RandomizeHasCertificateData = new BooleanRandomizeParameter(RandomizeHasCertificateDataKey, 20);

        /// <summary>
        /// Randomize treats a negative draw as no method and leaves HttpMethod null. It casts a
        /// non-negative draw to WinHttpMethod.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHttpMethod = new RandomizeParameter(RandomizeHttpMethodKey,
                                                                             -1, 0, 1);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey,
                                                                           1, 1, 1, 1, 0);

        private static readonly RandomizeParameter RandomizeProtocolType = new RandomizeParameter(RandomizeProtocolTypeKey,
                                                                              0, 0, 0, (long)AvailablePushApiEndpointProtocolType.Ftp);

        private static readonly RandomizeParameter RandomizePushApiAlertGroupId= new RandomizeParameter(RandomizePushApiAlertGroupIdKey,
                                                                              100, 999);

        private static readonly RandomizeParameter RandomizePushApiEndpointBitFlags= new RandomizeParameter(RandomizePushApiEndpointBitFlagsKey,
                                                                              0, 31);

        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lower, 8, 24);
        /// <summary>
        /// The 0 entries let Randomize produce a null TemplateId, since it turns any draw of 0 or
        /// less into null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTemplateId = new RandomizeParameter(RandomizeTemplateIdKey, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7);
        /// <summary>
        /// Used by DecryptPassword to turn the stored password bytes and key back into a string.
        /// </summary>
        internal static EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptUtility.Choice.Rinjdael);

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 29;
            }
        }

        #region Data Contract properties ...

        [DataMemberAttribute]
        public AvailableAuthenticationMethodType AuthenticationMethodType
        {
            get { return _authenticationMethodType; }
            set { _authenticationMethodType = value; }
        }

        /// <summary>
        /// Not a data member. Assigning new bytes drops the cached plain text, so the next
        /// AuthenticationPasswordDecrypted read decrypts again. The size argument 1024 / 16
        /// evaluates to 64, the same figure the key setter passes.
        /// </summary>
        public byte[] AuthenticationPassword
        {
            get { return _authenticationPassword; }
            set
            {
                ConfigParameter.SetMember(ref _authenticationPassword, value, 1024 / 16, RandomizeAuthenticationPasswordKey, ConfigParameter.SetMemberOptions.None);
                _authenticationPasswordDecrypted = null;
            }
        }

        public byte[] AuthenticationPasswordKey
        {
            get { return _authenticationPasswordKey; }
            set
            {
                ConfigParameter.SetMember(ref _authenticationPasswordKey, value, 64, ClassName + ".AuthenticationPasswordKey", ConfigParameter.SetMemberOptions.None);
                _authenticationPasswordDecrypted = null;
            }
        }

        /// <summary>
        /// Decrypts on first read and caches the result. If decryption yields null or an empty
        /// string, the cache test fails and DecryptPassword runs again on the next read.
        /// </summary>
        public string AuthenticationPasswordDecrypted
        {
            get
            {
                if (string.IsNullOrEmpty(_authenticationPasswordDecrypted))
                {
                    _authenticationPasswordDecrypted = DecryptPassword();
                }

                return _authenticationPasswordDecrypted;
            }
        }


        /// <summary>
        /// Not a data member. It is assigned through ConfigParameter.SetMember with 128 and the
        /// randomize key name, as in the row constructor and Randomize.
        /// </summary>
        public string AuthenticationUserName
        {
            get { return _authenticationUserName; }
            set { ConfigParameter.SetMember(ref _authenticationUserName, value, 128, RandomizeAuthenticationUserNameKey, ConfigParameter.SetMemberOptions.None); }
        }

        /// <summary>
        /// Raw certificate bytes. The copy constructor duplicates these arrays, and the monitor
        /// output shows only their length.
        /// </summary>
        [DataMemberAttribute]
        public byte[] CertificateAuthorityData { get; set; }

        [DataMemberAttribute]
        public byte[] CertificateData { get; set; }

        [DataMemberAttribute]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMemberAttribute]
        public byte CountPushAttemptsBeforeAlert
        {
            get { return _countPushAttemptsBeforeAlert; }
            // Validate brings the value within CountPushAttemptsBeforeAlertLimits. The row
            // constructor and Randomize assign through here, unlike the readers.
            set { _countPushAttemptsBeforeAlert = CountPushAttemptsBeforeAlertLimits.Validate(value); }
        }

        /// <summary>
        /// Counts a null list as zero, so Equals, the copy constructor and callers treat null and
        /// empty lists alike.
        /// </summary>
        public int CountRequestHeaders
        {
            get
            {
                if (_listRequestHeaders == null)
                {
                    return 0;
                }

                return _listRequestHeaders.Count;
            }
        }

        [DataMemberAttribute]
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        [DataMemberAttribute]
        public AvailableApiPushTemplateType EndpointType
        {
            get { return _endpointType; }
            set { _endpointType = value; }
        }

        [DataMemberAttribute]
        public AvailableApiPostFormatType FormatType
        {
            get { return _formatType; }
            set { _formatType = value; }
        }

        /// <summary>
        /// True only when a non-empty user name and both password byte arrays are present. The
        /// password is not decrypted here, so bytes that fail to decrypt still count.
        /// </summary>
        public bool HasAuthenticationSettings
        {
            get { return !string.IsNullOrEmpty(_authenticationUserName) && _authenticationPassword != null && _authenticationPasswordKey != null; }
        }

        [DataMemberAttribute]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMemberAttribute]
        public List<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
        {
            // Exposes the list itself, not a copy. Entries added through it bypass the 255-entry
            // cap in AddRequestHeader.
            get { return _listRequestHeaders; }
            set { _listRequestHeaders = value; }
        }

        /// <summary> Mandatory.
        /// </summary>
        [DataMemberAttribute]
        public AvailablePushApiEndpointProtocolType ProtocolType
        {
            get { return _protocolType; }
            set
            {
                // A value outside the enum, such as an unknown number cast from a row or a stored
                // byte, falls back to Http instead of being stored. The row constructor, the JSON
                // Read and Randomize all assign through this setter.
                if (Enum.IsDefined(typeof(AvailablePushApiEndpointProtocolType), value))
                {
                    _protocolType = value;
                }
                else
                {
                    _protocolType = AvailablePushApiEndpointProtocolType.Http;
                }
            }
        }

        [DataMemberAttribute]
        public int PushApiAlertGroupId
        {
            get { return _pushApiAlertGroupId; }
            set { _pushApiAlertGroupId = value; }
        }

        [DataMemberAttribute]
        public int PushApiEndpointBitFlags
        {
            // The whole flag word. The Do... properties below each read and write one named bit of
            // it.
            get { return _pushApiEndpointBitFlags; }
            set { _pushApiEndpointBitFlags = value; }
        }
        /// <summary>
        /// Data alerts are included as attachments.
        /// </summary>
        public bool DoAttachDataAlerts
        {
            get { return HasPushApiEndpointFlag(AvailablePushApiEndpointFlags.AttachDataAlerts); }
            set { SetPushApiEndpointFlag(AvailablePushApiEndpointFlags.AttachDataAlerts, value); }
        }

        /// <summary>
        /// Reads and writes the DivisionLevel bit of PushApiEndpointBitFlags and leaves the other
        /// bits unchanged.
        /// </summary>
        public bool DoDivisionLevel
        {
            get { return HasPushApiEndpointFlag(AvailablePushApiEndpointFlags.DivisionLevel); }
            set { SetPushApiEndpointFlag(AvailablePushApiEndpointFlags.DivisionLevel, value); }
        }
        /// <summary>
        /// Use active FTP instead of passive FTP.
        /// (See https://en.wikipedia.org/wiki/File_Transfer_Protocol#Older_PORT_command_and_active_FTP)
        /// </summary>
        public bool DoUseActiveFtp
        {
            get { return HasPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseActiveFtp); }
            set { SetPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseActiveFtp, value); }
        }
        /// <summary>
        /// Use gzip compression to send data. Compression is applied to the attachment.
        /// </summary>
        public bool DoUseCompressionGzip
        {
            get { return HasPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseCompressionGzip); }
            set { SetPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseCompressionGzip, value); }
        }
        /// <summary>
        /// Append a new line character (\r\n) when sending JSON data.
        /// </summary>
        public bool DoUseJsonNewline
        {
            get { return HasPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseJsonNewline); }
            set { SetPushApiEndpointFlag(AvailablePushApiEndpointFlags.UseJsonNewline, value); }
        }

        [DataMemberAttribute]
        public string Url
        {
            get { return _url; }
            // The setter trims the value through SetMember. Both readers assign the field
            // directly, so a stored URL is not trimmed again on load.
            set { ConfigParameter.SetMember(ref _url, value, 1024, RandomizeUrlKey, ConfigParameter.SetMemberOptions.Trim); }
        }

        [DataMemberAttribute]
        public int? TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }


        [DataMemberAttribute]
        public WinHttpMethod? HttpMethod
        {
            get { return _httpMethod; }
            set { _httpMethod = value; }
        }
        #endregion

        #region Interfaces

        [DataMemberAttribute]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Returns the boxed id, so two instances with the same id share a key even if their other
        /// fields differ.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        public string Name
        {
            // Uses the URL as the display name, so it is null until a URL is set.
            get { return _url; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its CLR default. Unlike Clear, which sets IsActive to true, this
        /// leaves IsActive false.
        /// </summary>
        public FeederPushApiEndpoint()
        {
        }

        public FeederPushApiEndpoint(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Value fields are copied, and the password and key arrays are assigned by reference, so
        /// the copy shares those two arrays with the source. Certificate arrays and request headers
        /// are duplicated. An empty header list becomes null in the copy, and the
        /// decrypted-password cache starts empty.
        /// </summary>
        public FeederPushApiEndpoint(FeederPushApiEndpoint copyFrom)
            : base(copyFrom)
        {
            _authenticationMethodType = copyFrom._authenticationMethodType;
            _authenticationPassword = copyFrom._authenticationPassword;
            _authenticationPasswordKey = copyFrom._authenticationPasswordKey;
            _authenticationUserName = copyFrom._authenticationUserName;
            _changeDate = copyFrom._changeDate;
            _countPushAttemptsBeforeAlert = copyFrom._countPushAttemptsBeforeAlert;
            _divisionId = copyFrom._divisionId;
            _endpointType = copyFrom._endpointType;
            _formatType = copyFrom._formatType;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _protocolType = copyFrom._protocolType;
            _pushApiAlertGroupId = copyFrom._pushApiAlertGroupId;
            _pushApiEndpointBitFlags = copyFrom._pushApiEndpointBitFlags;
            _url = copyFrom._url;
            _templateId = copyFrom._templateId;
            _httpMethod= copyFrom._httpMethod;

            // Duplicated so that changing bytes in one instance's certificate leaves the other
            // instance's certificate unchanged.
            if (copyFrom.CertificateAuthorityData != null)
            {
                CertificateAuthorityData = new byte[copyFrom.CertificateAuthorityData.Length];
                Array.Copy(copyFrom.CertificateAuthorityData, CertificateAuthorityData, CertificateAuthorityData.Length);
            }

            if (copyFrom.CertificateData != null)
            {
                CertificateData = new byte[copyFrom.CertificateData.Length];
                Array.Copy(copyFrom.CertificateData, CertificateData, CertificateData.Length);
            }

            // Each header is rebuilt with its copy constructor. When the count is 0 the list stays
            // null.
            var count = copyFrom.CountRequestHeaders;
            if (0 < count)
            {
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(count);
                for (var i = 0; i < count; i++)
                {
                    _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(copyFrom._listRequestHeaders[i]));
                }
            }
        }

        /// <summary>
        /// Maps a PushApiEndpoint row. A StatusTypeId of 0 means active, and missing nullable
        /// columns become 0 or Generic. Url, CountPushAttemptsBeforeAlert, AuthenticationUserName
        /// and ProtocolType go through their setters, so trimming, limits and the Http fallback
        /// apply. Password bytes and key are stored as given.
        /// </summary>
        public FeederPushApiEndpoint(PushApiEndpoint data)
        {
            _id = data.Id;
            _divisionId = data.DivisionId;
            _isActive = data.StatusTypeId == 0;
            _endpointType = (AvailableApiPushTemplateType)(data.EndpointTypeId ?? (byte)AvailableApiPushTemplateType.Generic);
            _pushApiEndpointBitFlags = data.PushApiEndpointBitFlags ?? 0;
            Url = data.Url;
            _templateId = data.TemplateId;
            _formatType = (AvailableApiPostFormatType)(data.FormatTypeId ?? 0);
            _pushApiAlertGroupId = data.ApiPostUrlAlertsAlertGroupId ?? 0;
            CountPushAttemptsBeforeAlert = data.ApiPostUrlAlertsNumOfAttemptsBeforeAlert;
            _authenticationMethodType = (AvailableAuthenticationMethodType)(data.AuthenticationMethodTypeId ?? 0);
            AuthenticationUserName = data.AuthenticationUsername;
            _authenticationPassword = data.AuthenticationPassword;
            _authenticationPasswordKey = data.AuthenticationPasswordKey;
            _changeDate = data.ChangeDate;
            var httpMethodTypeId = data.HttpMethodTypeId;
            // A missing HttpMethodTypeId keeps HttpMethod null. Otherwise the value is widened to
            // int and cast to WinHttpMethod.
            _httpMethod = httpMethodTypeId.HasValue ? (WinHttpMethod)(int)httpMethodTypeId.GetValueOrDefault() : (WinHttpMethod?)null;
            ProtocolType = (AvailablePushApiEndpointProtocolType)data.ProtocolTypeId;
        }

        #endregion

        #region Methods ...

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, letting
        /// callers get parameters for a given record version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, FeederPushApiEndpoint.CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Valid when the id is positive and, for an active endpoint, a URL is set and ChangeDate
        /// is not DateTime.MinValue. Example: id 7, inactive, no URL gives true; id 7, active, URL
        /// set but ChangeDate never assigned gives false. A cleared instance is active with id 0,
        /// so it fails.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id && (!_isActive || (!string.IsNullOrEmpty(_url) && !_changeDate.Equals(DateTime.MinValue)));
        }

        /// <summary>
        /// Returns a new instance built by the copy constructor, with that constructor's sharing of
        /// the password arrays and duplication of certificates and headers.
        /// </summary>
        public object Clone()
        {
            return new FeederPushApiEndpoint(this);
        }
        #region BaseVersionedData members

        /// <summary>
        /// Adds one entry per field under the short JSON keys, and Read reads the same keys. Enums
        /// are passed here as long but read back as byte in Read, so enum values must fit in a byte
        /// to round-trip.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var json = new JsonSerializationBuilder(writer);
            json.AddEntry(JsonKeyPushApiAlertGroupId, _pushApiAlertGroupId, 0)
                .AddEntry(JsonKeyCountAttemptsBeforeAlert, _countPushAttemptsBeforeAlert, (byte)0)
                .AddEntry(JsonKeyAuthenticationMethodType, (long)_authenticationMethodType, 0L)
                .AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword)
                .AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey)
                .AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName)
                .AddEntry(JsonKeyCertificateAuthorityData, CertificateAuthorityData)
                .AddEntry(JsonKeyCertificateData, (byte[])CertificateData)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyDivisionId, _divisionId, 0)
                .AddEntry(JsonKeyEndpointType, (long)_endpointType, 0L)
                .AddEntry(JsonKeyFormatType, (long)_formatType, 0L)
                .AddEntry(JsonKeyHttpMethod, (byte?)_httpMethod)
                .AddEntry(JsonKeyId, _id, 0)
                .AddEntry(JsonKeyIsActive, _isActive, false)
                .AddEntry(JsonKeyListRequestHeaders, _listRequestHeaders)
                .AddEntry(JsonKeyProtocolType, (byte)_protocolType)
                .AddEntry(JsonKeyPushApiEndpointBitFlags, _pushApiEndpointBitFlags, 0)
                .AddEntry(JsonKeyTemplateId, _templateId)
                .AddEntry(JsonKeyUrl, _url);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The cache is reset first because the encrypted bytes are replaced below. Missing
            // numeric keys fall back to the defaults given, and ProtocolType goes through its
            // setter, so unknown values become Http.
            var json = new JsonDeserializer(reader);
            _authenticationPasswordDecrypted = null;
            _pushApiAlertGroupId = json.GetInt(JsonKeyPushApiAlertGroupId, 0);
            _countPushAttemptsBeforeAlert = json.GetByte(JsonKeyCountAttemptsBeforeAlert, 0);
            _authenticationMethodType = (AvailableAuthenticationMethodType)json.GetByte(JsonKeyAuthenticationMethodType, 0);
            _authenticationPassword = json.GetBinary(JsonKeyAuthenticationPassword);
            _authenticationPasswordKey = json.GetBinary(JsonKeyAuthenticationPasswordKey);
            _authenticationUserName = json.GetString(JsonKeyAuthenticationUserName);
            CertificateAuthorityData = json.GetBinary(JsonKeyCertificateAuthorityData);
            CertificateData = json.GetBinary(JsonKeyCertificateData);
            _changeDate = json.GetDateTime(JsonKeyChangeDate);
            _divisionId = json.GetInt(JsonKeyDivisionId, 0);
            _endpointType = (AvailableApiPushTemplateType)json.GetByte(JsonKeyEndpointType, 0);
            _formatType = (AvailableApiPostFormatType)json.GetByte(JsonKeyFormatType, 0);
            _httpMethod = (WinHttpMethod?)json.GetByteNullable(JsonKeyHttpMethod);
            _id = json.GetInt(JsonKeyId, 0);
            _isActive = json.GetBool(JsonKeyIsActive, false);
            // Fills the header list through its out parameter.
            json.GetListWithObjects(JsonKeyListRequestHeaders, out _listRequestHeaders);
            ProtocolType = (AvailablePushApiEndpointProtocolType)json.GetByte(JsonKeyProtocolType, 0);
            _pushApiEndpointBitFlags = json.GetInt(JsonKeyPushApiEndpointBitFlags, 0);
            _templateId = json.GetIntNullable(JsonKeyTemplateId);
            _url = json.GetString(JsonKeyUrl);
        }

        /// <summary>
        /// Writes this instance to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The base writes the version first, so the version check below uses the same value a
            // reader will see before it chooses a layout.
            base.Write(writer);// writes Version and VersionMinRead

            var version = Version;
            // Records above version 3 are written as BSON and return early. The fixed layout below
            // and its end-of-record marker are used only for versions 1 to 3.
            if (3 < version)
            {
                JsonObject.WriteBson(this, writer, capacityHint: 4);
                return;
            }

            // Version >= 1 <= 3.
            writer.Write(_id);
            // The order of these writes is the record format. Read(BinaryReader) reads the same
            // fields in the same order, so any change must be made in both methods.
            writer.Write(_divisionId);
            writer.Write(_isActive);

            writer.Write((byte)_endpointType);

            // single, batch, custom template
            writer.Write((byte)_formatType);
            BinaryFileUtility.WriteNullable(writer, _templateId);

            BinaryFileUtility.WriteVarString2(writer, _url);

            // Authentication credentials.
            writer.Write((byte)_authenticationMethodType);
            BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPassword);
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPasswordKey);
            BinaryFileUtility.WriteCollection1(writer, _listRequestHeaders);

            BinaryFileUtility.WriteDateTime(writer, _changeDate);

            // Version 5.0.89 added Version 2.
            if (1 < version)
            {
                // Version 2 and 3 records carry the attempt count, and only version 3 adds the
                // alert group id. Example: a version 2 record writes the count byte but no group
                // id.
                writer.Write(_countPushAttemptsBeforeAlert);

                // Version 5.0.97 added Version 3.
                if (2 < version)
                {
                    writer.Write(_pushApiAlertGroupId);
                }
            }

            // Closes the record so that ReadEndOfRecord in the binary reader finds its marker.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads into this instance from the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);// reads Version and VersionMinRead
            // Cleared before reading so that a plain-text password decrypted from the previous
            // contents is not returned after the encrypted bytes change.
            _authenticationPasswordDecrypted = null;

            var version = Version;
            // Mirrors Write: records above version 3 are read as BSON and return early.
            if (3 < version)
            {
                JsonObject.ReadBson(this, reader);
                return;
            }

            // Version >= 1 <= 3.
            // some fields did not exist.
            CertificateData = null;
            // The fixed layouts carry no attempt count, alert group, HTTP method, protocol or
            // flags, so these are reset instead of being left from the previous contents. The
            // version checks below then restore the count and group id when the record has them.
            _countPushAttemptsBeforeAlert = 0;
            _pushApiAlertGroupId = 0;
            _httpMethod = null;
            _protocolType = AvailablePushApiEndpointProtocolType.Http;
            _pushApiEndpointBitFlags = 0;

            // These reads must follow the exact order of Write(BinaryWriter).
            _id = reader.ReadInt32();
            _divisionId = reader.ReadInt32();
            _isActive = reader.ReadBoolean();

            _endpointType = (AvailableApiPushTemplateType)reader.ReadByte();

            // single, batch, custom template
            _formatType = (AvailableApiPostFormatType)reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _templateId);

            BinaryFileUtility.ReadVarString2(reader, ref _url);

            // Authentication credentials.
            _authenticationMethodType = (AvailableAuthenticationMethodType)reader.ReadByte();
            BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
            BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPassword);
            BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPasswordKey);
            BinaryFileUtility.ReadList1(reader, ref _listRequestHeaders);

            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            // Version 5.0.89 added Version 2.
            if (1 < version)
            {
                // Version 2 adds the count, which is assigned without the setter's limit check.
                // Version 3 adds the alert group id.
                _countPushAttemptsBeforeAlert = reader.ReadByte();

                // Version 5.0.97 added Version 3.
                if (2 < version)
                {
                    _pushApiAlertGroupId = reader.ReadInt32();
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion

        /// <summary>
        /// Returns a table start and a header row. The columns follow the order of the cells
        /// written by GetMonitorContentPivoted, so the two lists must change together.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            htmlWriter.Table().Tr()
                .Th("Version")
                .Th("ID")
                .Th("Division-ID")
                .Th("Is-Active?")
                .Th("Endpoint<br/>Type")
                .Th("Format<br/>Type")
                .Th("Protocol<br/>Type")
                .Th("Http-Method")
                .Th("Template-ID")
                .Th("URL")
                .Th("Count-Attempts<br/>Before-Alert")
                .Th("Push-API<br/>Alert-Group-Id")
                .Th("Authentication<br/>Type")
                .Th("Authentication<br/>User-Name")
                .Th("Authentication<br/>Password<br/>Encrypted")
                .Th("Authentication<br/>Password<br/>Key")
                .Th("Request<br/>Header-Overrides")
                .Th("Push-API-Endpoint<br/>Bit-Flags")
                .Th("Create<br/>Date")
                .Th("Certificate Authority<br/>Data (bytes)")
                .Th("Certificate<br/>Data (bytes)")
                .TrEnd();

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Builds one key/value row per field. Optional fields are left out when unset: HTTP
        /// method, template, a None auth type, credentials, headers and certificates. Credentials
        /// appear only as ****.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            htmlWriter.TableKeyValueRecord("Version", Version);
            htmlWriter.TableKeyValueRecord("ID", _id);
            // Links the division through FeederDivisionJob when its instance exists, and otherwise
            // through ReportFeederDivisionJob.
            htmlWriter.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId));
            htmlWriter.TableKeyValueRecord("Is-Active?", _isActive);
            htmlWriter.TableKeyValueRecord("Endpoint-Type", _endpointType);
            htmlWriter.TableKeyValueRecord("Format-Type", _formatType);
            htmlWriter.TableKeyValueRecord("Protocol-Type", _protocolType);
            if (_httpMethod != null)
            {
                htmlWriter.TableKeyValueRecord("Http-Method", _httpMethod);
            }

            if (_templateId != null)
            {
                htmlWriter.TableKeyValueRecord("Template-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederApiPushTemplateJob.Instance, _templateId.Value));
            }

            htmlWriter.TableKeyValueRecord("URL", _url);
            htmlWriter.TableKeyValueRecord("Count-Attempts-Before-Alert", _countPushAttemptsBeforeAlert);
            // An alert group id of 0 or less renders as a blank cell instead of a link.
            htmlWriter.TableKeyValueRecord("Push-API-Alert-Group-ID",
                0 < _pushApiAlertGroupId ? MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _pushApiAlertGroupId) : "&nbsp;");
            if (_authenticationMethodType != AvailableAuthenticationMethodType.None)
            {
                htmlWriter.TableKeyValueRecord("Authentication-Type", _authenticationMethodType);
            }

            if (_authenticationUserName != null)
            {
                htmlWriter.TableKeyValueRecord("Authentication-Username", "****");
            }

            if (_authenticationPassword != null)
            {
                htmlWriter.TableKeyValueRecord("Authentication-Password-Encrypted", "****");
            }

            if (_authenticationPasswordKey != null)
            {
                htmlWriter.TableKeyValueRecord("Authentication-Password-Key", "****");
            }


            var countHeader = _listRequestHeaders == null ? 0 : _listRequestHeaders.Count;
            if (0 < countHeader)
            {
                // Header rows are rendered by the shared monitor helper and labelled with their
                // count, e.g. Request-Headers (2).
                htmlWriter.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Request-Headers ({0})", countHeader),
                    MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRequestHeaders));
            }

            // Renders the flags by name through EnumerationUtility instead of as the raw number.
            htmlWriter.TableKeyValueRecord("Push-API-Endpoint-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailablePushApiEndpointFlags>(_pushApiEndpointBitFlags));

            // Printed in full ISO form under a UTC label; the value is printed as stored.
            htmlWriter.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.FullTimeIso));

            if (CertificateAuthorityData != null)
            {
                htmlWriter.TableKeyValueRecord("Certificate-Authority-Data (bytes)", CertificateAuthorityData.Length);
            }

            if (CertificateData != null)
            {
                htmlWriter.TableKeyValueRecord("Certificate-Data (bytes)", CertificateData.Length);
            }

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Writes one table row whose cells match GetMonitorHeaderPivoted column for column. Unlike
        /// GetMonitorContent, unset fields still get a cell holding &amp;nbsp;, so rows stay
        /// aligned.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            htmlWriter.Tr()
                .Td(Version, "right")
                .Td(_id, "right")
                .Td(MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId), "right")
                .Td(_isActive)
                .Td(_endpointType)
                .Td(_formatType)
                .Td(_protocolType)
                .Td(_httpMethod)
                .Td(_templateId == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorAnchor(FeederApiPushTemplateJob.Instance, _templateId.Value), "right")
                .Td(_url)
                .Td(_countPushAttemptsBeforeAlert)
                .Td(_pushApiAlertGroupId)
                .Td(_authenticationMethodType)
                .Td(_authenticationUserName == null ? "&nbsp;" : "****")
                .Td(_authenticationPassword == null ? "&nbsp;" : "****")
                .Td(_authenticationPasswordKey == null ? "&nbsp;" : "****")
                .Td(_listRequestHeaders == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRequestHeaders))
                .Td(EnumerationUtility.GetBitFlagsString<AvailablePushApiEndpointFlags>(_pushApiEndpointBitFlags))
                .Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.FullTimeIso))
                .Td(CertificateAuthorityData == null ? "&nbsp;" : CertificateAuthorityData.Length.ToString())
                .Td(CertificateData == null ? "&nbsp;" : CertificateData.Length.ToString());

            return htmlWriter.ToString();
        }

        public bool Equals(FeederPushApiEndpoint other)
        {
            // Compares every field and then, when the header counts agree, each pair of headers in
            // order. Certificates and password arrays go through ObjectUtility.Equals, and
            // HttpMethod is compared as a nullable byte.
            var result = base.Equals(other)
                       && _id.Equals(other._id)
                       && _divisionId.Equals(other._divisionId)
                       && _isActive.Equals(other._isActive)
                       && _formatType.Equals(other._formatType)
                       && ObjectUtility.Equals((byte?)_httpMethod, (byte?)other._httpMethod)
                       && _endpointType.Equals(other._endpointType)
                       && _changeDate.Equals(other._changeDate)
                       && ObjectUtility.Equals(_templateId, other._templateId)
                       && _countPushAttemptsBeforeAlert.Equals(other._countPushAttemptsBeforeAlert)
                       && _pushApiAlertGroupId.Equals(other._pushApiAlertGroupId)
                       && _authenticationMethodType.Equals(other._authenticationMethodType)
                       && ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword)
                       && ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey)
                       && string.Equals(_authenticationUserName, other._authenticationUserName)
                       && _pushApiEndpointBitFlags.Equals(other._pushApiEndpointBitFlags)
                       && string.Equals(_url, other._url)
                       && _protocolType.Equals(other._protocolType)
                       && CountRequestHeaders.Equals(other.CountRequestHeaders)
                       && ObjectUtility.Equals(CertificateAuthorityData, other.CertificateAuthorityData)
                       && ObjectUtility.Equals(CertificateData, other.CertificateData);

            // The loop indexes the other list with this count. It runs only when result already
            // holds, and result requires equal CountRequestHeaders, so both lists have c entries.
            // Null and empty lists both count as 0 and skip the loop.
            var c = CountRequestHeaders;
            if (result && 0 < c)
            {
                for (var i = 0; i < c; i++)
                {
                    result = _listRequestHeaders[i].Equals(other._listRequestHeaders[i]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Fills the instance for the record version that is drawn first. Clear runs first, so
            // fields a lower version does not set keep their defaults. Each nested version check
            // adds the fields that version introduced, matching the levels in Write and Read for
            // versions 2 and 3.
            Clear();

            // The version is drawn before anything that depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _endpointType = (AvailableApiPushTemplateType)RandomizeUtility.RandomByte(parameters, RandomizeEndpointType);
            _formatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizeFormatType);
            _pushApiEndpointBitFlags = 0;
            Url = "http://" + RandomizeUtility.RandomString(parameters, RandomizeUrl) + ".com/";
            _templateId = RandomizeUtility.RandomInt(parameters, RandomizeTemplateId);

            _authenticationMethodType = (AvailableAuthenticationMethodType)RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodType);
            // Credentials are generated only for a non-None method. The random password is
            // encrypted and its key is returned through the out argument, so the stored bytes and
            // key come from one call.
            if (_authenticationMethodType != AvailableAuthenticationMethodType.None)
            {
                var value = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);
                _authenticationPassword = SyntheticNodeTest.EncryptSymmetricRinjdael.Encrypt(value, out _authenticationPasswordKey);
                AuthenticationUserName = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUserName);
            }

            _templateId = RandomizeUtility.RandomInt(parameters, RandomizeTemplateId);
            // Template draws of 0 or less, which the parameter includes, mean no template.
            if (_templateId.Value <= 0)
            {
                _templateId = null;
            }

            // Draws the header count first, then lets RandomizeUtility fill the list with that
            // many entries.
            RandomizeUtility.RandomizeList(ref _listRequestHeaders, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRequestHeaders));

            // Reset before the version branches, so versions below 6 end with no HTTP method.
            _httpMethod = null;

            // version lets us select different fields to initialize randomly ...
            if (1 < version)
            {
                CountPushAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeCountPushAttemptsBeforeAlert);

                if (2 < version)
                {
                    _pushApiAlertGroupId = RandomizeUtility.RandomInt(parameters, RandomizePushApiAlertGroupId);

                    if (4 < version)
                    {
                        _pushApiEndpointBitFlags = RandomizeUtility.RandomInt(parameters, RandomizePushApiEndpointBitFlags);

                        if (5 < version)
                        {
                            var randomSByte = RandomizeUtility.RandomSByte(parameters, RandomizeHttpMethod);
                            // A negative draw leaves _httpMethod null.
                            if (0 <= randomSByte)
                            {
                                _httpMethod = (WinHttpMethod)randomSByte;
                            }

                            if (6 < version)
                            {
                                // Set through the property, so a drawn value outside the enum
                                // becomes Http.
                                ProtocolType = (AvailablePushApiEndpointProtocolType)RandomizeUtility.RandomByte(parameters, RandomizeProtocolType);
                                if (7 < version)
                                {
                                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCertificateData))
                                    {
                                        // The certificate bytes are the UTF-8 encoding of a random
                                        // English string, not real certificate data.
                                        CertificateData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeCertificateData));
                                    }

                                    if (8 < version)
                                    {
                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeCertificateAuthorityData))
                                        {
                                            CertificateAuthorityData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizeCertificateAuthorityData));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <returns>true if all flags specified are present.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasPushApiEndpointFlag(AvailablePushApiEndpointFlags flag)
        {
            // Masks the stored flags with flag and tests for a positive result. Example: stored
            // flags 6 (binary 110) with flag 4 give 4, so true; with flag 1 they give 0, so false.
            return 0 < (_pushApiEndpointBitFlags & (int)flag);
        }

        /// <summary>
        /// Returns the headers associated with this endpoint concatenated, or null if there are none.
        /// </summary>
        public string GetRequestHeaders()
        {
            // Each header adds its own string in list order. Nothing is inserted between them
            // here, so any separators must come from GetHeaderString.
            var count = _listRequestHeaders == null ? 0 : _listRequestHeaders.Count;
            if (count == 0)
            {
                return null;
            }

            var sb = new StringBuilder(1024);

            for (var i = 0; i < count; i++)
            {
                sb.Append(_listRequestHeaders[i].GetHeaderString());
            }

            return sb.ToString();
        }

        public void Clear()
        {
            // Resets every field to the state Randomize starts from: active, Generic endpoint,
            // OneAlertPerPostJson format, Http protocol, ChangeDate at DateTime.MinValue, and no
            // credentials, certificates, headers, URL or template. Version is not touched here.
            _pushApiAlertGroupId = 0;
            _countPushAttemptsBeforeAlert = 0;
            _authenticationMethodType = AvailableAuthenticationMethodType.None;
            _authenticationPassword = null;
            _authenticationPasswordKey = null;
            _authenticationPasswordDecrypted = null;
            _authenticationUserName = null;
            CertificateAuthorityData = null;
            CertificateData = null;
            _changeDate = DateTime.MinValue;
            _divisionId = 0;
            _endpointType = AvailableApiPushTemplateType.Generic;
            _formatType = AvailableApiPostFormatType.OneAlertPerPostJson;
            _httpMethod = null;
            _isActive = true;
            _id = 0;
            _listRequestHeaders = null;
            _protocolType = AvailablePushApiEndpointProtocolType.Http;
            _pushApiEndpointBitFlags = 0;
            _url = null;
            _templateId = null;
        }

        /// <returns>true if added; false if the header is null or the maximum number of allowed headers has been reached.</returns>
        public bool AddRequestHeader(FeederAssociatedRequestHeaderFlyweight requestHeader)
        {
            // A null header is rejected before the list is created, so a failed add leaves a null
            // list null.
            if (requestHeader == null)
            {
                return false;
            }

            if (_listRequestHeaders == null)
            {
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
            }

            // Caps the list at byte.MaxValue (255) entries. With 254 present the header is added;
            // with 255 it is refused and false is returned.
            var result = byte.MaxValue > _listRequestHeaders.Count;
            if (result)
            {
                _listRequestHeaders.Add(requestHeader);
            }

            return result;
        }

        #endregion

        #region Private methods ...

        /// <summary>
        /// Returns null when either array is missing. Any exception from DecryptString is caught
        /// and the method returns null as well, so reading AuthenticationPasswordDecrypted does not
        /// throw for bad bytes.
        /// </summary>
        private string DecryptPassword()
        {
            string result = null;
            if (_authenticationPassword != null && _authenticationPasswordKey != null)
            {
                try
                {
                    result = EncryptSymmetricRinjdael.DecryptString(_authenticationPassword, _authenticationPasswordKey);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Sets or clears the given bits without changing the others. Example: flags 3 (binary 011)
        /// with flags 2 and value false gives 3 &amp; ~2 = 1.
        /// </summary>
        private void SetPushApiEndpointFlag(AvailablePushApiEndpointFlags flags, bool value)
        {
            if (value)
            {
                _pushApiEndpointBitFlags |= (int)flags;
            }
            else
            {
                _pushApiEndpointBitFlags &= ~(int)flags;
            }
        }
#endregion

    }
}
