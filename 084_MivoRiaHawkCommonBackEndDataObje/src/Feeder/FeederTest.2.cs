/*
 * Holds one test's configuration as a serializable data object layered over FeederTestFlyweight.
 * An instance can be built empty, from an id, from an Entity Framework Test row plus its optional
 * TestRequestData row, or as a copy of another FeederTest. Most string and byte-array properties
 * store through ConfigParameter.SetMember, with a per-field limit and a randomize key. Version
 * handling fixes the current full version at 41. GetVersionParameters picks a flyweight version
 * before building this type's parameter set. A static comparison orders tests by how long their
 * real user URL and URL are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Objects.Registration;

#pragma warning disable 1591

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest
        : FeederTestFlyweight, IEquatable<FeederTest>
            , IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls
            , IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations
            , ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        /// <summary>
        /// Leaves every field at its initializer: full version 41, advanced-setting type 1 (the
        /// value the Specific view tests for) and test version 1.
        /// </summary>
        public FeederTest()
        {
        }

        /// <summary>
        /// Passes the id to the flyweight base; the field initializers supply the same defaults as
        /// the parameterless constructor.
        /// </summary>
        public FeederTest(long id)
            : base(id)
        {
        }

        /// <summary>
        /// 41 is the current full version, the same number passed to ValidateVersionForReading in
        /// the VersionFull setter and to RandomizeUtility in GetVersionParameters, so these three
        /// must change together.
        /// </summary>
        private byte _versionFull = 41;
        /// <summary>
        /// Type id 1 is the value UtilizeAdvancedSettingSpecific checks for, and 0 is the value
        /// UtilizeAdvancedSettingParent checks for.
        /// </summary>
        private byte _utilizeAdvancedSettingTypeId = 1; // Specific
        private byte _testVersion = 1;

        /// <summary>
        /// Maps the database columns into fields. Nullable columns are mostly coalesced to 0 or to
        /// a fixed default, so the object never holds null where its field type is not nullable.
        /// requestData may be null: then RequestPostData and ApiTransactionScriptType stay null.
        /// </summary>
        public FeederTest(Common.DataObjectsEF.Test data, Common.DataObjectsEF.TestRequestData requestData)
            : base(data)
        {
            _versionFull = 41;
            _utilizeAdvancedSettingTypeId = 1;
            _testVersion = 1;
            // The row's version replaces the default of 1 that was set just above.
            _testVersion = data.Version;
            _testTypeId = data.TestTypeId;
            _startTime = data.StartTime;
            // A missing end time becomes DateTime.MinValue rather than null, so code that reads
            // EndTime must treat MinValue as "no end".
            _endTime = data.EndTime ?? DateTime.MinValue;
            _url = data.Url;
            _realUserUrl = data.RealUserUrl;
            _httpMethodTypeId = data.HttpMethodTypeId;
            // Assigned through the property rather than the field, so the post data passes through
            // SetMember with its 65535 limit and the NoTrim option.
            RequestPostData = requestData?.Data;
            // A null format type id is cast from 0, giving whichever enum member has the value 0.
            _requestPostDataFormatType = (AvailableTextFormatType) (data.RequestPostDataFormatTypeId ?? 0);
            _additionalConfigurationData = data.AdditionalConfigurationData;
            _apiPostUrlRealTime = data.ApiPostUrlRealTime;
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType) (data.ApiPostUrlRealTimeFormatTypeId ?? 0);
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = data.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            _apiPushTemplateRealTimeId = data.ApiPushTemplateRealTimeId;
            _applicationVersionId = data.ApplicationVersionId;
            _applicationVersionType = (AvailableApplicationVersionType?) data.ApplicationVersionTypeId;
            _authenticationMethodTypeId = (data.AuthenticationMethodTypeId ?? 0);
            _authenticationPassword = data.AuthenticationPassword;
            _authenticationPasswordKey = data.AuthenticationPasswordKey;
            // Assigned through the property because its setter also sets _hasEncryptedUserName.
            // The password key is loaded on the previous line, and the flag is computed only at
            // the moment of setting, so the key must come first.
            AuthenticationUserName = data.AuthenticationUserName;
            _runMinuteBitFlags = data.RunMinuteBitFlags ?? 0;
            _testScheduleId = data.TestScheduleId ?? 0;
            _maintenanceScheduleId = data.MaintenanceScheduleId ?? 0;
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
            // Clamps the query type before narrowing to ushort. For example, 40000 becomes 32769
            // and 28 stays 28; a null column gives 0.
            _dnsQueryTypeId = (ushort) Math.Min(32769, data.DnsQueryTypeId ?? 0);
            _emulatedPlusUserAgentType = data.EmulatedPlusUserAgentTypeId ?? 0;
            _height = data.Height ?? 0;
            HttpSettingsId = data.HttpSettingsId;
            _width = data.Width ?? 0;
            _waitForNoRequestOverride = data.WaitForNoRequestOverride ?? 0;
            MaxStepRuntimeSecOverride = data.MaxStepRuntimeSecOverride ?? 0;
            _displayTestType = (AvailableDisplayTestType) data.DisplayTestTypeId;
            SubscribeTopic = data.SubscribeTopic;
            PublishTopic = data.PublishTopic;
            PublishMessage = data.PublishMessage;
            _certificateThumbprint = data.CertificateThumbprint;
            _publicKeyThumbprint = data.PublicKeyThumbprint;
            // Taken from the request row, not the test row, so it is null whenever requestData is
            // null.
            _apiTransactionScriptType = (AvailableApiTransactionScriptType?) requestData?.ApiTransactionScriptTypeId;
            _fileReferenceId = data.FileReferenceId;
            ContinuousFrequencyMSec = data.ContinuousFrequencyMSec;
            DnsQueryAttempts = data.DnsQueryAttempts;
            DnsQueryTimeout = data.DnsQueryTimeout;
            _dscpValue = data.DscpValue;
            _ecnValue = data.EcnValue;
            // Null columns fall back to 20 last-hop probes, 3 pings per hop and a threshold of 6
            // failing hops, instead of 0.
            _lastHopProbeCount = data.LastHopProbeCount ?? 20;
            _pingsPerHop = data.PingsPerHop ?? (byte) 3;
            _thresholdForContinuousFailingHops = data.ThresholdForContinuousFailingHops ?? 6;
            DataWebhookPushApiEndpointId = data.DataWebhookPushApiEndpointId ?? 0;
        }

        /// <summary>
        /// Copies every setting from another instance. Collections, the synthetic-location
        /// dictionary and the mini HAR log are rebuilt as new containers, so adding to or removing
        /// from the copy leaves the source untouched. Their elements are still shared.
        /// ClientObject, DivisionObject, ProductObject, PushApiEndpointObject and
        /// ApiPushTemplateObject are assigned by reference.
        /// </summary>
        public FeederTest(FeederTest copyFrom)
            : base(copyFrom)
        {
            _versionFull = 41;
            _utilizeAdvancedSettingTypeId = 1;
            _testVersion = 1;
            // Goes through the private setter, so the source's version is checked by
            // ValidateVersionForReading against 41.
            VersionFull = copyFrom.VersionFull;
            AdditionalConfigurationData = copyFrom.AdditionalConfigurationData;
            // A null alert group on the source leaves the copy's alert group unset rather than
            // creating an empty one.
            if (copyFrom.AlertGroupApiRealTimeSummaryObject != null)
                AlertGroupApiRealTimeSummaryObject = new FeederAlertGroup(copyFrom.AlertGroupApiRealTimeSummaryObject, true);
            ApiPostUrlRealTime = copyFrom.ApiPostUrlRealTime;
            ApiPostUrlRealTimeFormatType = copyFrom.ApiPostUrlRealTimeFormatType;
            ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = copyFrom.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            ApiPushTemplateRealTimeId = copyFrom.ApiPushTemplateRealTimeId;
            ApiPushTemplateObject = copyFrom.ApiPushTemplateObject;
            ApiTransactionScriptType = copyFrom.ApiTransactionScriptType;
            ApplicationVersionId = copyFrom.ApplicationVersionId;
            ApplicationVersionType = copyFrom.ApplicationVersionType;
            AuthenticationMethodTypeId = copyFrom.AuthenticationMethodTypeId;
            AuthenticationPassword = copyFrom.AuthenticationPassword;
            AuthenticationPasswordKey = copyFrom.AuthenticationPasswordKey;
            AuthenticationUserName = copyFrom.AuthenticationUserName;
            CaptureSnapshotFilmStripFreq = copyFrom.CaptureSnapshotFilmStripFreq;
            // The byte arrays for certificate data, certificate thumbprint and mini HAR gzip are
            // passed to ObjectUtility.Clone by ref instead of being assigned. Other byte arrays,
            // such as the authentication password, go through their setters.
            ObjectUtility.Clone(copyFrom._certificateData, ref _certificateData);
            CertificateIsActive = copyFrom.CertificateIsActive;
            ObjectUtility.Clone(copyFrom._certificateThumbprint, ref _certificateThumbprint);
            ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
            ClientObject = copyFrom.ClientObject;
            CrossLevelTestBitFlags = copyFrom.CrossLevelTestBitFlags;
            DataWebhookPushApiEndpointId = copyFrom.DataWebhookPushApiEndpointId;
            // The SortedDictionary copy keeps the key ordering by short location id, and a null
            // source dictionary stays null.
            if (copyFrom._dictionarySyntheticLocationIds != null)
                _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>(copyFrom._dictionarySyntheticLocationIds);
            DivisionObject = copyFrom.DivisionObject;
            DisplayTestType = copyFrom.DisplayTestType;
            DnsQueryAttempts = copyFrom.DnsQueryAttempts;
            DnsQueryTimeout = copyFrom.DnsQueryTimeout;
            DnsQueryTypeId = copyFrom.DnsQueryTypeId;
            DscpValue = copyFrom.DscpValue;
            EcnValue = copyFrom.EcnValue;
            // Copied through the field, so no setter logic runs for the user agent type.
            _emulatedPlusUserAgentType = copyFrom._emulatedPlusUserAgentType;
            EndTime = copyFrom.EndTime;
            FileReferenceId = copyFrom.FileReferenceId;
            FtpTestBitFlags = copyFrom.FtpTestBitFlags;
            FtpTestUploadFileSize = copyFrom.FtpTestUploadFileSize;
            // Overwrites the flag that the AuthenticationUserName setter computed a few lines
            // earlier. This way the copy carries the source's exact value, whatever the setter
            // derived from the fields as they stood at that point.
            _hasEncryptedUserName = copyFrom._hasEncryptedUserName;
            Height = copyFrom.Height;
            HttpMethodTypeId = copyFrom.HttpMethodTypeId;
            HttpSettingsId = copyFrom.HttpSettingsId;
            IsBgpTestIPv6 = copyFrom.IsBgpTestIPv6;
            IsSelfZonePatternInRegexFormat = copyFrom.IsSelfZonePatternInRegexFormat;
            LastHopProbeCount = copyFrom.LastHopProbeCount;
            if (copyFrom.ListApiRealTimeSummaryAlertGroupItems != null)
                ListApiRealTimeSummaryAlertGroupItems = new List<FeederAlertGroupItem>(copyFrom.ListApiRealTimeSummaryAlertGroupItems);
            if (copyFrom._listAuthenticationIds != null)
                _listAuthenticationIds = new List<int>(copyFrom._listAuthenticationIds);
            if (copyFrom._listProxyConfigIds != null)
                _listProxyConfigIds = new List<int>(copyFrom._listProxyConfigIds);
            if (copyFrom._listBulkUrls != null)
                _listBulkUrls = new List<string>(copyFrom._listBulkUrls);
            if (copyFrom._listCustomTestDataElementIds != null)
                _listCustomTestDataElementIds = new List<int>(copyFrom._listCustomTestDataElementIds);
            if (copyFrom._listRequestHeaders != null)
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(copyFrom._listRequestHeaders);
            if (copyFrom._listSyntheticLocationGroupIds != null)
                _listSyntheticLocationGroupIds = new List<int>(copyFrom._listSyntheticLocationGroupIds);
            if (copyFrom._listTargetedPopulationIds != null)
                _listTargetedPopulationIds = new List<short>(copyFrom._listTargetedPopulationIds);
            MaintenanceScheduleId = copyFrom.MaintenanceScheduleId;
            MaxStepRuntimeSecOverride = copyFrom.MaxStepRuntimeSecOverride;
            ObjectUtility.Clone(copyFrom._miniHarGzip, ref _miniHarGzip);
            if (copyFrom._miniHarLog != null)
                _miniHarLog = new MiniHarLog(copyFrom._miniHarLog);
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
            TestType = copyFrom.TestType;
            TestTypeId = copyFrom.TestTypeId;
            TestVersion = copyFrom.TestVersion;
            ThresholdForContinuousFailingHops = copyFrom.ThresholdForContinuousFailingHops;
            Url = copyFrom.Url;
            UtilizeCustomTestDataSettingTypeId = copyFrom.UtilizeCustomTestDataSettingTypeId;
            UtilizeAdvancedSettingTypeId = copyFrom.UtilizeAdvancedSettingTypeId;
            UtilizeRequestSettingTypeId = copyFrom.UtilizeRequestSettingTypeId;
            UtilizeScheduleSettingTypeId = copyFrom.UtilizeScheduleSettingTypeId;
            // Assigns VersionFull again with the same validated value; the result matches the
            // assignment at the top of the constructor.
            VersionFull = copyFrom.VersionFull;
            WaitForNoRequestOverride = copyFrom.WaitForNoRequestOverride;
            Width = copyFrom.Width;
        }

        /// <summary>
        /// Chooses the base parameter version from this type's version: above 22 it uses flyweight
        /// version 7, otherwise 3. For example, version 41 gives 7 and version 20 gives 3. The
        /// flyweight's parameters then feed RandomizeUtility with 41 as the current version and
        /// "FeederTest.Version" as the key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            byte flyweightVersion = version > 22 ? (byte) 7 : (byte) 3;
            var parametersFlyweight = FeederTestFlyweight.GetVersionParameters(flyweightVersion, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersFlyweight, 41, "FeederTest.Version");
        }

        [DataMember]
        public string PublishTopic
        {
            get { return _publishTopic; }
            // Topics are limited to 255 by SetMember, and PublishTopic and SubscribeTopic share
            // that limit.
            set { ConfigParameter.SetMember(ref _publishTopic, value, 255, RandomizePublishTopicKey); }
        }

        /// <summary>
        /// Marked IgnoreDataMember, so the data contract serializer does not carry the real user
        /// URL. It is still filled by both constructors.
        /// </summary>
        [IgnoreDataMember]
        public string RealUserUrl
        {
            get { return _realUserUrl; }
            set
            {
                // Passes the ToLower option along with a 512 limit, unlike Url, which is given
                // 2048 and no options.
                ConfigParameter.SetMember(ref _realUserUrl, value, 512, RandomizeRealUserUrlKey, ConfigParameter.SetMemberOptions.ToLower);
            }
        }

        [DataMember]
        public string RequestPostData
        {
            get { return _requestPostData; }
            set
            {
                // NoTrim is passed so that leading and trailing whitespace in the post body goes
                // through SetMember as given. The 65535 limit is the largest passed by any setter
                // here.
                ConfigParameter.SetMember(ref _requestPostData, value, 65535, RandomizeRequestPostDataKey, ConfigParameter.SetMemberOptions.NoTrim);
            }
        }

        [DataMember]
        public AvailableTextFormatType RequestPostDataFormatType
        {
            get { return _requestPostDataFormatType; }
            set { _requestPostDataFormatType = value; }
        }

        [DataMember]
        public int? SelfZoneRegexFlags
        {
            get { return _selfZoneRegexFlags; }
            set { _selfZoneRegexFlags = value; }
        }

        [DataMember]
        public string SelfZonePattern
        {
            get { return _selfZonePattern; }
            set { ConfigParameter.SetMember(ref _selfZonePattern, value, 1024, RandomizeSelfZonePatternKey); }
        }

        [DataMember]
        public string SubscribeTopic
        {
            get { return _subscribeTopic; }

            set { ConfigParameter.SetMember(ref _subscribeTopic, value, 255, RandomizeSubscribeTopicKey); }
        }

        [DataMember]
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        [DataMember]
        public long TestBitFlags
        {
            get { return _testBitFlags; }
            set { _testBitFlags = value; }
        }

        [DataMember]
        public int TestScheduleId
        {
            get { return _testScheduleId; }
            set { _testScheduleId = value; }
        }

        /// <summary>
        /// A typed view over the same _testTypeId byte that TestTypeId exposes. It is excluded from
        /// serialization, so only the byte goes over the wire; setting either property changes
        /// both.
        /// </summary>
        [IgnoreDataMember]
        public AvailableTestType TestType
        {
            get { return (AvailableTestType) _testTypeId; }
            set { _testTypeId = (byte) value; }
        }

        [DataMember]
        public AvailableApiTransactionScriptType? ApiTransactionScriptType
        {
            get { return _apiTransactionScriptType; }
            set { _apiTransactionScriptType = value; }
        }

        [DataMember]
        public byte TestTypeId
        {
            get { return _testTypeId; }
            set { _testTypeId = value; }
        }

        [DataMember]
        public byte TestVersion
        {
            get { return _testVersion; }
            set { _testVersion = value; }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey); }
        }

        [DataMember]
        public byte UtilizeCustomTestDataSettingTypeId
        {
            get { return _utilizeCustomTestDataSettingTypeId; }
            set { _utilizeCustomTestDataSettingTypeId = value; }
        }

        /// <summary>
        /// 0 means the custom test data setting comes from the parent, and 1 means the test has its
        /// own. Any other stored byte makes both this and the Specific view false.
        /// </summary>
        public bool UtilizeCustomTestDataSettingParent
        {
            get { return _utilizeCustomTestDataSettingTypeId == 0; }
        }

        public bool UtilizeCustomTestDataSettingSpecific
        {
            get { return _utilizeCustomTestDataSettingTypeId == 1; }
        }

        [DataMember]
        public byte UtilizeAdvancedSettingTypeId
        {
            get { return _utilizeAdvancedSettingTypeId; }
            set { _utilizeAdvancedSettingTypeId = value; }
        }

        /// <summary>
        /// The same 0/1 encoding as the custom-test-data pair. The field's initializer of 1 makes a
        /// new instance report Specific until it is loaded.
        /// </summary>
        public bool UtilizeAdvancedSettingParent
        {
            get { return _utilizeAdvancedSettingTypeId == 0; }
        }

        public bool UtilizeAdvancedSettingSpecific
        {
            get { return _utilizeAdvancedSettingTypeId == 1; }
        }

        [DataMember]
        public byte UtilizeRequestSettingTypeId
        {
            get { return _utilizeRequestSettingTypeId; }
            set { _utilizeRequestSettingTypeId = value; }
        }

        public bool UtilizeRequestSettingParent
        {
            get { return _utilizeRequestSettingTypeId == 0; }
        }

        public bool UtilizeRequestSettingSpecific
        {
            get { return _utilizeRequestSettingTypeId == 1; }
        }

        [DataMember]
        public byte UtilizeScheduleSettingTypeId
        {
            get { return _utilizeScheduleSettingTypeId; }
            set { _utilizeScheduleSettingTypeId = value; }
        }

        public bool UtilizeScheduleSettingParent
        {
            get { return _utilizeScheduleSettingTypeId == 0; }
        }

        public bool UtilizeScheduleSettingSpecific
        {
            get { return _utilizeScheduleSettingTypeId == 1; }
        }

        [DataMember]
        public byte VersionFull
        {
            get { return _versionFull; }
            // Private, so outside code cannot set the version. Every assignment, including those
            // from deserialization and the copy constructor, is validated against 41.
            private set { _versionFull = BaseVersionedData.ValidateVersionForReading(value, 41); }
        }

        [DataMember]
        public short WaitForNoRequestOverride
        {
            get { return _waitForNoRequestOverride; }
            set { _waitForNoRequestOverride = value; }
        }

        [DataMember]
        public short Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [DataMember]
        public List<string> ListBulkUrls
        {
            get { return _listBulkUrls; }
            set { _listBulkUrls = value; }
        }

        [DataMember]
        public byte AuthenticationMethodTypeId
        {
            get { return _authenticationMethodTypeId; }
            set { _authenticationMethodTypeId = value; }
        }

        public byte[] AuthenticationPassword
        {
            get { return _authenticationPassword; }
            set
            {
                ConfigParameter.SetMember(ref _authenticationPassword, value, 64, RandomizeAuthenticationPasswordKey);
            }
        }

        public byte[] AuthenticationPasswordKey
        {
            get { return _authenticationPasswordKey; }
            set
            {
                // Uses a literal key string where the neighbouring setters pass a Randomize
                // constant, with the same 64 limit as the password.
                ConfigParameter.SetMember(ref _authenticationPasswordKey, value, 64, "FeederTest.AuthenticationPasswordKey");
            }
        }

        public string AuthenticationUserName
        {
            get { return _authenticationUserName; }
            set
            {
                // After storing, the flag is true only when the stored name is non-empty and
                // HasAuthenticationPasswordKey holds. Setting the key later does not refresh the
                // flag, so assign the key before the name.
                ConfigParameter.SetMember(ref _authenticationUserName, value, 128, RandomizeAuthenticationUserNameKey);
                _hasEncryptedUserName = !string.IsNullOrEmpty(_authenticationUserName) && HasAuthenticationPasswordKey;
            }
        }

        [DataMember]
        public byte[] CertificateData
        {
            get { return _certificateData; }
            set { _certificateData = value; }
        }

        [DataMember]
        public byte[] CertificateThumbprint
        {
            get { return _certificateThumbprint; }
            set
            {
                ConfigParameter.SetMember(ref _certificateThumbprint, value, 255, RandomizeCertificateThumbprintKey);
            }
        }

        [DataMember]
        public byte? DnsQueryAttempts { get; set; }

        [DataMember]
        public short? DnsQueryTimeout { get; set; }

        [DataMember]
        public byte? DscpValue
        {
            get { return _dscpValue; }
            set { _dscpValue = value; }
        }

        [DataMember]
        public byte? EcnValue
        {
            get { return _ecnValue; }
            set { _ecnValue = value; }
        }

        public AvailableIpEcn? IpEcnValue
        {
            get
            {
                var currentEchValue = EcnValue;
                // Null EcnValue gives null; otherwise the raw byte is cast to AvailableIpEcn with
                // no range check, so 2 becomes whichever member has the value 2.
                return currentEchValue.HasValue ? (AvailableIpEcn)currentEchValue.GetValueOrDefault() : (AvailableIpEcn?) null;
            }
        }

        /// <summary>
        /// Read-only; it changes only through the AuthenticationUserName setter or the copy
        /// constructor.
        /// </summary>
        public bool HasEncryptedUserName
        {
            get { return _hasEncryptedUserName; }
        }

        [DataMember]
        public int CrossLevelTestBitFlags
        {
            get { return _crossLevelTestBitFlags; }
            set { _crossLevelTestBitFlags = value; }
        }

        /// <summary>
        /// Overrides the base capacity with a fixed 101.
        /// </summary>
        public override int DictionaryCapacity
        {
            get { return 101; }
        }

        public IDictionary<short, FeederSyntheticLocation> DictionarySyntheticLocations
        {
            get { return null; }
        }

        [DataMember]
        public byte LastHopProbeCount
        {
            get { return _lastHopProbeCount; }
            set { _lastHopProbeCount = value; }
        }

        [DataMember]
        public IList<int> ListAuthenticationIds
        {
            get { return _listAuthenticationIds; }
            set
            {
            }
        }

        /// <summary>
        /// Exposes the base Id under the name ObjectId.
        /// </summary>
        public long ObjectId
        {
            get { return Id; }
        }

        [DataMember]
        public byte PingsPerHop
        {
            get { return _pingsPerHop; }
            set { _pingsPerHop = value; }
        }

        [DataMember]
        public byte RoundRobinAmount
        {
            get { return _roundRobinAmount; }
            set { _roundRobinAmount = value; }
        }

        [DataMember]
        public AvailableRoundRobinType RoundRobinType
        {
            get { return _roundRobinType; }
            set { _roundRobinType = value; }
        }

        [DataMember]
        public long RunMinuteBitFlags
        {
            get { return _runMinuteBitFlags; }
            set { _runMinuteBitFlags = value; }
        }

        public ITestRunSettings TestRunSettings
        {
            get { return null; }
        }

        public int? FileReferenceId
        {
            get { return _fileReferenceId; }
            set { _fileReferenceId = value; }
        }

        [DataMember]
        public byte ThresholdForContinuousFailingHops
        {
            get { return _thresholdForContinuousFailingHops; }
            set { _thresholdForContinuousFailingHops = value; }
        }

        public List<short> ListTargetedPopulationIds
        {
            get { return _listTargetedPopulationIds; }
            set { _listTargetedPopulationIds = value; }
        }

        [DataMember]
        public bool CertificateIsActive { get; set; }

        [DataMember]
        public IList<int> ListProxyConfigIds
        {
            get { return _listProxyConfigIds; }
            // Keeps the same instance when given a List<int>, so later changes by the caller show
            // up here. Any other IList is copied into a new List, and null stays null.
            set { _listProxyConfigIds = value as List<int> ?? value?.ToList(); }
        }

        /// <summary>
        /// Usable as a Comparison&lt;FeederTest&gt;; it sorts the longest real user URL first. Null
        /// URLs count as length 0. For example, lengths 25 and 10 make the 25 come first.
        /// </summary>
        public static int CompareRealUserUrlPatternLengths(FeederTest test1, FeederTest test2)
        {
            // Compares the lengths of the real user URLs first.
            var length1 = (test1._realUserUrl ?? string.Empty).Length;
            var length2 = (test2._realUserUrl ?? string.Empty).Length;
            // The operands are reversed (length2 against length1) to give descending order, so a
            // positive result puts test2 ahead.
            var diff = length2.CompareTo(length1);

            if (diff != 0)
                return diff;

            // Reached only when the real user URL lengths tie; the plain URL lengths are then
            // compared, also longest first.
            length1 = (test1._url ?? string.Empty).Length;
            length2 = (test2._url ?? string.Empty).Length;
            diff = length2.CompareTo(length1);

            // With both lengths tied, ascending Id breaks the tie, so tests with distinct ids
            // always get a fixed relative order.
            if (diff == 0)
                diff = test1.Id.CompareTo(test2.Id);

            return diff;
        }

        private object _lockMiniHarLog = new object();
    }
}
