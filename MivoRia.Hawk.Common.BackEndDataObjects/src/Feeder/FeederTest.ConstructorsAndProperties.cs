/*
 * Defines how a feeder test object is built and exposes most of its data-contract properties.
 * There are three ways to build one. The parameterless and id constructors leave fields at their
 * initializers. The data-model constructor maps entity columns into backing fields, replacing
 * nulls with defaults, and sends a few values through their property setters. The copy constructor
 * copies through properties, and builds new containers for its lists, dictionary, alert group and
 * mini HAR log, so the copy and the source do not share those containers. Many string and
 * byte-array setters hand the value, a maximum size and a randomize key to
 * ConfigParameter.SetMember. GetVersionParameters picks a base flyweight parameter set by version,
 * then layers this class's version-41 parameters on top.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Class For Hawk Tests to the Feeder (Test Metadata)
    /// </summary>
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest
    {
        #region Private Fields

        /// <summary>
        /// Starts at 41, the same number passed to ValidateVersionForReading in the VersionFull
        /// setter and to RandomizeUtility.GetVersionParameters, so these three values need to
        /// change together.
        /// </summary>
        private byte _versionFull = 41;
        /// <summary>
        /// Starts as SpecificSetting, so a freshly constructed instance reports
        /// UtilizeAdvancedSettingSpecific as true, while the other Utilize*TypeId fields start at
        /// their default of zero.
        /// </summary>
        private byte _utilizeAdvancedSettingTypeId = (byte) AvailableUtilizeParentSettingType.SpecificSetting;
        /// <summary>
        /// Holds Version1 until the data-model constructor overwrites it with the stored version or
        /// the copy constructor copies it.
        /// </summary>
        private byte _testVersion = (byte) AvailableTestVersion.Version1;
        /// <summary>
        /// Filled by its initializer, so every instance, including one made by the copy
        /// constructor, gets its own lock object rather than sharing the source's.
        /// </summary>
        private object _lockMiniHarLog = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FeederTest()
        {
        }


        /// <summary>
        /// Constructor Dedicated to Copy From Constructor
        /// </summary>
        /// <param name="id">Unique Id For Test</param>
        public FeederTest(long id)
            : base(id)
        {
        }

        #endregion


        /// <summary>
        /// Constructor Dedicated to Building From Data Model
        /// </summary>
        /// <param name="data">Test Data Access Object</param>
        /// <param name="requestData">Shared Test Request Item</param>
        public FeederTest(DataObjectsEF.Test data, DataObjectsEF.TestRequestData requestData)
            : base(data)
        {
            // Most values are written straight into backing fields, so the
            // ConfigParameter.SetMember checks in those setters do not run for them; only the
            // assignments through properties (RequestPostData, AuthenticationUserName, the topics
            // and message, and others) go through setter logic.
            _testVersion = data.Version;
            _testTypeId = data.TestTypeId;
            _startTime = data.StartTime;
            // A null end time becomes DateTime.MinValue rather than staying unset; for example, an
            // open-ended test row with EndTime null yields _endTime == DateTime.MinValue.
            _endTime = data.EndTime ?? DateTime.MinValue;
            _url = data.Url;
            _realUserUrl = data.RealUserUrl;
#pragma warning disable CS0618 // Type or member is obsolete
            // The entity's HttpMethodTypeId is marked obsolete, so the warning is suppressed only
            // around this one read.
            _httpMethodTypeId = data.HttpMethodTypeId;
#pragma warning restore CS0618 // Type or member is obsolete
            // When requestData is null, the null-conditional yields null, and RequestPostData is
            // set to null through its setter, which was given the AllowEmpty option.
            RequestPostData = requestData?.Data;
            // A null format id becomes 0 and is cast to the enum without any range check.
            _requestPostDataFormatType = (AvailableTextFormatType) (data.RequestPostDataFormatTypeId ?? 0);
            _additionalConfigurationData = data.AdditionalConfigurationData;
            _apiPostUrlRealTime = data.ApiPostUrlRealTime;
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType) (data.ApiPostUrlRealTimeFormatTypeId ?? 0);
            // Assigned through the property rather than a field, so whatever logic that property's
            // setter holds applies here.
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = data.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            _apiPushTemplateRealTimeId = data.ApiPushTemplateRealTimeId;
            _applicationVersionId = data.ApplicationVersionId;
            // The nullable cast keeps a null ApplicationVersionTypeId as null instead of
            // defaulting it.
            _applicationVersionType = (AvailableApplicationVersionType?) data.ApplicationVersionTypeId;
            _authenticationMethodTypeId = data.AuthenticationMethodTypeId ?? 0;
            _authenticationPassword = data.AuthenticationPassword;
            _authenticationPasswordKey = data.AuthenticationPasswordKey;
            // Goes through the setter so that _hasEncryptedUserName is computed here; the password
            // key field was loaded on the line before, so it is in place when the setter evaluates
            // HasAuthenticationPasswordKey.
            AuthenticationUserName = data.AuthenticationUserName;
            _runMinuteBitFlags = data.RunMinuteBitFlags ?? 0;
            _testScheduleId = data.TestScheduleId ?? 0;
            _maintenanceScheduleId = data.MaintenanceScheduleId ?? 0;
            // These four Utilize*TypeId values replace the initializers, so the advanced-setting
            // default of SpecificSetting applies only to instances not built from data.
            _utilizeAdvancedSettingTypeId = data.UtilizeAdvancedSettingTypeId;
            _utilizeRequestSettingTypeId = data.UtilizeRequestSettingTypeId;
            _utilizeScheduleSettingTypeId = data.UtilizeScheduleSettingTypeId;
            _utilizeCustomTestDataSettingTypeId = data.UtilizeCustomTestDataSettingTypeId;
            _roundRobinAmount = data.RoundRobinAmount ?? 0;
            _roundRobinType = (AvailableRoundRobinType) (data.RoundRobinTypeId ?? 0);
            _testBitFlags = data.TestBitFlags ?? 0;
            _ftpTestBitFlags = data.FtpTestBitFlags ?? 0;
            _ftpTestUploadFileSize = data.FtpTestUploadFileSize ?? 0;
            _captureSnapshotFilmStripFreq = data.CaptureSnapshotFilmStripFreq ?? 0;
            _pingOverride = data.PingOverride;
            _pingAttempts = data.PingAttempts;
            _pingBufferSize = data.PingBufferSize;
            PlaybackTime = data.PlaybackTime;
            _crossLevelTestBitFlags = data.CrossLevelTestBitFlags ?? 0;
            // Clamps the query type to at most 32769 before the UInt16 cast; for example, 40000
            // becomes 32769, 28 stays 28, and null becomes 0.
            _dnsQueryTypeId = (UInt16) Math.Min(32769, data.DnsQueryTypeId ?? 0);
            _emulatedPlusUserAgentType = data.EmulatedPlusUserAgentTypeId ?? 0;
            _height = data.Height ?? 0;
            HttpSettingsId = data.HttpSettingsId;
            _width = data.Width ?? 0;
            _waitForNoRequestOverride = data.WaitForNoRequestOverride ?? 0;
            MaxStepRuntimeSecOverride = data.MaxStepRuntimeSecOverride ?? 0;
            // Cast directly with no null fallback, unlike the neighbouring fields, so the stored
            // id is used as is.
            _displayTestType = (AvailableDisplayTestType) data.DisplayTestTypeId;
            SubscribeTopic = data.SubscribeTopic;
            PublishTopic = data.PublishTopic;
            PublishMessage = data.PublishMessage;
            _certificateThumbprint = data.CertificateThumbprint;
            _publicKeyThumbprint = data.PublicKeyThumbprint;
            // Taken from requestData rather than data, so it is null whenever requestData is null.
            _apiTransactionScriptType = (AvailableApiTransactionScriptType?) requestData?.ApiTransactionScriptTypeId;
            _fileReferenceId = data.FileReferenceId;
            ContinuousFrequencyMSec = data.ContinuousFrequencyMSec;
            DnsQueryAttempts = data.DnsQueryAttempts;
            DnsQueryTimeout = data.DnsQueryTimeout;
            _dscpValue = data.DscpValue;
            _ecnValue = data.EcnValue;
            // Null columns fall back to non-zero defaults: 20 last-hop probes, 3 pings per hop and
            // a threshold of 6 continuous failing hops.
            _lastHopProbeCount = data.LastHopProbeCount ?? 20;
            _pingsPerHop = data.PingsPerHop ?? 3;
            _thresholdForContinuousFailingHops = data.ThresholdForContinuousFailingHops ?? 6;
            // A missing webhook endpoint id is stored as 0.
            DataWebhookPushApiEndpointId = data.DataWebhookPushApiEndpointId ?? 0;
        }


        /// <summary>
        /// Copy From Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public FeederTest(FeederTest copyFrom)
            : base(copyFrom)
        {
            // Goes through the private VersionFull setter, so the copied value passes
            // ValidateVersionForReading against 41; it is assigned again near the end of this
            // constructor.
            VersionFull = copyFrom.VersionFull;
            AdditionalConfigurationData = copyFrom.AdditionalConfigurationData;

            // A null alert group on the source leaves the copy's alert group unset; otherwise a
            // new FeederAlertGroup is built from it, so the two tests do not share that object.
            if (copyFrom.AlertGroupApiRealTimeSummaryObject != null)
            {
                AlertGroupApiRealTimeSummaryObject = new FeederAlertGroup(copyFrom.AlertGroupApiRealTimeSummaryObject, true);
            }

            ApiPostUrlRealTime = copyFrom.ApiPostUrlRealTime;
            ApiPostUrlRealTimeFormatType = copyFrom.ApiPostUrlRealTimeFormatType;
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = copyFrom.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            ApiPushTemplateRealTimeId = copyFrom.ApiPushTemplateRealTimeId;
            // Assigned directly rather than rebuilt, unlike the alert group above.
            ApiPushTemplateObject = copyFrom.ApiPushTemplateObject;
            ApiTransactionScriptType = copyFrom.ApiTransactionScriptType;
            ApplicationVersionId = copyFrom.ApplicationVersionId;
            ApplicationVersionType = copyFrom.ApplicationVersionType;
            AuthenticationMethodTypeId = copyFrom.AuthenticationMethodTypeId;
            AuthenticationPassword = copyFrom.AuthenticationPassword;
            AuthenticationPasswordKey = copyFrom.AuthenticationPasswordKey;
            // The setter recomputes _hasEncryptedUserName from the copied name and key; that
            // result is then replaced by the source's flag further down.
            AuthenticationUserName = copyFrom.AuthenticationUserName;
            CaptureSnapshotFilmStripFreq = copyFrom.CaptureSnapshotFilmStripFreq;
            // ObjectUtility.Clone writes into the backing field through its out parameter, so the
            // CertificateData property is skipped and the copy holds its own clone.
            ObjectUtility.Clone(copyFrom._certificateData, out _certificateData);
            CertificateIsActive = copyFrom.CertificateIsActive;
            ObjectUtility.Clone(copyFrom._certificateThumbprint, out _certificateThumbprint);
            ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
            ClientObject = copyFrom.ClientObject;
            CrossLevelTestBitFlags = copyFrom.CrossLevelTestBitFlags;
            DataWebhookPushApiEndpointId = copyFrom.DataWebhookPushApiEndpointId;

            // Builds a new SortedDictionary, so adding or removing entries on the copy does not
            // change the source; because keys and values are short and bool, the entries
            // themselves are independent too.
            if (copyFrom._dictionarySyntheticLocationIds != null)
            {
                _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>(copyFrom._dictionarySyntheticLocationIds);
            }

            DivisionObject = copyFrom.DivisionObject;
            DisplayTestType = copyFrom.DisplayTestType;
            DnsQueryAttempts = copyFrom.DnsQueryAttempts;
            DnsQueryTimeout = copyFrom.DnsQueryTimeout;
            DnsQueryTypeId = copyFrom.DnsQueryTypeId;
            DscpValue = copyFrom.DscpValue;
            EcnValue = copyFrom.EcnValue;
            // Copied field to field.
            _emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            EndTime = copyFrom.EndTime;
            FileReferenceId = copyFrom.FileReferenceId;
            FtpTestBitFlags = copyFrom.FtpTestBitFlags;
            FtpTestUploadFileSize = copyFrom.FtpTestUploadFileSize;
            // Overwrites the flag that the AuthenticationUserName setter computed earlier, so the
            // copy keeps exactly the source's encrypted-name state.
            _hasEncryptedUserName = copyFrom._hasEncryptedUserName;
            Height = copyFrom.Height;
            HttpMethodTypeId = copyFrom.HttpMethodTypeId;
            HttpSettingsId = copyFrom.HttpSettingsId;
            IsBgpTestIPv6 = copyFrom.IsBgpTestIPv6;
            IsSelfZonePatternInRegexFormat = copyFrom.IsSelfZonePatternInRegexFormat;
            LastHopProbeCount = copyFrom.LastHopProbeCount;

            if (copyFrom.ListApiRealTimeSummaryAlertGroupItems != null)
            {
                // A new list container is created, but the FeederAlertGroupItem elements are
                // carried over as they are, not rebuilt.
                ListApiRealTimeSummaryAlertGroupItems = new List<FeederAlertGroupItem>(copyFrom.ListApiRealTimeSummaryAlertGroupItems);
            }

            if (copyFrom._listAuthenticationIds != null)
            {
                // Each id list is copied into a new List only when the source list is non-null, so
                // a null list on the source stays null on the copy.
                _listAuthenticationIds = new List<int>(copyFrom._listAuthenticationIds);
            }

            if (copyFrom._listProxyConfigIds != null)
            {
                _listProxyConfigIds = new List<int>(copyFrom._listProxyConfigIds);
            }

            if (copyFrom._listBulkUrls != null)
            {
                _listBulkUrls = new List<string>(copyFrom._listBulkUrls);
            }

            if (copyFrom._listCustomTestDataElementIds != null)
            {
                _listCustomTestDataElementIds = new List<int>(copyFrom._listCustomTestDataElementIds);
            }

            if (copyFrom._listRequestHeaders != null)
            {
                // Same container-only copy as the alert items: the list is new, but the header
                // entries are carried over as they are.
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(copyFrom._listRequestHeaders);
            }

            // Do not move over synthetic locations

            if (copyFrom._listSyntheticLocationGroupIds != null)
            {
                // Only the group id list is carried across.
                _listSyntheticLocationGroupIds = new List<int>(copyFrom._listSyntheticLocationGroupIds);
            }

            if (copyFrom._listTargetedPopulationIds != null)
            {
                _listTargetedPopulationIds = new List<short>(copyFrom._listTargetedPopulationIds);
            }

            MaintenanceScheduleId = copyFrom.MaintenanceScheduleId;
            MaxStepRuntimeSecOverride = copyFrom.MaxStepRuntimeSecOverride;

            // The gzip bytes are cloned into the backing field the same way as the certificate
            // fields.
            ObjectUtility.Clone(copyFrom._miniHarGzip, out _miniHarGzip);

            if (copyFrom._miniHarLog != null)
            {
                // The log is rebuilt with MiniHarLog's copy constructor, so the copy does not hold
                // the source's log instance; the lock object is not copied alongside it.
                _miniHarLog = new MiniHarLog(copyFrom._miniHarLog);
            }

            PingAttempts = copyFrom.PingAttempts;
            PingBufferSize = copyFrom.PingBufferSize;
            PingOverride = copyFrom.PingOverride;
            PingsPerHop = copyFrom.PingsPerHop;
            PlaybackTime = copyFrom.PlaybackTime;
            ProductObject = copyFrom.ProductObject;
            PushApiEndpointObject = copyFrom.PushApiEndpointObject;
            PublicKeyThumbprint = copyFrom.PublicKeyThumbprint;
            PublishMessage = copyFrom.PublishMessage;
            PublishTopic = copyFrom.PublishTopic;
            RealUserUrl = copyFrom.RealUserUrl;
            // Goes through the setter with its AllowEmpty option, so an empty string on the source
            // is carried over.
            RequestPostData = copyFrom.RequestPostData;
            RequestPostDataFormatType = copyFrom.RequestPostDataFormatType;
            RoundRobinAmount = copyFrom.RoundRobinAmount;
            RoundRobinType = copyFrom.RoundRobinType;
            RunMinuteBitFlags = copyFrom.RunMinuteBitFlags;
            SelfZoneRegexFlags = copyFrom.SelfZoneRegexFlags;
            SelfZonePattern = copyFrom.SelfZonePattern;
            SubscribeTopic = copyFrom.SubscribeTopic;
            StartTime = copyFrom.StartTime;
            TestBitFlags = copyFrom.TestBitFlags;
            TestScheduleId = copyFrom.TestScheduleId;
            // TestType and TestTypeId both write _testTypeId; the second assignment wins, and
            // since both come from the same field, the result is the same value.
            TestType = copyFrom.TestType;
            TestTypeId = copyFrom.TestTypeId;
            TestVersion = copyFrom.TestVersion;
            ThresholdForContinuousFailingHops = copyFrom.ThresholdForContinuousFailingHops;
            Url = copyFrom.Url;
            UtilizeCustomTestDataSettingTypeId = copyFrom.UtilizeCustomTestDataSettingTypeId;
            UtilizeAdvancedSettingTypeId = copyFrom.UtilizeAdvancedSettingTypeId;
            UtilizeRequestSettingTypeId = copyFrom.UtilizeRequestSettingTypeId;
            UtilizeScheduleSettingTypeId = copyFrom.UtilizeScheduleSettingTypeId;
            // A second pass through the validating setter with the same value as the first
            // assignment.
            VersionFull = copyFrom.VersionFull;
            WaitForNoRequestOverride = copyFrom.WaitForNoRequestOverride;
            Width = copyFrom.Width;
        }


        #region DataContract Serialized

        private string _publishMessage;

        /// <summary>
        /// [DataMember] Publish Message
        /// </summary>
        [DataMember]
        public string PublishMessage
        {
            get => _publishMessage;
            // ConfigParameter.SetMember receives the backing field by reference, a maximum of 2048
            // and this property's randomize key.
            set => ConfigParameter.SetMember(ref _publishMessage, value, 2048, RandomizePublishMessageKey);
        }


        private string _publishTopic;

        /// <summary>
        /// [DataMember] Publish Topic
        /// </summary>
        [DataMember]
        public string PublishTopic
        {
            get => _publishTopic;
            // Topics share a maximum of 255 with their own randomize keys.
            set => ConfigParameter.SetMember(ref _publishTopic, value, 255, RandomizePublishTopicKey);
        }


        private string _realUserUrl;

        /// <summary>
        /// [IgnoreDataMember] Real User URL
        /// </summary>
        [IgnoreDataMember]
        public string RealUserUrl
        {
            get => _realUserUrl;
            // Passes AllowNonAscii to SetMember; this property is excluded from serialization by
            // IgnoreDataMember.
            set => ConfigParameter.SetMember(ref _realUserUrl, value, 512, RandomizeRealUserUrlKey, ConfigParameter.SetMemberOptions.AllowNonAscii);
        }

        private string _requestPostData;

        /// <summary>
        /// [DataMember] Request Post Data
        /// </summary>
        [DataMember]
        public string RequestPostData
        {
            get => _requestPostData;
            // Uses the largest maximum in this class, 65535, and passes AllowEmpty, so an empty
            // post body is accepted.
            set => ConfigParameter.SetMember(ref _requestPostData, value, 65535, RandomizeRequestPostDataKey, ConfigParameter.SetMemberOptions.AllowEmpty);
        }


        private AvailableTextFormatType _requestPostDataFormatType;

        /// <summary>
        /// [DataMember] Request Post Data Format Type
        /// </summary>
        [DataMember]
        public AvailableTextFormatType RequestPostDataFormatType
        {
            get => _requestPostDataFormatType;
            // Plain assignment: any enum value, including values outside the defined members, is
            // stored.
            set => _requestPostDataFormatType = value;
        }

        private int? _selfZoneRegexFlags;


        /// <summary>
        /// [DataMember] Matching Rules Options
        /// </summary>
        [DataMember]
        public int? SelfZoneRegexFlags
        {
            get => _selfZoneRegexFlags;
            // Stored without validation; null means no regex options were given.
            set => _selfZoneRegexFlags = value;
        }

        private string _selfZonePattern;

        /// <summary>
        /// [DataMember] Self Zone Pattern
        /// </summary>
        [DataMember]
        public string SelfZonePattern
        {
            get => _selfZonePattern;
            // SelfZonePattern goes through SetMember with a maximum of 1024.
            set => ConfigParameter.SetMember(ref _selfZonePattern, value, 1024, RandomizeSelfZonePatternKey);
        }

        private string _subscribeTopic;

        /// <summary>
        /// [DataMember] Subscribe Topic
        /// </summary>
        [DataMember]
        public string SubscribeTopic
        {
            get => _subscribeTopic;
            set => ConfigParameter.SetMember(ref _subscribeTopic, value, 255, RandomizeSubscribeTopicKey);
        }

        private DateTime _startTime;


        /// <summary>
        /// [DataMember] Start Time
        /// </summary>
        [DataMember]
        public DateTime StartTime
        {
            get => _startTime;
            // No validation: start and end times are assigned independently, and nothing here
            // checks their order.
            set => _startTime = value;
        }

        private long _testBitFlags;

        /// <summary>
        /// [DataMember] Test Bit Flags
        /// </summary>
        [DataMember]
        public long TestBitFlags
        {
            get => _testBitFlags;
            // Stored as a raw 64-bit value; the meaning of each bit is not interpreted here.
            set => _testBitFlags = value;
        }

        private int _testScheduleId;

        /// <summary>
        /// [DataMember] Test Schedule Id
        /// </summary>
        [DataMember]
        public int TestScheduleId
        {
            get => _testScheduleId;
            set => _testScheduleId = value;
        }

        private byte _testTypeId;


        /// <summary>
        /// [IgnoreDataMember] Test Type (Convenience Method to TestTypeId)
        /// </summary>
        [IgnoreDataMember]
        public AvailableTestType TestType
        {
            // TestType is a view over the same byte as TestTypeId, so any byte, for example 200,
            // casts to an enum value without a range check.
            get => (AvailableTestType) _testTypeId;
            set => _testTypeId = (byte) value;
        }

        private AvailableApiTransactionScriptType? _apiTransactionScriptType;

        /// <summary>
        /// [DataMember] The api transaction script type (if applicable)
        /// </summary>
        [DataMember]
        public AvailableApiTransactionScriptType? ApiTransactionScriptType
        {
            get => _apiTransactionScriptType;
            set => _apiTransactionScriptType = value;
        }

        /// <summary>
        /// [DataMember] Test Type Id
        /// </summary>
        [DataMember]
        public byte TestTypeId
        {
            // Shares _testTypeId with TestType; writing either one changes both.
            get => _testTypeId;
            set => _testTypeId = value;
        }


        /// <summary>
        /// [DataMember] Test Version
        /// </summary>
        [DataMember]
        public byte TestVersion
        {
            get => _testVersion;
            set => _testVersion = value;
        }

        private string _url;

        /// <summary>
        /// Test URL
        /// </summary>
        [DataMember]
        public string Url
        {
            get => _url;
            // Url goes through SetMember with a maximum of 2048 and RandomizeUrlKey.
            set => ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey);
        }


        /// <summary>
        /// When this byte equals neither SameAsParent nor SpecificSetting, both
        /// UtilizeCustomTestDataSettingParent and UtilizeCustomTestDataSettingSpecific report
        /// false.
        /// </summary>
        private byte _utilizeCustomTestDataSettingTypeId;

        /// <summary>
        /// [DataMember] Utilize Custom Test Data Setting Parent
        /// </summary>
        [DataMember]
        public byte UtilizeCustomTestDataSettingTypeId
        {
            get => _utilizeCustomTestDataSettingTypeId;
            set => _utilizeCustomTestDataSettingTypeId = value;
        }

        /// <summary>
        /// Defaults to UtilizeCustomTestDataSetting
        /// </summary>
        public bool UtilizeCustomTestDataSettingParent => _utilizeCustomTestDataSettingTypeId == (byte) AvailableUtilizeParentSettingType.SameAsParent;

        /// <summary>
        /// Defaults to Utilize Specific Setting
        /// </summary>
        public bool UtilizeCustomTestDataSettingSpecific => _utilizeCustomTestDataSettingTypeId == (byte) AvailableUtilizeParentSettingType.SpecificSetting;


        /// <summary>
        /// [DataMember] Utilize Advanced Setting Type Id
        /// </summary>
        [DataMember]
        public byte UtilizeAdvancedSettingTypeId
        {
            get => _utilizeAdvancedSettingTypeId;
            // The same two-flag rule applies here: a byte matching neither enum member makes both
            // derived flags false.
            set => _utilizeAdvancedSettingTypeId = value;
        }

        /// <summary>
        /// Defaults to UtilizeAdvancedSetting
        /// </summary>
        public bool UtilizeAdvancedSettingParent => _utilizeAdvancedSettingTypeId == (byte) AvailableUtilizeParentSettingType.SameAsParent;

        /// <summary>
        /// Defaults to Utilize Specific Setting
        /// </summary>
        public bool UtilizeAdvancedSettingSpecific => _utilizeAdvancedSettingTypeId == (byte) AvailableUtilizeParentSettingType.SpecificSetting;

        /// <summary>
        /// Backs the request-setting pair of Parent and Specific flags, which are derived on each
        /// read rather than stored.
        /// </summary>
        private byte _utilizeRequestSettingTypeId;

        /// <summary>
        /// [DataMember] Utilize Request Setting Type Id
        /// </summary>
        [DataMember]
        public byte UtilizeRequestSettingTypeId
        {
            get => _utilizeRequestSettingTypeId;
            set => _utilizeRequestSettingTypeId = value;
        }

        /// <summary>
        /// Defaults to UtilizeRequestSetting
        /// </summary>
        public bool UtilizeRequestSettingParent => _utilizeRequestSettingTypeId == (byte) AvailableUtilizeParentSettingType.SameAsParent;

        /// <summary>
        /// Defaults to Utilize Specific Setting
        /// </summary>
        public bool UtilizeRequestSettingSpecific => _utilizeRequestSettingTypeId == (byte) AvailableUtilizeParentSettingType.SpecificSetting;


        /// <summary>
        /// Backs the schedule-setting Parent and Specific flags in the same way.
        /// </summary>
        private byte _utilizeScheduleSettingTypeId;

        /// <summary>
        /// [DataMember] Utilize Schedule Setting Type Id
        /// </summary>
        [DataMember]
        public byte UtilizeScheduleSettingTypeId
        {
            get => _utilizeScheduleSettingTypeId;
            set => _utilizeScheduleSettingTypeId = value;
        }

        /// <summary>
        /// Defaults to UtilizeScheduleSetting
        /// </summary>
        public bool UtilizeScheduleSettingParent => _utilizeScheduleSettingTypeId == (byte) AvailableUtilizeParentSettingType.SameAsParent;

        /// <summary>
        /// Defaults to Utilize Specific Setting
        /// </summary>
        public bool UtilizeScheduleSettingSpecific => _utilizeScheduleSettingTypeId == (byte) AvailableUtilizeParentSettingType.SpecificSetting;


        /// <summary>
        /// Used for serialization of the feeder object so that backwards compatability can be derived
        /// </summary>
        [DataMember]
        public byte VersionFull
        {
            get => _versionFull;
            // The private setter is the path the serializer and the copy constructor use; every
            // assigned value is passed through BaseVersionedData.ValidateVersionForReading with
            // 41.
            private set => _versionFull = BaseVersionedData.ValidateVersionForReading(value, 41);
        }


        private short _waitForNoRequestOverride;

        /// <summary>
        /// [DataMember] Wait For No Request Override
        /// </summary>
        [DataMember]
        public short WaitForNoRequestOverride
        {
            get => _waitForNoRequestOverride;
            // Stored as a short without range checks, like the other override values in this
            // class.
            set => _waitForNoRequestOverride = value;
        }

        private short _width;

        /// <summary>
        /// [DataMember]Screen Width
        /// </summary>
        [DataMember]
        public short Width
        {
            get => _width;
            set => _width = value;
        }

        private List<string> _listBulkUrls;

        /// <summary>
        /// [DataMember] Multi-URL List
        /// </summary>
        [DataMember]
        public List<string> ListBulkUrls
        {
            get => _listBulkUrls;
            // Stores the caller's list reference as is, so later changes to that list are seen by
            // this test; ListProxyConfigIds, by contrast, copies non-List inputs.
            set => _listBulkUrls = value;
        }

        private byte _authenticationMethodTypeId;


        /// <summary>
        /// [DataMember] Authentication Method Type Id
        /// </summary>
        [DataMember]
        public byte AuthenticationMethodTypeId
        {
            get => _authenticationMethodTypeId;
            // Defaults to 0 when the data-model column is null.
            set => _authenticationMethodTypeId = value;
        }

        private byte[] _authenticationPassword;

        /// <summary>
        /// Authentication Password
        /// </summary>
        public byte[] AuthenticationPassword
        {
            get => _authenticationPassword;
            // Not marked DataMember, unlike most properties here; SetMember receives a maximum of
            // 64 and the password randomize key.
            set => ConfigParameter.SetMember(ref _authenticationPassword, value, 64, RandomizeAuthenticationPasswordKey);
        }

        private byte[] _authenticationPasswordKey;

        /// <summary>
        /// Authentication Password Key
        /// </summary>
        public byte[] AuthenticationPasswordKey
        {
            get => _authenticationPasswordKey;
            // Passes a literal key string instead of one of the Randomize*Key members used by the
            // other setters.
            set => ConfigParameter.SetMember(ref _authenticationPasswordKey, value, 64, "FeederTest.AuthenticationPasswordKey");
        }

        private string _authenticationUserName;

        ///<summary>
        /// Authentication User Name
        /// </summary>
        public string AuthenticationUserName
        {
            get => _authenticationUserName;
            set
            {
                // The name is stored through SetMember first, so the flag below is computed from
                // the stored value rather than the raw argument.
                ConfigParameter.SetMember(ref _authenticationUserName, value, 128, RandomizeAuthenticationUserNameKey);
                // True only when the stored name is non-empty and HasAuthenticationPasswordKey
                // holds; for example, setting "" or null always clears the flag.
                _hasEncryptedUserName =
                    !string.IsNullOrEmpty(_authenticationUserName)
                    &&
                    HasAuthenticationPasswordKey;
            }
        }


        private byte[] _certificateData;


        /// <summary>
        /// [DataMember] Certificate Data as Bytes
        /// </summary>
        [DataMember]
        public byte[] CertificateData
        {
            get => _certificateData;
            // Raw assignment with no SetMember call, so no size limit is passed for certificate
            // bytes, while the thumbprint setter passes 255.
            set => _certificateData = value;
        }

        private byte[] _certificateThumbprint;

        /// <summary>
        /// [DataMember] Certificate Thumbprint
        /// </summary>
        [DataMember]
        public byte[] CertificateThumbprint
        {
            get => _certificateThumbprint;
            // The thumbprint goes through SetMember with a maximum of 255 and its randomize key.
            set => ConfigParameter.SetMember(ref _certificateThumbprint, value, 255, RandomizeCertificateThumbprintKey);
        }

        /// <summary>
        /// [DataMember] DNS Query Attempts
        /// </summary>
        [DataMember]
        public byte? DnsQueryAttempts { get; set; }

        /// <summary>
        /// [DataMember] DNS Query Timeout
        /// </summary>
        [DataMember]
        public short? DnsQueryTimeout { get; set; }


        private byte? _dscpValue;

        /// <summary>
        /// [DataMember] DSCP Value
        /// </summary>
        [DataMember]
        public byte? DscpValue
        {
            get => _dscpValue;
            // DSCP and ECN are nullable, so null is kept distinct from zero.
            set => _dscpValue = value;
        }

        private byte? _ecnValue;

        /// <summary>
        /// [DataMember] ECN Value
        /// </summary>
        [DataMember]
        public byte? EcnValue
        {
            get => _ecnValue;
            set => _ecnValue = value;
        }

        /// <summary>
        /// [IgnoreDataMember] The IP ECN value to use in ICMP test messages
        /// </summary>
        public AvailableIpEcn? IpEcnValue
        {
            get
            {
                // Reads through the EcnValue property on each call; no value is cached.
                var ecn = EcnValue;

                if (!ecn.HasValue)
                {
                    // A missing ECN value maps to null rather than to a default enum member.
                    return null;
                }

                // Casts without a range check; for example, a stored 3 becomes (AvailableIpEcn)3
                // whether or not that member is defined.
                return (AvailableIpEcn) ecn.Value;
            }
        }

        /// <summary>
        /// [IgnoreDataMember] Has Encrypted User Name
        /// </summary>
        public bool HasEncryptedUserName => _hasEncryptedUserName;


        private int _crossLevelTestBitFlags;

        /// <summary>
        /// [DataMember] CrossLevelTestBitFlags
        /// </summary>
        [DataMember]
        public int CrossLevelTestBitFlags
        {
            get => _crossLevelTestBitFlags;
            // Stored as a raw 32-bit value with no interpretation here.
            set => _crossLevelTestBitFlags = value;
        }


        /// <summary>
        /// Total Entries in Dictionary Tables, Including Testing
        /// </summary>
        public override int DictionaryCapacity => 101;

        /// <summary>
        /// Dictionary of Synthetic Locations
        /// </summary>
        public IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations => null;


        private byte _lastHopProbeCount;

        /// <summary>
        /// [DataMember] Last Hop Probe Count
        /// </summary>
        [DataMember]
        public byte LastHopProbeCount
        {
            get => _lastHopProbeCount;
            // The data-model constructor fills this with 20 when the column is null; a direct set
            // stores any byte, including 0.
            set => _lastHopProbeCount = value;
        }


        /// <summary>
        /// [DataMember] List Authentication Ids
        /// </summary>
        [DataMember]
        public IList<int> ListAuthenticationIds
        {
            get => _listAuthenticationIds;
            set
            {
            }
        }

        /// <summary>
        /// Used for LogicalHandling
        /// </summary>
        public long ObjectId => Id;

        private byte _pingsPerHop;

        /// <summary>
        /// [DataMember] Pings Per Hop
        /// </summary>
        [DataMember]
        public byte PingsPerHop
        {
            get => _pingsPerHop;
            // The data-model constructor fills this with 3 when the column is null.
            set => _pingsPerHop = value;
        }

        private byte _roundRobinAmount;

        /// <summary>
        /// [DataMember] Round Robin Amount
        /// </summary>
        [DataMember]
        public byte RoundRobinAmount
        {
            get => _roundRobinAmount;
            // The data-model constructor fills this with 0 when the column is null.
            set => _roundRobinAmount = value;
        }


        private AvailableRoundRobinType _roundRobinType;


        /// <summary>
        /// [DataMember] Round Robin Type
        /// </summary>
        [DataMember]
        public AvailableRoundRobinType RoundRobinType
        {
            get => _roundRobinType;
            // The data-model constructor casts a null type id to 0, and this setter stores any
            // enum value unchecked.
            set => _roundRobinType = value;
        }

        private long _runMinuteBitFlags;

        /// <summary>
        /// [DataMember] Run Minute Bit Flags
        /// </summary>
        [DataMember]
        public long RunMinuteBitFlags
        {
            get => _runMinuteBitFlags;
            // A 64-bit flags value; the data-model constructor turns null into 0.
            set => _runMinuteBitFlags = value;
        }


        /// <summary>
        /// [IgnoreDataMember] TestRunSettings - generic interface for accessing run settings
        /// </summary>
        public ITestRunSettings TestRunSettings => null;


        private int? _fileReferenceId;

        /// <summary>
        /// File Reference Id to test the test against
        /// </summary>
        public int? FileReferenceId
        {
            get => _fileReferenceId;
            // Not marked DataMember; null means no file reference is set.
            set => _fileReferenceId = value;
        }

        private byte _thresholdForContinuousFailingHops;

        /// <summary>
        /// [DataMember] Threshold For Continuous Failing Hops
        /// </summary>
        [DataMember]
        public byte ThresholdForContinuousFailingHops
        {
            get => _thresholdForContinuousFailingHops;
            // The data-model constructor fills this with 6 when the column is null.
            set => _thresholdForContinuousFailingHops = value;
        }


        private List<short> _listTargetedPopulationIds;

        /// <summary>
        /// User Defined Targeted Population Ids
        /// </summary>
        public List<short> ListTargetedPopulationIds
        {
            get => _listTargetedPopulationIds;
            // Like ListBulkUrls, stores the caller's list reference directly; the copy constructor
            // is what gives a copy its own list.
            set => _listTargetedPopulationIds = value;
        }
        /// <summary>
        /// [DataMember] For WebApp
        /// </summary>
        [DataMember]
        public bool CertificateIsActive { get; set; }


        /// <summary>
        /// [DataMember] List Proxy Config Data Ids
        /// </summary>
        [DataMember]
        public IList<int> ListProxyConfigIds
        {
            get => _listProxyConfigIds;
            // null stays null; a List<int> is stored as the same instance, so the caller and this
            // test share it; any other IList<int>, such as an int[] of {1, 2}, is copied into a
            // new List<int>.
            set => _listProxyConfigIds = value == null ? null : value as List<int> ?? new List<int>(value);
        }
        #endregion

        #region STATIC - METHODS - PUBLIC - GetVersionParameters

        /// <summary>
        /// Randomization Pairs For The Version
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="parameters">Parameters</param>
        /// <returns>Dictionary of Randomize Parameters, with Key as Option Key</returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Versions above 22 map to base parameter version 7 and all others to 3; for example,
            // 41 gives 7, while 22 and 20 give 3.
            var latestParamsVersion = version > 22
                ? (byte) 7
                : (byte) 3;

            // The flyweight's parameters for the chosen base version come first, forming the
            // dictionary this class adds to.
            var dictionary = FeederTestFlyweight.GetVersionParameters(latestParamsVersion, parameters);

            // RandomizeUtility layers this class's parameters for the requested version over that
            // dictionary, capped by 41 and identified by the "FeederTest.Version" key.
            return RandomizeUtility.GetVersionParameters(version, dictionary, 41, "FeederTest.Version");

        }

        #endregion

        #region OVERRIDE - EQUALS

        // Equals(FeederTest) is defined in FeederTest.EqualsAndRandomizeMiniHar.cs


        #endregion
    }
}
