/*
 * Holds one feeder test's configuration as a serializable data object. Only members marked
 * [DataMember] join data-contract serialization. Setters that take outside text or bytes pass
 * through ConfigParameter.SetMember, with a length limit and a FeederTest-prefixed key. Numeric
 * setters with bounds go through Limits.Validate helpers. Navigation objects such as client,
 * division and product have non-public setters and are not serialized. The mini HAR log is built
 * lazily, under a lock, from the raw MiniHarGzip bytes; once built it is cached and the same
 * instance is returned to every caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [Serializable]
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight,
        MivoRia.Common.Interfaces.Core.IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip,
        IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        public const byte CurrentVersionValueFull = 41;
        public const long RunMinuteBitFlagsEvery5MinuteCompliment = 1115730488329206750L;

        /// <summary>
        /// Private prefix for every Randomize key below; constant concatenation builds them at
        /// compile time, so RandomizeUrlKey is "FeederTest.Url".
        /// </summary>
        private const string ClassName = "FeederTest";

        /// <summary>
        /// Each Randomize key is passed as the key argument to ConfigParameter.SetMember by the
        /// matching setter, as AdditionalConfigurationData and PingOverride show below.
        /// </summary>
        public const string RandomizeVersionFullKey = ClassName + ".Version";

        public const string RandomizeAdditionalConfigurationDataKey = ClassName + ".AdditionalConfigurationData";
        public const string RandomizeApiPostUrlRealTimeKey = ClassName + "..ApiPostUrlRealTime";
        public const string RandomizeApiPostUrlRealTimeFormatTypeKey = ClassName + "..ApiPostUrlRealTimeFormatType";
        public const string RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlertKey = ClassName + "..ApiPostUrlRealTimeNumOfAttemptsBeforeAlert";
        public const string RandomizeApiPushTemplateAlertsIdKey = ClassName + "..ApiPushTemplateAlertsId";
        public const string RandomizeApplicationVersionIdKey = ClassName + ".ApplicationVersionId";
        public const string RandomizeApplicationVersionTypeKey = ClassName + ".ApplicationVersionType";
        public const string RandomizeAuthenticationIdsKey = ClassName + ".AuthenticationIds";
        public const string RandomizeAuthenticationMethodTypeIdKey = ClassName + ".AuthenticationMethodTypeId";
        public const string RandomizeAuthenticationPasswordKey = ClassName + ".AuthenticationPassword";
        public const string RandomizeAuthenticationUserNameKey = ClassName + ".AuthenticationUserName";
        public const string RandomizeCaptureSnapshotFilmStripFreqKey = ClassName + ".CaptureSnapshotFilmStripFreq";
        public const string RandomizeCertificateDataKey = ClassName + ".CertificateData";
        public const string RandomizeCertificateIsActiveKey = ClassName + ".CertificateIsActive";
        public const string RandomizeCertificateThumbprintKey = ClassName + ".CertificateThumbprint";
        public const string RandomizeContinuousFrequencyMSecKey = ClassName + ".ContinuousFrequencyMSec";
        public const string RandomizeCountAuthenticationsKey = ClassName + ".CountAuthentications";
        public const string RandomizeCountCustomTestDataElementIdsKey = ClassName + ".CountCustomTestDataElementIds";
        public const string RandomizeCountProxyConfigIdsKey = ClassName + ".CountProxyConfigIds";
        public const string RandomizeCountRequestHeadersKey = ClassName + ".CountRequestHeaders";
        public const string RandomizeCountSyntheticLocationGroupIdsKey = ClassName + ".CountSyntheticLocationGroupIds";
        public const string RandomizeCountSyntheticLocationIdsKey = ClassName + ".CountSyntheticLocationIds";
        public const string RandomizeCountTargetedPopulationIdsKey = ClassName + ".CountTargetedPopulationIds";
        public const string RandomizeCrossLevelTestBitFlagsKey = ClassName + ".CrossLevelTestBitFlags";
        public const string RandomizeCustomTestDataElementIdsKey = ClassName + ".CustomTestDataElementIds";
        public const string RandomizeDataWebhookPushApiEndpointIdKey = ClassName + ".DataWebhookPushApiEndpointId";
        public const string RandomizeDisplayTestTypeKey = ClassName + ".DisplayTestType";
        public const string RandomizeDnsQueryAttemptsKey = ClassName + ".DnsQueryAttempts";
        public const string RandomizeDnsQueryTimeoutKey = ClassName + ".DnsQueryTimeout";
        public const string RandomizeDnsQueryTypeIdKey = ClassName + ".DnsQueryTypeId";
        public const string RandomizeDscpValueKey = ClassName + ".DscpValue";
        public const string RandomizeEcnValueKey = ClassName + ".EcnValue";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = ClassName + ".EmulatedPlusUserAgentTypeId";
        public const string RandomizeEndTimeKey = ClassName + ".EndTime";
        public const string RandomizeFileReferenceIdKey = ClassName + ".FileReferenceId";
        public const string RandomizeFtpTestBitFlagsKey = ClassName + ".FtpTestBitFlags";
        public const string RandomizeFtpTestUploadFileSizeKey = ClassName + ".FtpTestUploadFileSize";
        public const string RandomizeHasCertificateDataKey = ClassName + ".HasCertificateData";
        public const string RandomizeHasDataWebhookPushApiEndpointIdKey = ClassName + ".HasDataWebhookPushApiEndpointId";
        public const string RandomizeHasDnsQueryAttemptsKey = ClassName + ".HasDnsQueryAttempts";
        public const string RandomizeHasDnsQueryTimeoutKey = ClassName + ".HasDnsQueryTimeout";
        public const string RandomizeHasDscpValueKey = ClassName + ".HasDscpValue";
        public const string RandomizeHasEcnValueKey = ClassName + ".HasEcnValue";
        public const string RandomizeHasFileReferenceIdKey = ClassName + ".HasFileReferenceId";
        public const string RandomizeHasPingOverrideKey = ClassName + ".HasPingOverride";
        public const string RandomizeHeightKey = ClassName + ".Height";
        public const string RandomizeHttpMethodTypeIdKey = ClassName + ".HttpMethodTypeId";
        public const string RandomizeHttpSettingsIdKey = ClassName + ".HttpSettingsId";
        public const string RandomizeIsDataWebhookEnabledKey = ClassName + ".IsDataWebhookEnabled";
        public const string RandomizeIsSelfZonePatternInRegexFormatKey = ClassName + ".IsSelfZonePatternInRegexFormatKey";
        public const string RandomizeLastHopProbeCountKey = ClassName + ".LastHopProbeCount";
        public const string RandomizeMaintenanceScheduleIdKey = ClassName + ".MaintenanceScheduleId";
        public const string RandomizeMaxStepRuntimeSecOverrideKey = ClassName + ".MaxStepRuntimeSecOverride";
        public const string RandomizePingsPerHopKey = ClassName + ".PingsPerHop";
        public const string RandomizePingAttemptsKey = ClassName + ".PingAttempts";
        public const string RandomizePingBufferSizeKey = ClassName + ".PingBufferSize";
        public const string RandomizePingOverrideKey = ClassName + ".PingOverride";
        public const string RandomizePlaybackTimeKey = ClassName + ".PlaybackTime";
        public const string RandomizePublicKeyThumbprintKey = ClassName + ".PublicKeyThumbprint";

        public const string RandomizePublishMessageKey = ClassName + ".PublishMessageKey";
        public const string RandomizePublishTopicKey = ClassName + ".PublishTopicKey";
        public const string RandomizeProxyConfigIdsKey = ClassName + ".ProxyConfigIds";
        public const string RandomizeRealUserUrlKey = ClassName + ".RealUserUrl";
        public const string RandomizeRequestPostDataKey = ClassName + ".RequestPostData";
        public const string RandomizeRequestPostDataFormatTypeKey = ClassName + ".RequestPostDataFormatType";
        public const string RandomizeRoundRobinAmountKey = ClassName + ".RoundRobinAmount";
        public const string RandomizeRoundRobinTypeKey = ClassName + ".RoundRobinType";
        public const string RandomizeRunMinuteBitFlagsKey = ClassName + ".RunMinuteBitFlags";
        public const string RandomizeSelfZoneRegexFlagsKey = ClassName + ".SelfZoneRegexFlags";
        public const string RandomizeSelfZonePatternKey = ClassName + ".SelfZonePattern";
        public const string RandomizeStartTimeKey = ClassName + ".StartTime";
        public const string RandomizeSubscribeTopicKey = ClassName + ".SubscribeTopicKey";
        public const string RandomizeSyntheticLocationGroupIdsKey = ClassName + ".SyntheticLocationGroupIds";
        public const string RandomizeSyntheticLocationIdsKey = ClassName + ".SyntheticLocationIds";
        public const string RandomizeTargetedPopulationIdsKey = ClassName + ".TargetedPopulationIds";
        public const string RandomizeTestBitFlagsKey = ClassName + ".TestBitFlags";
        public const string RandomizeTestScheduleIdKey = ClassName + ".TestScheduleId";
        public const string RandomizeTestTypeIdKey = ClassName + ".TestTypeId";
        public const string RandomizeThresholdForContinuousFailingHopsKey = ClassName + ".ThresholdForContinuousFailingHops";
        public const string RandomizeTestVersionKey = ClassName + ".Version";
        public const string RandomizeUrlKey = ClassName + ".Url";
        public const string RandomizeUtilizeCustomTestDataSettingTypeIdKey = ClassName + ".UtilizeCustomTestDataSettingTypeId";
        public const string RandomizeUtilizeAdvancedSettingTypeIdKey = ClassName + ".UtilizeAdvancedSettingTypeId";
        public const string RandomizeUtilizeRequestSettingTypeIdKey = ClassName + ".UtilizeRequestSettingTypeId";
        public const string RandomizeUtilizeScheduleSettingTypeIdKey = ClassName + ".UtilizeScheduleSettingTypeId";
        public const string RandomizeWaitForNoRequestOverrideKey = ClassName + ".WaitForNoRequestOverride";
        public const string RandomizeWidthKey = ClassName + ".Width";
        public const string RandomizeListBulkUrlKey = ClassName + ".ListBulkUrl";
        public const string RandomizeCountBulkUrlsKey = ClassName + ".CountBulkUrls";
        public const string RandomizeApiTransactionScriptTypeKey = ClassName + ".ApiTransactionScriptType";
        /// <summary>
        /// These public bounds are not read by the MaxStepRuntimeSecOverride setter, which
        /// validates through MaxStepRuntimeSecOverrideLimits instead; keep both in step if either
        /// changes.
        /// </summary>
        public const int MaxStepRuntimeSecOverrideMin = 0;
        public const int MaxStepRuntimeSecOverrideMax = 300;

        /// <summary>
        /// Short private key names for the test's fields; every value in this set differs from the
        /// others, so keep any new key distinct from all of them.
        /// </summary>
        private const string JsonKeyAdditionalConfigurationData = "AC";
        private const string JsonKeyApiPostUrlRealTime = "AP";
        private const string JsonKeyApiPostUrlRealTimeFormatType = "APU";
        private const string JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert = "APUR";
        private const string JsonKeyApiPushTemplateRealTimeId = "APT";
        private const string JsonKeyApiTransactionScriptType = "AST";
        private const string JsonKeyApplicationVersionId = "AVI";
        private const string JsonKeyApplicationVersionType = "AVT";
        private const string JsonKeyAuthenticationMethodTypeId = "AM";
        private const string JsonKeyAuthenticationPassword = "AUP";
        private const string JsonKeyAuthenticationPasswordKey = "APK";
        private const string JsonKeyAuthenticationUserName = "AU";
        private const string JsonKeyAuthenticationEncryptedUserName = "AEU";
        private const string JsonKeyCaptureSnapshotFilmStripFreq = "CS";
        private const string JsonKeyCertificateData = "C";
        private const string JsonKeyCertificateIsActive = "CIA";
        private const string JsonKeyCertificateThumbprint = "CT";
        private const string JsonKeyCrossLevelTestBitFlags = "CL";
        private const string JsonKeyContinuousFrequencyMSec = "CF";
        private const string JsonKeyDataWebhookPushApiEndpointId = "DWH";
        private const string JsonKeyDictionarySyntheticLocationIds = "DL";
        private const string JsonKeyDisplayTestType = "DT";
        private const string JsonKeyDnsQueryAttempts = "DQA";
        private const string JsonKeyDnsQueryTimeout = "DQT";
        private const string JsonKeyDnsQueryTypeId = "DQ";
        private const string JsonKeyDscpValue = "DS";
        private const string JsonKeyEcnValue = "EC";
        private const string JsonKeyEmulatedPlusUserAgentType = "EP";
        private const string JsonKeyEndTime = "ET";
        private const string JsonKeyFileReferenceId = "FRI";
        private const string JsonKeyFtpTestBitFlags = "FT";
        private const string JsonKeyFtpTestUploadFileSize = "F";
        private const string JsonKeyHeight = "H";
        private const string JsonKeyHttpMethodTypeId = "HM";
        private const string JsonKeyHttpSettings = "HS";
        private const string JsonKeyIsSelfZonePatternInRegexFormat = "IS";
        private const string JsonKeyLastHopProbeCount = "LH";
        private const string JsonKeyListAuthenticationIds = "LAI";
        private const string JsonKeyListBulkUrls = "BU";
        private const string JsonKeyListCustomTestDataElementIds = "LC";
        private const string JsonKeyListProxyConfigIds = "LPC";
        private const string JsonKeyListRequestHeaders = "LR";
        private const string JsonKeyListSyntheticLocationGroupIds = "LS";
        private const string JsonKeyListTargetedPopulationIds = "TP";
        private const string JsonKeyMaintenanceScheduleId = "MS";
        private const string JsonKeyMaxStepRuntimeSecOverride = "M";
        private const string JsonKeyMiniHarGzip = "MH";
        private const string JsonKeyPingsPerHop = "NI";
        private const string JsonKeyPingAttempts = "PA";
        private const string JsonKeyPingBufferSize = "PB";
        private const string JsonKeyPingOverride = "PO";
        private const string JsonKeyPlaybackTime = "PLT";
        private const string JsonKeyPublicKeyThumbprint = "PKT";
        private const string JsonKeyPublishMessage = "PM";
        private const string JsonKeyPublishTopic = "PT";
        private const string JsonKeyRealUserUrl = "RU";
        private const string JsonKeyRequestPostData = "RP";
        private const string JsonKeyRequestPostDataFormatType = "R";
        private const string JsonKeyRoundRobinAmount = "RR";
        private const string JsonKeyRoundRobinType = "RRT";
        private const string JsonKeyRunMinuteBitFlags = "RM";
        private const string JsonKeySelfZonePattern = "SZ";
        private const string JsonKeySelfZoneRegexFlags = "S";
        private const string JsonKeyStartTime = "ST";
        private const string JsonKeySubscribeTopic = "SUT";
        private const string JsonKeyTestBitFlags = "TB";
        private const string JsonKeyTestScheduleId = "TS";
        private const string JsonKeyTestTypeId = "TT";
        private const string JsonKeyTestVersion = "TV";
        private const string JsonKeyThresholdForContinuousFailingHops = "TH";
        private const string JsonKeyUrl = "U";
        private const string JsonKeyUtilizeCustomTestDataSettingTypeId = "UC";
        private const string JsonKeyUtilizeAdvancedSettingTypeId = "UAS";
        private const string JsonKeyUtilizeRequestSettingTypeId = "UR";
        private const string JsonKeyUtilizeScheduleSettingTypeId = "US";
        private const string JsonKeyVersionFull = "VF";
        private const string JsonKeyWaitForNoRequestOverride = "WF";
        private const string JsonKeyWidth = "W";

        /// <summary>
        /// Backing fields for the properties below; several hold a narrower or different type than
        /// the property exposes, and the list and dictionary fields may stay null.
        /// </summary>
        private AvailableDisplayTestType _displayTestType;
        /// <summary>
        /// Stored as a short; EmulatedPlusUserAgentTypeId casts it to and from
        /// AvailableUserAgentType on every access.
        /// </summary>
        private short _emulatedPlusUserAgentType;
        private bool _hasEncryptedUserName;
        private bool _isSelfZonePatternInRegexFormat;
        private byte _httpMethodTypeId;
        /// <summary>
        /// Raw bytes behind MiniHarGzip; MiniHarObject parses them into _miniHarLog the first time
        /// it is read.
        /// </summary>
        private byte[] _miniHarGzip;
        private DateTime _endTime;
        private int _ftpTestBitFlags;
        private int _ftpTestUploadFileSize;
        private int _maintenanceScheduleId;
        /// <summary>
        /// Null and empty lists are both reported as a count of 0 by the Count properties.
        /// </summary>
        private List<int> _listAuthenticationIds;
        private List<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;
        private List<int> _listCustomTestDataElementIds;
        private List<int> _listSyntheticLocationGroupIds;
        private List<int> _listProxyConfigIds;
        private short _captureSnapshotFilmStripFreq;
        private short _height;
        private short _maxStepRuntimeSecOverride;
        private short? _pingAttempts;
        private short? _pingBufferSize;
        /// <summary>
        /// Kept sorted by location id; the DictionarySyntheticLocationIds setter always copies into
        /// a new SortedDictionary.
        /// </summary>
        private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;
        private string _additionalConfigurationData;
        private string _pingOverride;
        private byte[] _publicKeyThumbprint;
        /// <summary>
        /// Zero means unset; DnsQueryType maps 0 to AvailableDnsQueryType.A.
        /// </summary>
        private ushort _dnsQueryTypeId;
        private string _apiPostUrlRealTime;
        private AvailableApiPostFormatType _apiPostUrlRealTimeFormatType;
        private byte _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
        private int? _apiPushTemplateRealTimeId;
        private int? _applicationVersionId;
        private AvailableApplicationVersionType? _applicationVersionType;
        /// <summary>
        /// Cache filled by MiniHarObject under _lockMiniHarLog; stays null until that getter runs
        /// with non-null _miniHarGzip.
        /// </summary>
        private MiniHarLog _miniHarLog;


        /// <summary>
        /// Serialized; the setter stores the value through SetMember with a 255 length limit rather
        /// than assigning it directly.
        /// </summary>
        [DataMember]
        public string AdditionalConfigurationData
        {
            get => _additionalConfigurationData;
            set => ConfigParameter.SetMember(ref _additionalConfigurationData, value, 255,
                                             RandomizeAdditionalConfigurationDataKey);
        }

        /// <summary>
        /// Not a data member and only settable inside the class, so it is never filled by
        /// deserialization.
        /// </summary>
        public FeederAlertGroup AlertGroupApiRealTimeSummaryObject { get; private set; }

        [DataMember]
        public string ApiPostUrlRealTime
        {
            get => _apiPostUrlRealTime;
            // Uses a 1024 length limit and the SetNullIfLengthTooLong option, so a null result
            // here makes HasApiPostUrlRealTime false.
            set => ConfigParameter.SetMember(ref _apiPostUrlRealTime, value, 1024, RandomizeApiPostUrlRealTimeKey,
                ConfigParameter.SetMemberOptions.SetNullIfLengthTooLong);
        }

        [DataMember]
        public AvailableApiPostFormatType ApiPostUrlRealTimeFormatType
        {
            get => _apiPostUrlRealTimeFormatType;
            set => _apiPostUrlRealTimeFormatType = value;
        }

        [DataMember]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        {
            get => _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            // The field holds whatever ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate
            // returns, not necessarily the value assigned.
            set => _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate(value);
        }

        [DataMember]
        public int? ApiPushTemplateRealTimeId
        {
            get => _apiPushTemplateRealTimeId;
            set => _apiPushTemplateRealTimeId = value;
        }

        /// <summary>
        /// Excluded from serialization; it must be set again after an instance is deserialized.
        /// </summary>
        [IgnoreDataMember]
        public FeederApiPushTemplate ApiPushTemplateObject { get; set; }

        [DataMember]
        public int? ApplicationVersionId
        {
            get => _applicationVersionId;
            set => _applicationVersionId = value;
        }

        [DataMember]
        public AvailableApplicationVersionType? ApplicationVersionType
        {
            get => _applicationVersionType;
            set => _applicationVersionType = value;
        }

        [DataMember]
        public short CaptureSnapshotFilmStripFreq
        {
            get => _captureSnapshotFilmStripFreq;
            set => _captureSnapshotFilmStripFreq = value;
        }

        /// <summary>
        /// No [DataMember], so it is absent from the data contract and is set only from inside this
        /// assembly.
        /// </summary>
        public FeederClient ClientObject { get; internal set; }

        /// <summary>
        /// Nullable so that null can reach the ToUse helpers below, which pick the effective
        /// frequency.
        /// </summary>
        [DataMember]
        public short? ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// Recomputed on each read from ContinuousFrequencyMSec; nothing is cached, so changing
        /// ContinuousFrequencyMSec takes effect at once.
        /// </summary>
        public short ContinuousFrequencyMSecToUse => GetContinuousFrequnencyMSecToUse(ContinuousFrequencyMSec);
        public short ContinuousFrequencyMSecToUseHeartbeat => GetContinuousFrequnencyMSecToUseHeartbeat(ContinuousFrequencyMSec);

        /// <summary>
        /// Each Count property treats a null backing collection as 0, so callers need not
        /// null-check before reading a count.
        /// </summary>
        public int CountAuthenticationIds => _listAuthenticationIds?.Count ?? 0;
        public int CountProxyConfigIds => _listProxyConfigIds?.Count ?? 0;

        public int CountCustomTestDataElementIds => _listCustomTestDataElementIds == null ? 0 : _listCustomTestDataElementIds.Count;

        public int CountRequestHeaders => _listRequestHeaders == null ? 0 : _listRequestHeaders.Count;

        public int CountSyntheticLocationGroupIds => _listSyntheticLocationGroupIds == null ? 0 : _listSyntheticLocationGroupIds.Count;

        public int CountSyntheticLocationIds => _dictionarySyntheticLocationIds == null ? 0 : _dictionarySyntheticLocationIds.Count;
        /// <summary>
        /// Reads _listBulkUrls, a field declared in another part of this partial class.
        /// </summary>
        public int CountBulkUrls => _listBulkUrls?.Count ?? 0;

        [DataMember]
        public int DataWebhookPushApiEndpointId { get; set; }

        [DataMember]
        public IDictionary<short, bool> DictionarySyntheticLocationIds
        {
            get => _dictionarySyntheticLocationIds;
            // Copies the input, so later edits to the caller's dictionary do not leak in; null
            // clears the field.
            set => _dictionarySyntheticLocationIds = value != null ? new SortedDictionary<short, bool>(value) : null;
        }

        public FeederDivision DivisionObject { get; internal set; }

        [DataMember]
        public AvailableDisplayTestType DisplayTestType
        {
            get => _displayTestType;
            set => _displayTestType = value;
        }

        [DataMember]
        public ushort DnsQueryTypeId
        {
            get => _dnsQueryTypeId;
            set => _dnsQueryTypeId = value;
        }

        public AvailableDnsQueryType DnsQueryType
        {
            // Any nonzero id is cast straight to the enum even if no named member has that value;
            // 0 falls back to A.
            get => 0 < _dnsQueryTypeId ? (AvailableDnsQueryType)_dnsQueryTypeId : AvailableDnsQueryType.A;
        }

        [DataMember]
        public AvailableUserAgentType EmulatedPlusUserAgentTypeId
        {
            // The cast keeps any short value, including ones with no named AvailableUserAgentType
            // member.
            get => (AvailableUserAgentType) _emulatedPlusUserAgentType;
            set => _emulatedPlusUserAgentType = (short) value;
        }

        [DataMember]
        public DateTime EndTime
        {
            get => _endTime;
            // ReSharper disable once UnusedMember.Global
            set => _endTime = value;
        }

        [DataMember]
        public int FtpTestBitFlags
        {
            get => _ftpTestBitFlags;
            set => _ftpTestBitFlags = value;
        }

        [DataMember]
        public int FtpTestUploadFileSize
        {
            get => _ftpTestUploadFileSize;
            set => _ftpTestUploadFileSize = value;
        }

        /// <summary>
        /// True only with a non-empty URL, and for the HarAgent format also a template id; e.g. URL
        /// set, HarAgent, template null gives false, while the same with template 3 gives true, and
        /// any other format with the URL gives true.
        /// </summary>
        public bool HasApiPostUrlRealTime => !string.IsNullOrEmpty(_apiPostUrlRealTime) &&
                                             (_apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.HarAgent ||
                                              _apiPushTemplateRealTimeId.HasValue); 

        /// <summary>
        /// An empty key array counts the same as null.
        /// </summary>
        public bool HasAuthenticationPasswordKey => _authenticationPasswordKey != null && _authenticationPasswordKey.Length > 0;

        [DataMember]
        public short Height
        {
            get => _height;
            set => _height = value;
        }

        [DataMember]
        public byte HttpMethodTypeId
        {
            get => _httpMethodTypeId;
            set => _httpMethodTypeId = value;
        }

        [DataMember]
        public byte HttpSettingsId { get; set; }

        /// <summary>
        /// Not serialized and only set within the class.
        /// </summary>
        public bool IsBgpTestIPv6 { get; private set; }
        /// <summary>
        /// Casts the raw _testTypeId byte to AvailableTestType and lets IsTestTypeBulkAny decide.
        /// </summary>
        public bool IsBulkAny => IsTestTypeBulkAny((AvailableTestType)_testTypeId);

        [DataMember]
        public bool IsSelfZonePatternInRegexFormat
        {
            get => _isSelfZonePatternInRegexFormat;
            set => _isSelfZonePatternInRegexFormat = value;
        }

        /// <summary>
        /// Compares the raw byte with the Transaction value, so an id with no named member is
        /// simply false.
        /// </summary>
        public bool IsTransactionalTest => _testTypeId == (byte)AvailableTestType.Transaction;

        /// <summary>
        /// Internal and not serialized; filled and read only inside this assembly.
        /// </summary>
        internal List<FeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems { get; set; }

        [DataMember]
        public IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
        {
            get => _listRequestHeaders;
            // The setter discards its value; the list can be changed only through the backing
            // field, and the getter may return null.
            set { }
        }

        [DataMember]
        public IList<int> ListCustomTestDataElementIds
        {
            get => _listCustomTestDataElementIds;
            // Same pattern as ListRequestHeaders: assignments are ignored and the backing list is
            // returned as is.
            set { }
        }

        [DataMember]
        public IList<int> ListSyntheticLocationGroupIds
        {
            get => _listSyntheticLocationGroupIds;
            // Copies the input list so later edits by the caller do not change this object; null
            // clears the field.
            set => _listSyntheticLocationGroupIds = value != null ? new List<int>(value) : null;
        }

        [DataMember]
        public int MaintenanceScheduleId
        {
            get => _maintenanceScheduleId;
            set => _maintenanceScheduleId = value;
        }

        [DataMember]
        public short MaxStepRuntimeSecOverride
        {
            get => _maxStepRuntimeSecOverride;
            // The stored value is whatever MaxStepRuntimeSecOverrideLimits.Validate returns for
            // the input.
            set => _maxStepRuntimeSecOverride = MaxStepRuntimeSecOverrideLimits.Validate(value);
        }

        public MiniHarLog MiniHarObject
        {
            // Returns null only when both the cache and _miniHarGzip are null; otherwise it
            // returns the same cached MiniHarLog on every call.
            get
            {
                MiniHarLog result = null;
                // The lock makes concurrent first readers build the log once and see the same
                // instance.
                lock (_lockMiniHarLog)
                {
                    // Parsing happens only on the first read with bytes present; later changes to
                    // MiniHarGzip do not rebuild an already cached log.
                    if (_miniHarLog == null && _miniHarGzip != null)
                    {
                        JsonObject miniHarJson = null;
                        try
                        {
                            // The stored bytes are read directly as UTF-8 JSON text in this
                            // getter.
                            var jsonMiniHar = System.Text.Encoding.UTF8.GetString(_miniHarGzip);
                            miniHarJson = new JsonObject();
                            miniHarJson.Parse(jsonMiniHar, JsonObject.StringType.IgnoreWhenNotAlone, false);
                        }
                        catch (Exception)
                        {
                            // ignored
                            miniHarJson = null;
                        }

                        // A log is created and cached even when parsing failed, so callers then
                        // get an empty log, not null, and parsing is not retried.
                        _miniHarLog = new MiniHarLog();

                        if (miniHarJson != null)
                        {
                            try
                            {
                                // Any exception from ReadCompressed is swallowed; the cached log
                                // keeps whatever state that call left it in.
                                _miniHarLog.ReadCompressed(miniHarJson);
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }

                    result = _miniHarLog;
                }

                return result;
            }
        }

        /// <summary>
        /// Kept out of data-contract serialization; MiniHarObject is built from these bytes.
        /// </summary>
        [IgnoreDataMember]
        public byte[] MiniHarGzip
        {
            get => _miniHarGzip;
            set => _miniHarGzip = value;
        }

        /// <summary>
        /// Null means no attempt count was given for this test.
        /// </summary>
        [DataMember]
        public short? PingAttempts
        {
            get => _pingAttempts;
            set => _pingAttempts = value;
        }

        [DataMember]
        public short? PingBufferSize
        {
            get => _pingBufferSize;
            set => _pingBufferSize = value;
        }

        [DataMember]
        public string PingOverride
        {
            get => _pingOverride;
            // Uses a 255 length limit and the SetNullIfEmpty option, so an empty string is meant
            // to be stored as null.
            set => ConfigParameter.SetMember(ref _pingOverride, value, 255, RandomizePingOverrideKey,
                                             ConfigParameter.SetMemberOptions.SetNullIfEmpty);
        }

        /// <summary>
        /// Auto-property with no backing field; null means no playback time is set.
        /// </summary>
        [DataMember]
        public byte? PlaybackTime
        {
            get;
            // ReSharper disable once UnusedMember.Global
            set;
        }

        /// <summary>
        /// Internal navigation object; not serialized and not visible outside the assembly.
        /// </summary>
        internal FeederProduct ProductObject { get; set; }
        
        public FeederPushApiEndpoint PushApiEndpointObject { get; internal set; }

        [DataMember]
        public byte[] PublicKeyThumbprint
        {
            get => _publicKeyThumbprint;
            // Goes through SetMember with ABConstants.MaxPublicKeyThumbprintLength as the limit,
            // like the string setters above.
            set => ConfigParameter.SetMember(ref _publicKeyThumbprint, value, ABConstants.MaxPublicKeyThumbprintLength,
                                             RandomizePublicKeyThumbprintKey);
        }
    }
}
