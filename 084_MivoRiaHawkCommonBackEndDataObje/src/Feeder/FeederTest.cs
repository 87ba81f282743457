/*
 * Holds one feeder test's full configuration as a data object that can be serialized with both the
 * data contract serializer and the runtime [Serializable] mechanism. Private fields back the
 * public properties. Most setters store the value as given, but several string and byte-array
 * setters go through ConfigParameter.SetMember with a length bound and a randomize key, and two
 * numeric setters pass through static integer limits first. Collection sizes are exposed as Count
 * properties that report 0 for a null list. The mini HAR arrives as raw bytes and is decoded into
 * a cached MiniHarLog under a lock the first time MiniHarObject is read.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Cryptography;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Network.Http;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Attributes;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.CaptureServer;
using MivoRia.Hawk.Common.Interfaces.DataObjects.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects.Feeder.Versioned;
using MivoRia.Hawk.Common.Interfaces.WebApi.Transactions;
using MivoRia.Hawk.Common.WebApi.Validation;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;



namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [Serializable]
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight,
                                      MivoRia.Common.Interfaces.Core.IIsActive, ITestRunSettings, IHasBulkUrls,
                                      IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations,
                                      ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        /// <summary>
        /// Backing fields for the properties below; a few hold a different type than the property
        /// that exposes them, such as _emulatedPlusUserAgentType (short) behind an
        /// AvailableUserAgentType property and _dnsQueryTypeId (ushort) behind both DnsQueryTypeId
        /// and the derived DnsQueryType.
        /// </summary>
        private MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableDisplayTestType _displayTestType;

        private MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableRoundRobinType _roundRobinType;

        private MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTextFormatType _requestPostDataFormatType;

        /// <summary>
        /// Stored as short and cast both ways by EmulatedPlusUserAgentTypeId, so any
        /// AvailableUserAgentType value kept here has to fit in a short to read back unchanged.
        /// </summary>
        private short _emulatedPlusUserAgentType;

        private bool _hasEncryptedUserName;

        private bool _isSelfZonePatternInRegexFormat;

        private byte _authenticationMethodTypeId;

        private byte _httpMethodTypeId;

        private byte _roundRobinAmount;

        /// <summary>
        /// Holds an AvailableTestType value as a byte; IsBulkAny casts it back to the enum, and
        /// IsTransactionalTest compares it with the byte form of AvailableTestType.Transaction.
        /// </summary>
        private byte _testTypeId;

        private byte _utilizeCustomTestDataSettingTypeId;

        private byte _utilizeRequestSettingTypeId;

        private byte _utilizeScheduleSettingTypeId;

        private byte[] _authenticationPassword;

        /// <summary>
        /// Paired with _authenticationPassword; HasAuthenticationPasswordKey counts a null array
        /// and a zero-length array alike as having no key.
        /// </summary>
        private byte[] _authenticationPasswordKey;

        /// <summary>
        /// Raw mini HAR bytes; MiniHarObject reads them as UTF-8 JSON text on first access and
        /// keeps the decoded result in _miniHarLog.
        /// </summary>
        private byte[] _miniHarGzip;

        private byte[] _certificateData;

        private byte[] _certificateThumbprint;

        private DateTime _endTime;

        private DateTime _startTime;

        private int _crossLevelTestBitFlags;

        /// <summary>
        /// Nullable so that an absent value stays distinct from an explicit zero; the same holds
        /// for _ecnValue and the other nullable fields.
        /// </summary>
        private byte? _dscpValue;

        private byte? _ecnValue;

        private int? _fileReferenceId;

        private int _ftpTestBitFlags;

        private int _ftpTestUploadFileSize;

        private int _maintenanceScheduleId;

        private int? _selfZoneRegexFlags;

        private long _testBitFlags;

        private int _testScheduleId;

        /// <summary>
        /// CountAuthenticationIds reads this list's size and reports 0 while it is null.
        /// </summary>
        private List<int> _listAuthenticationIds;

        private List<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;

        private byte _lastHopProbeCount;

        private List<int> _listCustomTestDataElementIds;

        private List<int> _listSyntheticLocationGroupIds;

        private List<short> _listTargetedPopulationIds;

        private List<int> _listProxyConfigIds;

        private byte _pingsPerHop;

        private long _runMinuteBitFlags;

        private short _captureSnapshotFilmStripFreq;

        private short _height;

        private short _maxStepRuntimeSecOverride;

        private byte _thresholdForContinuousFailingHops;

        private short _waitForNoRequestOverride;

        private short _width;

        private short? _pingAttempts;

        private short? _pingBufferSize;

        /// <summary>
        /// A SortedDictionary keeps the location ids in ascending key order; the
        /// DictionarySyntheticLocationIds setter builds a new instance from any non-null input
        /// instead of keeping the caller's dictionary.
        /// </summary>
        private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;

        private string _additionalConfigurationData;

        private string _authenticationUserName;

        private string _pingOverride;

        private byte[] _publicKeyThumbprint;

        private AvailableApiTransactionScriptType? _apiTransactionScriptType;

        private string _publishMessage;

        private string _publishTopic;

        private string _url;

        private string _realUserUrl;

        private string _requestPostData;

        private string _selfZonePattern;

        private string _subscribeTopic;

        /// <summary>
        /// DnsQueryType reads 0 here as AvailableDnsQueryType.Default and casts any other value
        /// straight to the enum.
        /// </summary>
        private ushort _dnsQueryTypeId;

        private string _apiPostUrlRealTime;

        private AvailableApiPostFormatType _apiPostUrlRealTimeFormatType;

        private byte _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;

        private int? _apiPushTemplateRealTimeId;

        private int? _applicationVersionId;

        private AvailableApplicationVersionType? _applicationVersionType;

        private List<string> _listBulkUrls;

        /// <summary>
        /// Lazily built cache of the decoded mini HAR; in this class it is read and written only
        /// inside the lock in MiniHarObject.
        /// </summary>
        private MiniHarLog _miniHarLog;

        /// <summary>
        /// Lock object for the lazy decode in MiniHarObject; it must be assigned before that getter
        /// runs, because a lock statement on a null reference throws ArgumentNullException.
        /// </summary>
        private object _lockMiniHarLog;

        public const byte CurrentVersionValueFull = 41;

        public const long RunMinuteBitFlagsEvery5MinuteCompliment = 1115730488329206750L;

        private const string ClassName = "FeederTest";
        /// <summary>
        /// Keys that name individual members for randomization; several are passed by the setters
        /// below to ConfigParameter.SetMember, for example RandomizeAdditionalConfigurationDataKey
        /// by AdditionalConfigurationData and RandomizePingOverrideKey by PingOverride.
        /// </summary>
        public const string RandomizeVersionFullKey = "FeederTest.Version";
        public const string RandomizeAdditionalConfigurationDataKey = "FeederTest.AdditionalConfigurationData";
        public const string RandomizeApiPostUrlRealTimeKey = "FeederTest..ApiPostUrlRealTime";
        public const string RandomizeApiPostUrlRealTimeFormatTypeKey = "FeederTest..ApiPostUrlRealTimeFormatType";
        public const string RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlertKey = "FeederTest..ApiPostUrlRealTimeNumOfAttemptsBeforeAlert";
        public const string RandomizeApiPushTemplateAlertsIdKey = "FeederTest..ApiPushTemplateAlertsId";
        public const string RandomizeApplicationVersionIdKey = "FeederTest.ApplicationVersionId";
        public const string RandomizeApplicationVersionTypeKey = "FeederTest.ApplicationVersionType";
        public const string RandomizeAuthenticationIdsKey = "FeederTest.AuthenticationIds";
        public const string RandomizeAuthenticationMethodTypeIdKey = "FeederTest.AuthenticationMethodTypeId";
        public const string RandomizeAuthenticationPasswordKey = "FeederTest.AuthenticationPassword";
        public const string RandomizeAuthenticationUserNameKey = "FeederTest.AuthenticationUserName";
        public const string RandomizeCaptureSnapshotFilmStripFreqKey = "FeederTest.CaptureSnapshotFilmStripFreq";
        public const string RandomizeCertificateDataKey = "FeederTest.CertificateData";
        public const string RandomizeCertificateIsActiveKey = "FeederTest.CertificateIsActive";
        public const string RandomizeCertificateThumbprintKey = "FeederTest.CertificateThumbprint";
        public const string RandomizeContinuousFrequencyMSecKey = "FeederTest.ContinuousFrequencyMSec";
        public const string RandomizeCountAuthenticationsKey = "FeederTest.CountAuthentications";
        public const string RandomizeCountCustomTestDataElementIdsKey = "FeederTest.CountCustomTestDataElementIds";
        public const string RandomizeCountProxyConfigIdsKey = "FeederTest.CountProxyConfigIds";
        public const string RandomizeCountRequestHeadersKey = "FeederTest.CountRequestHeaders";
        public const string RandomizeCountSyntheticLocationGroupIdsKey = "FeederTest.CountSyntheticLocationGroupIds";
        public const string RandomizeCountSyntheticLocationIdsKey = "FeederTest.CountSyntheticLocationIds";
        public const string RandomizeCountTargetedPopulationIdsKey = "FeederTest.CountTargetedPopulationIds";
        public const string RandomizeCrossLevelTestBitFlagsKey = "FeederTest.CrossLevelTestBitFlags";
        public const string RandomizeCustomTestDataElementIdsKey = "FeederTest.CustomTestDataElementIds";
        public const string RandomizeDataWebhookPushApiEndpointIdKey = "FeederTest.DataWebhookPushApiEndpointId";
        public const string RandomizeDisplayTestTypeKey = "FeederTest.DisplayTestType";
        public const string RandomizeDnsQueryAttemptsKey = "FeederTest.DnsQueryAttempts";
        public const string RandomizeDnsQueryTimeoutKey = "FeederTest.DnsQueryTimeout";
        public const string RandomizeDnsQueryTypeIdKey = "FeederTest.DnsQueryTypeId";
        public const string RandomizeDscpValueKey = "FeederTest.DscpValue";
        public const string RandomizeEcnValueKey = "FeederTest.EcnValue";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = "FeederTest.EmulatedPlusUserAgentTypeId";
        public const string RandomizeEndTimeKey = "FeederTest.EndTime";
        public const string RandomizeFileReferenceIdKey = "FeederTest.FileReferenceId";
        public const string RandomizeFtpTestBitFlagsKey = "FeederTest.FtpTestBitFlags";
        public const string RandomizeFtpTestUploadFileSizeKey = "FeederTest.FtpTestUploadFileSize";
        public const string RandomizeHasCertificateDataKey = "FeederTest.HasCertificateData";
        public const string RandomizeHasDataWebhookPushApiEndpointIdKey = "FeederTest.HasDataWebhookPushApiEndpointId";
        public const string RandomizeHasDnsQueryAttemptsKey = "FeederTest.HasDnsQueryAttempts";
        public const string RandomizeHasDnsQueryTimeoutKey = "FeederTest.HasDnsQueryTimeout";
        public const string RandomizeHasDscpValueKey = "FeederTest.HasDscpValue";
        public const string RandomizeHasEcnValueKey = "FeederTest.HasEcnValue";
        public const string RandomizeHasFileReferenceIdKey = "FeederTest.HasFileReferenceId";
        public const string RandomizeHasPingOverrideKey = "FeederTest.HasPingOverride";
        public const string RandomizeHeightKey = "FeederTest.Height";
        public const string RandomizeHttpMethodTypeIdKey = "FeederTest.HttpMethodTypeId";
        public const string RandomizeHttpSettingsIdKey = "FeederTest.HttpSettingsId";
        public const string RandomizeIsDataWebhookEnabledKey = "FeederTest.IsDataWebhookEnabled";
        public const string RandomizeIsSelfZonePatternInRegexFormatKey = "FeederTest.IsSelfZonePatternInRegexFormatKey";
        public const string RandomizeLastHopProbeCountKey = "FeederTest.LastHopProbeCount";
        public const string RandomizeMaintenanceScheduleIdKey = "FeederTest.MaintenanceScheduleId";
        public const string RandomizeMaxStepRuntimeSecOverrideKey = "FeederTest.MaxStepRuntimeSecOverride";
        public const string RandomizePingsPerHopKey = "FeederTest.PingsPerHop";
        public const string RandomizePingAttemptsKey = "FeederTest.PingAttempts";
        public const string RandomizePingBufferSizeKey = "FeederTest.PingBufferSize";
        public const string RandomizePingOverrideKey = "FeederTest.PingOverride";
        public const string RandomizePlaybackTimeKey = "FeederTest.PlaybackTime";
        public const string RandomizePublicKeyThumbprintKey = "FeederTest.PublicKeyThumbprint";
        public const string RandomizePublishMessageKey = "FeederTest.PublishMessageKey";
        public const string RandomizePublishTopicKey = "FeederTest.PublishTopicKey";
        public const string RandomizeProxyConfigIdsKey = "FeederTest.ProxyConfigIds";
        public const string RandomizeRealUserUrlKey = "FeederTest.RealUserUrl";
        public const string RandomizeRequestPostDataKey = "FeederTest.RequestPostData";
        public const string RandomizeRequestPostDataFormatTypeKey = "FeederTest.RequestPostDataFormatType";
        public const string RandomizeRoundRobinAmountKey = "FeederTest.RoundRobinAmount";
        public const string RandomizeRoundRobinTypeKey = "FeederTest.RoundRobinType";
        public const string RandomizeRunMinuteBitFlagsKey = "FeederTest.RunMinuteBitFlags";
        public const string RandomizeSelfZoneRegexFlagsKey = "FeederTest.SelfZoneRegexFlags";
        public const string RandomizeSelfZonePatternKey = "FeederTest.SelfZonePattern";
        public const string RandomizeStartTimeKey = "FeederTest.StartTime";
        public const string RandomizeSubscribeTopicKey = "FeederTest.SubscribeTopicKey";
        public const string RandomizeSyntheticLocationGroupIdsKey = "FeederTest.SyntheticLocationGroupIds";
        public const string RandomizeSyntheticLocationIdsKey = "FeederTest.SyntheticLocationIds";
        public const string RandomizeTargetedPopulationIdsKey = "FeederTest.TargetedPopulationIds";
        public const string RandomizeTestBitFlagsKey = "FeederTest.TestBitFlags";
        public const string RandomizeTestScheduleIdKey = "FeederTest.TestScheduleId";
        public const string RandomizeTestTypeIdKey = "FeederTest.TestTypeId";
        public const string RandomizeThresholdForContinuousFailingHopsKey = "FeederTest.ThresholdForContinuousFailingHops";
        public const string RandomizeTestVersionKey = "FeederTest.Version";
        public const string RandomizeUrlKey = "FeederTest.Url";
        public const string RandomizeUtilizeCustomTestDataSettingTypeIdKey = "FeederTest.UtilizeCustomTestDataSettingTypeId";
        public const string RandomizeUtilizeAdvancedSettingTypeIdKey = "FeederTest.UtilizeAdvancedSettingTypeId";
        public const string RandomizeUtilizeRequestSettingTypeIdKey = "FeederTest.UtilizeRequestSettingTypeId";
        public const string RandomizeUtilizeScheduleSettingTypeIdKey = "FeederTest.UtilizeScheduleSettingTypeId";
        public const string RandomizeWaitForNoRequestOverrideKey = "FeederTest.WaitForNoRequestOverride";
        public const string RandomizeWidthKey = "FeederTest.Width";
        public const string RandomizeListBulkUrlKey = "FeederTest.ListBulkUrl";
        public const string RandomizeCountBulkUrlsKey = "FeederTest.CountBulkUrls";
        public const string RandomizeApiTransactionScriptTypeKey = "FeederTest.ApiTransactionScriptType";

        /// <summary>
        /// Bounds 0 to 300 for the step runtime override; the setter does not read these constants
        /// itself but validates through MaxStepRuntimeSecOverrideLimits.
        /// </summary>
        public const int MaxStepRuntimeSecOverrideMin = 0;

        public const int MaxStepRuntimeSecOverrideMax = 300;

        /// <summary>
        /// Static limit objects used by the setters of ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        /// and MaxStepRuntimeSecOverride; as static readonly fields they have to be assigned by a
        /// static initializer before any instance setter calls Validate on them.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits;

        internal static readonly ConfigParameterIntegerLimits MaxStepRuntimeSecOverrideLimits;

        /// <summary>
        /// Short key names, one per member, each one to four letters long; a new key has to differ
        /// from every existing one so that two members never share an entry.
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

        [DataMember]
        public string AdditionalConfigurationData
        {
            get
            {
                return _additionalConfigurationData;
            }
            set
            {
                // Instead of a plain assignment, the value goes to ConfigParameter.SetMember
                // together with the bound 255 and this member's randomize key.
                ConfigParameter.SetMember(ref _additionalConfigurationData, value,
                                          255,
                                          RandomizeAdditionalConfigurationDataKey);
            }
        }
        
        /// <summary>
        /// Only code inside FeederTest, including its other partial parts, can set this; without
        /// [DataMember] the data contract serializer leaves it out.
        /// </summary>
        public FeederAlertGroup AlertGroupApiRealTimeSummaryObject
        {
            get;
            private set;
        }

        [DataMember]
        public string ApiPostUrlRealTime
        {
            get
            {
                return _apiPostUrlRealTime;
            }
            set
            {
                // Uses a bound of 1024 and the EmptyStringEqualsNull option; HasApiPostUrlRealTime
                // tests the field with String.IsNullOrEmpty, so it treats null and empty alike in
                // any case.
                ConfigParameter.SetMember(ref _apiPostUrlRealTime, value,
                                          1024,
                                          RandomizeApiPostUrlRealTimeKey,
                                          ConfigParameter.SetMemberOptions.EmptyStringEqualsNull);
            }
        }

        [DataMember]
        public AvailableApiPostFormatType ApiPostUrlRealTimeFormatType
        {
            get
            {
                return _apiPostUrlRealTimeFormatType;
            }
            set
            {
                _apiPostUrlRealTimeFormatType = value;
            }
        }

        [DataMember]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        {
            get
            {
                return _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            }
            set
            {
                // The field keeps whatever Validate returns, so a caller may read back a different
                // number from the one it assigned.
                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate(value);
                return;
            }
        }

        /// <summary>
        /// Only the id takes part in data contract serialization; the matching
        /// ApiPushTemplateObject is marked IgnoreDataMember, so that serializer does not carry the
        /// object across.
        /// </summary>
        [DataMember]
        public int? ApiPushTemplateRealTimeId
        {
            get
            {
                return _apiPushTemplateRealTimeId;
            }
            set
            {
                _apiPushTemplateRealTimeId = value;
            }
        }

        [IgnoreDataMember]
        public FeederApiPushTemplate ApiPushTemplateObject
        {
            get;
            set;
        }

        [DataMember]
        public int? ApplicationVersionId
        {
            get
            {
                return _applicationVersionId;
            }
            set
            {
                _applicationVersionId = value;
            }
        }

        [DataMember]
        public AvailableApplicationVersionType? ApplicationVersionType
        {
            get
            {
                return _applicationVersionType;
            }
            set
            {
                _applicationVersionType = value;
            }
        }

        [DataMember]
        public short CaptureSnapshotFilmStripFreq
        {
            get
            {
                return _captureSnapshotFilmStripFreq;
            }
            set
            {
                _captureSnapshotFilmStripFreq = value;
            }
        }
        /// <summary>
        /// Only code in the same assembly can set this link; it has no [DataMember], so it is not
        /// part of the serialized contract.
        /// </summary>
        public FeederClient ClientObject
        {
            get;
            internal set;
        }

        [DataMember]
        public short? ContinuousFrequencyMSec
        {
            get;
            set;
        }
        /// <summary>
        /// Computed on every read from the nullable ContinuousFrequencyMSec; null goes to
        /// GetContinuousFrequnencyMSecToUse unchanged, and that helper decides the short returned
        /// when no frequency is set.
        /// </summary>
        public short ContinuousFrequencyMSecToUse
        {
            get
            {
                return GetContinuousFrequnencyMSecToUse(ContinuousFrequencyMSec);
            }
        }
        /// <summary>
        /// Same nullable input as ContinuousFrequencyMSecToUse but routed through the heartbeat
        /// helper, so the two properties can yield different numbers for the same setting.
        /// </summary>
        public short ContinuousFrequencyMSecToUseHeartbeat
        {
            get
            {
                return GetContinuousFrequnencyMSecToUseHeartbeat(ContinuousFrequencyMSec);
            }
        }
        /// <summary>
        /// Reports 0 while the backing list is null, so callers can use the count without a
        /// separate null check; the other Count properties below follow the same rule.
        /// </summary>
        public int CountAuthenticationIds
        {
            get
            {
                return _listAuthenticationIds?.Count ?? 0;
            }
        }
        public int CountProxyConfigIds
        {
            get
            {
                return _listProxyConfigIds?.Count ?? 0;
            }
        }
        public int CountCustomTestDataElementIds
        {
            get
            {
                return _listCustomTestDataElementIds != null ? _listCustomTestDataElementIds.Count : 0;
            }
        }
        public int CountRequestHeaders
        {
            get
            {
                return _listRequestHeaders != null ? _listRequestHeaders.Count : 0;
            }
        }
        public int CountSyntheticLocationGroupIds
        {
            get
            {
                return _listSyntheticLocationGroupIds != null ? _listSyntheticLocationGroupIds.Count : 0;
            }
        }
        /// <summary>
        /// Counts dictionary entries, meaning distinct location ids whatever their flag; for
        /// example {1: true, 2: false} gives 2.
        /// </summary>
        public int CountSyntheticLocationIds
        {
            get
            {
                return _dictionarySyntheticLocationIds != null ? _dictionarySyntheticLocationIds.Count : 0;
            }
        }
        public int CountBulkUrls
        {
            get
            {
                return _listBulkUrls?.Count ?? 0;
            }
        }
        [DataMember]
        public int DataWebhookPushApiEndpointId
        {
            get;
            set;
        }

        [DataMember]
        public IDictionary<short, bool> DictionarySyntheticLocationIds
        {
            // Returns the internal SortedDictionary itself, so edits made through this getter
            // change the object's state directly.
            get
            {
                return _dictionarySyntheticLocationIds;
            }
            set
            {
                // Copying into a new SortedDictionary means later changes to the caller's
                // dictionary do not reach this object, and the entries come back ordered by key;
                // null clears the field.
                _dictionarySyntheticLocationIds = value != null ? new SortedDictionary<short, bool>(value) : null;
            }
        }

        public FeederDivision DivisionObject
        {
            get;
            internal set;
        }

        [DataMember]
        public AvailableDisplayTestType DisplayTestType
        {
            get
            {
                return _displayTestType;
            }
            set
            {
                _displayTestType = value;
            }
        }

        [DataMember]
        public ushort DnsQueryTypeId
        {
            get
            {
                return _dnsQueryTypeId;
            }
            set
            {
                _dnsQueryTypeId = value;
            }
        }
        public AvailableDnsQueryType DnsQueryType
        {
            get
            {
                // Starts from Default and switches only for a positive id; for example 0 gives
                // Default, while 5 gives (AvailableDnsQueryType)5 whether or not the enum names
                // that value.
                var returnType = AvailableDnsQueryType.Default;
                if (0 < _dnsQueryTypeId)
                    returnType = (AvailableDnsQueryType)_dnsQueryTypeId;
                return returnType;
            }
        }

        [DataMember]
        public AvailableUserAgentType EmulatedPlusUserAgentTypeId
        {
            get
            {
                return (AvailableUserAgentType)_emulatedPlusUserAgentType;
            }
            set
            {
                // The cast to short is unchecked by default, so an enum value outside the short
                // range would not read back unchanged through the getter.
                _emulatedPlusUserAgentType = (short)value;
            }
        }

        [DataMember]
        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
            }
        }

        [DataMember]
        public int FtpTestBitFlags
        {
            get
            {
                return _ftpTestBitFlags;
            }
            set
            {
                _ftpTestBitFlags = value;
            }
        }

        [DataMember]
        public int FtpTestUploadFileSize
        {
            get
            {
                return _ftpTestUploadFileSize;
            }
            set
            {
                _ftpTestUploadFileSize = value;
            }
        }
        public bool HasApiPostUrlRealTime
        {
            get
            {
                // True only when a URL is present and either the format is not Swi or a template
                // id exists; for example with URL "x", format Swi and no template id the result is
                // false, and with any other format it is true.
                return !String.IsNullOrEmpty(_apiPostUrlRealTime) &&
                       (_apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.Swi || _apiPushTemplateRealTimeId.HasValue);
            }
        }
        public bool HasAuthenticationPasswordKey
        {
            get
            {
                // Needs both a non-null array and at least one byte; new byte[0] gives false.
                return _authenticationPasswordKey != null && _authenticationPasswordKey.Length != 0;
            }
        }

        [DataMember]
        public short Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        [DataMember]
        public byte HttpMethodTypeId
        {
            get
            {
                return _httpMethodTypeId;
            }
            set
            {
                _httpMethodTypeId = value;
            }
        }

        [DataMember]
        public Byte HttpSettingsId
        {
            get;
            set;
        }
        /// <summary>
        /// Only FeederTest code can set this, and it has no [DataMember], so it is absent from the
        /// data contract.
        /// </summary>
        public bool IsBgpTestIPv6
        {
            get;
            private set;
        }
        public bool IsBulkAny
        {
            get
            {
                // Casts the stored byte back to AvailableTestType and defers the bulk decision to
                // IsTestTypeBulkAny.
                return IsTestTypeBulkAny((AvailableTestType)_testTypeId);
            }
        }

        [DataMember]
        public bool IsSelfZonePatternInRegexFormat
        {
            get
            {
                return _isSelfZonePatternInRegexFormat;
            }
            set
            {
                _isSelfZonePatternInRegexFormat = value;
            }
        }
        public bool IsTransactionalTest
        {
            get
            {
                // Compares against the byte form of the enum member, so the result depends only on
                // the current _testTypeId.
                return _testTypeId == (byte)AvailableTestType.Transaction;
            }
        }
        /// <summary>
        /// Only code in the same assembly can reach this list, and it is not serialized because it
        /// lacks [DataMember].
        /// </summary>
        internal List<FeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems
        {
            get;
            set;
        }

        [DataMember]
        public IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
        {
            get
            {
                // Returns the live backing list, or null when none is set, so edits made through
                // it change this object.
                return _listRequestHeaders;
            }
            set
            {
            }
        }

        [DataMember]
        public IList<int> ListCustomTestDataElementIds
        {
            get
            {
                // Returns the live backing list, or null when none is set;
                // CountCustomTestDataElementIds reads the same field.
                return _listCustomTestDataElementIds;
            }
            set
            {
            }
        }

        [DataMember]
        public IList<int> ListSyntheticLocationGroupIds
        {
            get
            {
                return _listSyntheticLocationGroupIds;
            }
            set
            {
                // Stores a copy of the input, so later changes to the caller's list are not seen
                // here; null clears the field.
                _listSyntheticLocationGroupIds = value != null ? new List<int>(value) : null;
            }
        }

        [DataMember]
        public int MaintenanceScheduleId
        {
            get
            {
                return _maintenanceScheduleId;
            }
            set
            {
                _maintenanceScheduleId = value;
            }
        }

        [DataMember]
        public short MaxStepRuntimeSecOverride
        {
            get
            {
                return _maxStepRuntimeSecOverride;
            }
            set
            {
                // The field keeps the result of MaxStepRuntimeSecOverrideLimits.Validate, not the
                // raw value.
                _maxStepRuntimeSecOverride = MaxStepRuntimeSecOverrideLimits.Validate(value);
                return;
            }
        }
        public MiniHarLog MiniHarObject
        {
            get
            {
                // Local copy taken inside the lock so the value returned is the one seen while the
                // lock was held.
                MiniHarLog readonlyHar = null;
                // The lock makes check-then-build a single step, so two threads reading at once do
                // not both decode the bytes or replace each other's result.
                lock (_lockMiniHarLog)
                {
                    // Decodes only once: after the first successful pass _miniHarLog is non-null
                    // and later reads return it directly; while the bytes are null, nothing is
                    // built and the getter returns null.
                    if (_miniHarLog == null && _miniHarGzip != null)
                    {
                        JsonObject json = null;
                        try
                        {
                            // The bytes are read straight as UTF-8 JSON text; no decompression
                            // step happens here before parsing.
                            var jsonCompressed = Encoding.UTF8.GetString(_miniHarGzip);
                            json = new JsonObject();
                            json.Parse(jsonCompressed, MivoRia.Common.Core.IO.JsonObject.StringType.Json, false);
                        }
                        catch(Exception)
                        {
                            // A parse failure is swallowed and leaves json null, which still leads
                            // to an empty MiniHarLog being created and cached below, so a failed
                            // decode is not retried on the next read.
                            json = null;
                        }
                        // The log object is created before it is filled, so even when parsing
                        // fails, callers receive an empty MiniHarLog rather than null.
                        _miniHarLog = new MiniHarLog();
                        if (json != null)
                        {
                            try
                            {
                                // If ReadCompressed throws, the exception is discarded and
                                // whatever it had filled in before the failure stays in the cached
                                // log.
                                _miniHarLog.ReadCompressed(json);
                            }
                            catch (Exception)
                            {
                                //do nothing
                            }
                        }
                    }
                    readonlyHar = _miniHarLog;
                }
                // Because the MiniHarGzip setter does not clear _miniHarLog, assigning new bytes
                // after the first decode leaves this getter returning the earlier log.
                return readonlyHar;
            }
        }

        /// <summary>
        /// Excluded from the data contract, so the raw mini HAR bytes are not part of that
        /// serialized form even though the decoded log is built from them.
        /// </summary>
        [IgnoreDataMember]
        public byte[] MiniHarGzip
        {
            get
            {
                return _miniHarGzip;
            }
            set
            {
                _miniHarGzip = value;
            }
        }

        /// <summary>
        /// Null keeps an unset attempt count apart from an explicit zero; PingBufferSize below
        /// works the same way.
        /// </summary>
        [DataMember]
        public short? PingAttempts
        {
            get
            {
                return _pingAttempts;
            }
            set
            {
                _pingAttempts = value;
            }
        }

        [DataMember]
        public short? PingBufferSize
        {
            get
            {
                return _pingBufferSize;
            }
            set
            {
                _pingBufferSize = value;
            }
        }

        [DataMember]
        public string PingOverride
        {
            get
            {
                return _pingOverride;
            }
            set
            {
                // Uses a bound of 255 and the NullEqualsNullAnd0LengthString option, which differs
                // from the EmptyStringEqualsNull option used by ApiPostUrlRealTime.
                ConfigParameter.SetMember(ref _pingOverride, value,
                                          255,
                                          RandomizePingOverrideKey,
                                          ConfigParameter.SetMemberOptions.NullEqualsNullAnd0LengthString);
            }
        }

        [DataMember]
        public byte? PlaybackTime
        {
            get;
            set;
        }
        /// <summary>
        /// Only code in the same assembly can read or set this, and it is not serialized because it
        /// has no [DataMember].
        /// </summary>
        internal FeederProduct ProductObject
        {
            get;
            set;
        }
        public FeederPushApiEndpoint PushApiEndpointObject
        {
            get;
            internal set;
        }

        [DataMember]
        public byte[] PublicKeyThumbprint
        {
            get
            {
                return _publicKeyThumbprint;
            }
            set
            {
                // The array goes through ConfigParameter.SetMember with the bound 255 and its
                // randomize key, just as the string members do.
                ConfigParameter.SetMember(ref _publicKeyThumbprint, value,
                                          255,
                                          RandomizePublicKeyThumbprintKey);
            }
        }

        [DataMember]
        public string PublishMessage
        {
            get
            {
                return _publishMessage;
            }
            set
            {
                // Allows a larger bound, 2048, than the 255 used by the other string members in
                // this class, with RandomizePublishMessageKey as its key.
                ConfigParameter.SetMember(ref _publishMessage, value,
                                          2048,
                                          RandomizePublishMessageKey);
            }
        }
    }
}
