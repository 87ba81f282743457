/*
 * Builds the per-location form of a synthetic test from a feeder test definition plus location,
 * client, division, push-endpoint, authentication and node-to-node inputs, copying some values
 * directly and deriving others through helper adjustments whose order matters. A copy constructor
 * duplicates an existing instance field by field and clones its lists and byte arrays. Static
 * members register process-wide configuration switches read by later constructions, filter
 * node-to-node target lists against the location that will run the test, and test single bits in
 * test and FTP flag words, where flag value N maps to bit N-1.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Defines a test that will run in a synthetic location.
    /// </summary>
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition,
        IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        #region Constructor
        /// <summary>
        /// Creates a synthetic node test based on test definition instance and synthetic location bandwidth test values.
        /// </summary>
        public SyntheticNodeTest
        (
            FeederTest test
            , FeederAlertGroup alertGroup
            , FeederAlertGroup apiRealTimeSummaryAlertGroup
            , FeederDivision division
            , FeederClient client
            , IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders
            , IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements
            , DateTime reportWindowTime
            , DateTime actualRuntime
            , DateTime expectedRuntime
            , RunMinutes runMinutes
            , byte authenticationMethodTypeId
            , string authenticationUserName
            , bool hasEncryptedUserName
            , byte[] authenticationPassword
            , byte[] authenticationPasswordKey
            , IList<FeederAuthentication> listAuthenticationUsernamePasswords
            , IAssociatedAdvancedSettings associatedAdvancedSettings = null
            , short syntheticLocationId = 0
            , FeederBandwidthThrottleSettings bandwidthThrottleSettings = null
            , string syntheticLocationIpAddress = null
            , AvailableSyntheticNetworkType? syntheticNetworkType = null
            , string emulatedPlusUserAgentString = null
            , string monitorVersion = null
            , FeederPushApiEndpoint pushApiEndpoint = null
            , IList<NodeToNodeInfo> listNodeToNodeInfo = null
            , IList<FeederAuthentication> listAuthenticationTokens = null
            , bool isSyntheticAgentFull = true
            , List<FeederProxyConfig> listProxyConfigs = null
            )
        {
            _testId = test.Id;
            _testVersion = test.TestVersion;
            Url = test.Url;
            DisplayTestType = test.DisplayTestType;
            _divisionId = test.DivisionId;
            // True when the actual runtime is no more than
            // AlertTriggerRecentChangeThresholdSeconds after the test's change date. For example,
            // with a threshold of 300 and a change 120 seconds before the runtime, 120 <= 300
            // gives true. A change date later than the runtime gives negative seconds, which also
            // counts as recent. The value is passed to both alert group assignments below.
            var doRecentChange = (actualRuntime - test.ChangeDate).TotalSeconds <= AlertTriggerRecentChangeThresholdSeconds;
            RequestPostData = test.RequestPostData;
            _requestPostDataFormatType = test.RequestPostDataFormatType;
            _reportWindowTime = reportWindowTime;
            _actualRuntime = actualRuntime;
            _expectedRuntime = expectedRuntime;
            _runMinutesFrequency = (int)runMinutes;
            _httpMethodTypeId = test.HttpMethodTypeId;
            _authenticationMethodTypeId = authenticationMethodTypeId;
            AuthenticationUserName = authenticationUserName;
            AuthenticationPassword = authenticationPassword;
            AuthenticationPasswordKey = authenticationPasswordKey;
            _hasEncryptedUserName = hasEncryptedUserName;
            _monitorTypeBitFlags = test.MonitorTypeBitFlags;
            TestTypeId = test.TestTypeId;
            _ftpTestBitFlags = test.FtpTestBitFlags;
            FtpTestUploadFileSize = test.FtpTestUploadFileSize;
            PingOverride = test.PingOverride;
            _dnsQueryTypeId = test.DnsQueryTypeId;
            TestName = test.Name;
            _emulatedPlusUserAgentType = test.EmulatedPlusUserAgentTypeId;
            // A missing ping attempt count or buffer size becomes 0 rather than leaving a nullable
            // value on the instance.
            _pingAttempts = test.PingAttempts ?? default(byte);
            _pingBufferSize = test.PingBufferSize ?? default(int);
            _syntheticLocationId = syntheticLocationId;
            _syntheticLocationIpAddress = syntheticLocationIpAddress;
            _bandwidthThrottleSettings = bandwidthThrottleSettings;
            _emulatedPlusUserAgentString = emulatedPlusUserAgentString;
            _monitorVersion = monitorVersion;
            _monitorVersionType = test.ApplicationVersionType ?? AvailableApplicationVersionType.Production; // Default to production if not set
            _certificateThumbprint = test.CertificateThumbprint;
            _publicKeyThumbprint = test.PublicKeyThumbprint;
            _apiTransactionScriptType = test.ApiTransactionScriptType;
            // Labels and proxy configurations are taken through ObjectUtility.Clone into the
            // instance's own fields.
            ObjectUtility.Clone(test.Labels, out _listLabels);
            ObjectUtility.Clone(listProxyConfigs, out _listProxyConfig);

            // Monitor Version is not set but Monitor version type is set to Beta, set to version type to production.
            if (string.IsNullOrEmpty(_monitorVersion) && _monitorVersionType.HasValue && (_monitorVersionType.Value == AvailableApplicationVersionType.Beta))
                _monitorVersionType = AvailableApplicationVersionType.Production;

            // An explicit advanced-settings object takes precedence. Otherwise the test definition
            // itself is passed as the settings source. This runs before the test-level flags are
            // OR-ed in, so those flags are added on top of whatever the settings applied.
            ApplyAssociatedAdvancedSettings(associatedAdvancedSettings ?? test);

            _testBitFlags |= test.TestLevelBitFlags;
            // The download limit and monitor type adjustments run before the RabbitMQ check below,
            // so that check sees the adjusted monitor type flags.
            AdjustMaxDownloadBytesViaClientFeatures(client, syntheticNetworkType);
            AdjustMonitorType(syntheticNetworkType);

            // Topic and message values are copied only when the adjusted monitor types include
            // RabbitMQ. Otherwise they are left unset.
            if (HasMonitorType(AvailableMonitorType.RabbitMQ))
            {
                SubscribeTopic = test.SubscribeTopic;
                PublishTopic = test.PublishTopic;
                PublishMessage = test.PublishMessage;
            }

            // Without a division, the parent id, parent type and cloud storage override keep their
            // defaults, and no insight dictionaries are set.
            if (division != null)
            {
                _divisionParentId = division.ObjectId;
                _divisionParentType = (AvailableObjectType)division.ObjectTypeId;
                _isUsingCloudStorageOverride = division.DoUseCloudStorage;
                SetDivisionInsightDictionaries(division);
            }

            // Real-time push settings, including the webhook alert group, are applied only for a
            // full synthetic agent that has an endpoint. Otherwise all of them stay unset.
            if (isSyntheticAgentFull && (null != pushApiEndpoint))
            {
                ApiPostUrlRealTime = pushApiEndpoint.Url;
                _apiPostUrlRealTimeFormatType = pushApiEndpoint.FormatType;
                AssignAlertGroupForSyntheticAgentWebhook(apiRealTimeSummaryAlertGroup, doRecentChange);
                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = pushApiEndpoint.CountPushAttemptsBeforeAlert;
                var templateId = pushApiEndpoint.TemplateId;
                // A template is looked up only for the customizer format when a template id is
                // present. A missing job instance or unknown id leaves the customized format data
                // and type untouched.
                if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.CustomizerFormat && templateId != null)
                {
                    var template = FeederApiPushTemplateJob.Instance?[templateId.Value];
                    if (null != template)
                    {
                        CustomizedFormatData = template.FormatData;
                        CustomizedFormatType = template.FormatType;
                    }
                }

                var listHeaderItems = pushApiEndpoint.ListRequestHeaders;
                // A null header list counts as zero headers, so nothing is allocated.
                var headerCount = listHeaderItems?.Count ?? 0;
                if (headerCount > 0)
                {
                    // At most 255 headers are kept. For example, an endpoint with 300 headers
                    // yields the first 255 in order, and the rest are dropped.
                    headerCount = Math.Min(headerCount, byte.MaxValue);
                    _listApiRealTimeSummaryRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(headerCount);
                    for (int i = 0; i < headerCount; i++)
                    {
                        // Each header is stored as its own Clone() result instead of the
                        // endpoint's instance.
                        _listApiRealTimeSummaryRequestHeaders.Add((FeederAssociatedRequestHeaderFlyweight)listHeaderItems[i].Clone());
                    }
                }
            }

            // The main alert group is assigned whether or not a push endpoint exists, using the
            // same recent-change result and agent mode.
            AssignAlertGroupForSyntheticAgent(alertGroup, doRecentChange, isSyntheticAgentFull);
            // Client and product adjustments to the test flags happen here, before the JsonSizeV22
            // check further down, so that check sees the adjusted flags.
            this.AdjustTestBitFlagsViaClientAndProductFeatures(client, test.ProductId);

            // A null or empty header list leaves _listRequestHeaders unset instead of creating an
            // empty list. The cap of 255 works as it does for the push headers.
            if (0 < (listRequestHeaders?.Count ?? 0))
            {
                int count = Math.Min(listRequestHeaders.Count, byte.MaxValue);
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(count);
                for (int i = 0; i < count; i++)
                    _listRequestHeaders.Add((FeederAssociatedRequestHeaderFlyweight)listRequestHeaders[i].Clone());
            }

            // Custom test data elements follow the same rule: null or empty leaves the field
            // unset, at most 255 are kept, and each is cloned.
            if (0 < (listCustomTestDataElements?.Count ?? 0))
            {
                int count = Math.Min(listCustomTestDataElements.Count, byte.MaxValue);
                _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(count);
                for (int i = 0; i < count; i++)
                    _listCustomTestDataElements.Add((FeederCustomTestDataElementFlyweight)listCustomTestDataElements[i].Clone());
            }

            // Credentials are keyed by AuthenticationAlias through the indexer, so a later
            // duplicate alias overwrites an earlier one. The dictionary can therefore hold fewer
            // entries than the 255 items read. A null alias makes the Dictionary indexer throw.
            if (0 < (listAuthenticationUsernamePasswords?.Count ?? 0))
            {
                int count = Math.Min(listAuthenticationUsernamePasswords.Count, byte.MaxValue);
                _dictionaryAuthenticationUsernamePasswords = new Dictionary<string, FeederAuthentication>(count);
                for (int i = 0; i < count; i++)
                {
                    var authUserPass = listAuthenticationUsernamePasswords[i];
                    _dictionaryAuthenticationUsernamePasswords[authUserPass.AuthenticationAlias] = (FeederAuthentication)authUserPass.Clone();
                }
            }
            // Runs after both the single credential fields and the username/password dictionary
            // are in place. The token dictionary below has not yet been built when this call runs.
            ApplyAuthentication();

            // Tokens use the same alias keying, overwrite rule and 255-item cap as the
            // username/password entries.
            if (0 < (listAuthenticationTokens?.Count ?? 0))
            {
                int count = Math.Min(listAuthenticationTokens.Count, byte.MaxValue);
                _dictionaryAuthenticationTokens = new Dictionary<string, FeederAuthentication>(count);
                for (int i = 0; i < count; i++)
                {
                    var token = listAuthenticationTokens[i];
                    _dictionaryAuthenticationTokens[token.AuthenticationAlias] = (FeederAuthentication)token.Clone();
                }
            }

            // Null when the location job has no instance or the id is unknown. The same lookup
            // feeds both the node-to-node filtering and the final flag adjustment.
            var syntheticLocationScheduledToRunTest = FeederSyntheticLocationJob.Instance?[_syntheticLocationId];

            var infoCount = listNodeToNodeInfo?.Count ?? 0;
            if (0 < infoCount)
            {
                // A non-null result can still be empty, for example when every entry targets this
                // location itself. DoVerifyOnError is still cleared in that case. A null result
                // leaves both the list and DoVerifyOnError as they were.
                var adjustedList = AdjustNodeToNodeInfoList(syntheticLocationScheduledToRunTest, listNodeToNodeInfo);
                if (null != adjustedList)
                {
                    _listNodeToNodeInfo = adjustedList;
                    DoVerifyOnError = false;
                }
            }
            // The file data dictionary gets exactly one entry, keyed by the reference id, and only
            // when the reference job resolves it.
            if (test.FileReferenceId.HasValue)
            {
                var fileReferenceId = test.FileReferenceId.Value;

                var fileReferenceCollection = FeederFileReferenceJob.Instance;
                var fileReference = fileReferenceCollection?[fileReferenceId];
                if (null != fileReference)
                {
                    _dictionaryFileData = new Dictionary<int, FileReferenceData> { { fileReferenceId, new FileReferenceData(fileReference) } };
                }
            }

            // ContinuousFrequencyMSec is set only when the JsonSizeV22 flag survived the earlier
            // flag adjustments. Heartbeat monitor types take the heartbeat frequency and also
            // clear DoWifi.
            if (this.HasTestFlag(AvailableTestFlag.JsonSizeV22))
            {
                if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHeartbeat))
                {
                    ContinuousFrequencyMSec = test.ContinuousFrequencyMSecToUseHeartbeat;
                    DoWifi = false;
                }
                else
                {
                    ContinuousFrequencyMSec = test.ContinuousFrequencyMSecToUse;
                }
            }

            // The node-based flag adjustment comes last, after every other flag change, and may
            // receive a null location.
            AdjustTestBitFlagsViaNode(syntheticLocationScheduledToRunTest);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SyntheticNodeTest(SyntheticNodeTest copyFrom)
            : base(copyFrom)
        {
            // Most values are copied straight from the source's fields. A few, such as
            // CertificateData, ContinuousFrequencyMSec, DnsQueryAttempts and PlaybackTime, go
            // through property setters or getters instead.
            _actualRuntime = copyFrom._actualRuntime;
            _actualRuntimeSpanOffset = copyFrom._actualRuntimeSpanOffset;
            _additionalConfigurationData = copyFrom._additionalConfigurationData;
            _apiPostUrlRealTime = copyFrom._apiPostUrlRealTime;
            _apiPostUrlRealTimeFormatType = copyFrom._apiPostUrlRealTimeFormatType;
            _customizedFormatType = copyFrom._customizedFormatType;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = copyFrom._apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            _apiTransactionScriptType = copyFrom._apiTransactionScriptType;
            _authenticationMethodTypeId = copyFrom._authenticationMethodTypeId;
            // The password and its key are byte arrays, so they are taken through
            // ObjectUtility.Clone rather than assigned directly.
            ObjectUtility.Clone(copyFrom._authenticationPassword, out _authenticationPassword);
            ObjectUtility.Clone(copyFrom._authenticationPasswordKey, out _authenticationPasswordKey);
            _authenticationPasswordOverride = copyFrom._authenticationPasswordOverride;
            _authenticationUserName = copyFrom._authenticationUserName;
            _captureSnapshotFilmStripFreq = copyFrom._captureSnapshotFilmStripFreq;
            CertificateData = copyFrom.CertificateData;
            _certificateThumbprint = copyFrom._certificateThumbprint;
            ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
            _customizedFormatData = copyFrom.CustomizedFormatData;
            _creationTime = copyFrom._creationTime;
            _divisionId = copyFrom._divisionId;
            _isUsingCloudStorageOverride = copyFrom.IsUsingCloudStorageOverride;
            _divisionParentId = copyFrom._divisionParentId;
            _divisionParentType = copyFrom._divisionParentType;
            DisplayTestType = copyFrom.DisplayTestType;
            _dnsQueryTypeId = copyFrom._dnsQueryTypeId;
            _expectedRuntime = copyFrom._expectedRuntime;
            _ftpTestBitFlags = copyFrom._ftpTestBitFlags;
            _ftpTestUploadFileSize = copyFrom._ftpTestUploadFileSize;
            _hasEncryptedUserName = copyFrom._hasEncryptedUserName;
            _height = copyFrom._height;
            _httpMethodTypeId = copyFrom._httpMethodTypeId;
            HttpSettingsId = copyFrom.HttpSettingsId;
            _instantaneousId = copyFrom._instantaneousId;
            _isAsync = copyFrom._isAsync;
            _isManual = copyFrom._isManual;
            _isSelfZonePatternInRegexFormat = copyFrom._isSelfZonePatternInRegexFormat;
            _maxDownloadBytes = copyFrom._maxDownloadBytes;
            _maxStepRuntimeSecOverride = copyFrom._maxStepRuntimeSecOverride;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _monitorVersion = copyFrom._monitorVersion;
            _monitorVersionId = copyFrom._monitorVersionId;
            _monitorVersionType = copyFrom._monitorVersionType;
            _groupNumber = copyFrom._groupNumber;
            _pingAttempts = copyFrom._pingAttempts;
            _pingBufferSize = copyFrom._pingBufferSize;
            _pingOverride = copyFrom._pingOverride;
            _publicKeyThumbprint = copyFrom._publicKeyThumbprint;
            _publishMessage = copyFrom._publishMessage;
            _publishTopic = copyFrom._publishTopic;
            _reportWindowTime = copyFrom._reportWindowTime;
            _requestPostData = copyFrom._requestPostData;
            _requestPostDataFormatType = copyFrom._requestPostDataFormatType;
            _runMinutesFrequency = copyFrom._runMinutesFrequency;
            _selfZonePattern = copyFrom._selfZonePattern;
            _selfZoneRegexFlags = copyFrom._selfZoneRegexFlags;
            _subscribeTopic = copyFrom._subscribeTopic;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticLocationIpAddress = copyFrom._syntheticLocationIpAddress;
            _testBitFlags = copyFrom._testBitFlags;
            _testId = copyFrom._testId;
            _testName = copyFrom._testName;
            _testTypeId = copyFrom._testTypeId;
            _testVersion = copyFrom._testVersion;
            _url = copyFrom._url;
            _waitForNoRequestOverride = copyFrom._waitForNoRequestOverride;
            _width = copyFrom._width;

            ObjectUtility.Clone(copyFrom._listLabels, out _listLabels);
            ObjectUtility.Clone(copyFrom._listProxyConfig, out _listProxyConfig);
            DnsQueryAttempts = copyFrom.DnsQueryAttempts;
            DnsQueryTimeout = copyFrom.DnsQueryTimeout;
            _dscpValue = copyFrom.DscpValue;
            _ecnValue = copyFrom._ecnValue;
            _lastHopProbeCount = copyFrom.LastHopProbeCount;
            _pingsPerHop = copyFrom.PingsPerHop;
            PlaybackTime = copyFrom.PlaybackTime;
            _thresholdForContinuousFailingHops = copyFrom.ThresholdForContinuousFailingHops;

            // Transaction steps, if any
            var transactionStepCount = copyFrom._listTransactionSteps?.Count ?? 0;
            // A null or empty step list in the source leaves _listTransactionSteps null here.
            // Otherwise each step is added as its own Clone() result.
            if (0 < transactionStepCount)
            {
                _listTransactionSteps = new List<SyntheticNodeTestTransactionStep>(transactionStepCount);
                for (int i = 0; i < transactionStepCount; i++)
                {
                    _listTransactionSteps.Add((SyntheticNodeTestTransactionStep)copyFrom._listTransactionSteps[i].Clone());
                }
            }

            // Both alert group lists are rebuilt through the shared helper with the same pair of
            // arguments, instead of being assigned from the source.
            AssignListAlertGroupItemsInternal(out _listAlertGroupItems, copyFrom._listAlertGroupItems, true, false);
            AssignListAlertGroupItemsInternal(out _listApiRealTimeSummaryAlertGroupItems, copyFrom._listApiRealTimeSummaryAlertGroupItems, true, false);

            // The remaining collections are copied last, after all scalar fields are set.
            CopyCollections(copyFrom);
        }
        #endregion

        /// <summary>
        /// Runs only when the garbage collector finalizes an instance, so the timing of the file
        /// deletion is not predictable. Every instance, including copies made by the copy
        /// constructor, has this finalizer.
        /// </summary>
        ~SyntheticNodeTest()
        {
            DeleteCertificateFile(); // Disposes of the certificate's file.
        }

        /// <summary>
        /// Adds parameters to config parameter container.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Each switch defaults to true. Its OnSetValue handler writes a static field, so a
            // change affects every instance constructed afterwards in the process, not only new
            // ones from one caller.
            var parameterApplyClientFeaturesForCaptureSettings = new ConfigParameter(ParameterApplyClientFeaturesForCaptureSettings, ParameterApplyClientFeaturesForCaptureSettingsDescription, true);
            parameterApplyClientFeaturesForCaptureSettings.OnSetValue += (sender, e) => _applyClientSettingsForCaptureSettings = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameterApplyClientFeaturesForCaptureSettings);

            var parameterApplyClientFeaturesForMonitorTypes = new ConfigParameter(ParameterApplyClientFeaturesForMonitorTypes, ParameterApplyClientFeaturesForMonitorTypesDescription, true);
            parameterApplyClientFeaturesForMonitorTypes.OnSetValue += (sender, e) => _applyClientSettingsForMonitorTypes = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameterApplyClientFeaturesForMonitorTypes);

            var parameterApplyClientFeaturesForNetworkTypes = new ConfigParameter(ParameterApplyClientFeaturesForNetworkTypes, ParameterApplyClientFeaturesForNetworkTypesDescription, true);
            parameterApplyClientFeaturesForNetworkTypes.OnSetValue += (sender, e) => _applyClientSettingsForNetworkTypes = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameterApplyClientFeaturesForNetworkTypes);

            // Stores the force-WiFi setting in the static _forceWifi field, using the same handler
            // pattern as the three switches above.
            var parameterForceWifiFlag = new ConfigParameter(ParameterForceWifiFlag, ParameterForceWifiFlagDescription, true);
            parameterForceWifiFlag.OnSetValue += (sender, e) => _forceWifi = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameterForceWifiFlag);

            // Integer parameters are checked against their limits objects, and their setters
            // assign static members. The playback default is narrowed to a byte before it is
            // stored.
            parameters.Add(new IntConfigParameter(ParameterAlertTriggerRecentChangeThresholdSeconds, ParameterAlertTriggerRecentChangeThresholdSecondsDescription, ParameterAlertTriggerRecentChangeThresholdSecondsLimits, x => AlertTriggerRecentChangeThresholdSeconds = x));
            parameters.Add(new IntConfigParameter(ParameterDefaultPlaybackTimeSec, ParameterDefaultPlaybackTimeSecDescription, ParameterDefaultPlaybackTimeSecLimits, x => DefaultPlaybackTimeSec = (byte)x));
        }

        #region Node to Node
        /// <summary>
        /// Adjusts the list of node to nodes, if any, into a valid list.
        /// </summary>
        /// <param name="syntheticLocationScheduledToRunTest"> Synthetic location scheduled to run test ( Source Node ) </param>
        /// <param name="listNodeToNodeInfo"> List of node to node information , if any </param>
        /// <returns> <b>null</b> or empty list, or a valid list if there is at least one element </returns>
        [PublicAPI]
        public static List<NodeToNodeInfo> AdjustNodeToNodeInfoList(FeederSyntheticLocation syntheticLocationScheduledToRunTest, IList<NodeToNodeInfo> listNodeToNodeInfo)
        {
            // Returns null when the scheduling location is unknown or the list is null or empty,
            // so callers leave their existing node-to-node state alone.
            if (null == syntheticLocationScheduledToRunTest || 0 == (listNodeToNodeInfo?.Count ?? 0)) return null;

            // A location that is not public-and-outside-cloud skips destination filtering. Only
            // self entries are removed, and the 255 cap is applied.
            if (!syntheticLocationScheduledToRunTest.IsPublicAndNotInCloud) return PrepareNodeToNodeList(listNodeToNodeInfo, syntheticLocationScheduledToRunTest.Id);

            // Node scheduled to run the test is public and not in the cloud. All targeted nodes (destinations) besides self must not be public non-cloud nodes.
            IList<NodeToNodeInfo> listFilteredNodeToNodeInfo = new List<NodeToNodeInfo>(listNodeToNodeInfo.Count);
            // Every entry is examined before any cap is applied. For example, with source 5 and
            // targets 5, 7 (private), 9 (public non-cloud) and 12 (unknown to the job), only 7 is
            // kept.
            foreach (var info in listNodeToNodeInfo)
            {
                // The node id is narrowed to short for the location lookup. An unknown id yields
                // null and the entry is skipped.
                var destinationNode = FeederSyntheticLocationJob.Instance?[(short)info.NodeId];
                if (null != destinationNode && info.NodeId != syntheticLocationScheduledToRunTest.Id && !destinationNode.IsPublicAndNotInCloud) // Destination node is known, is not self and is not a public non-cloud node.
                {
                    listFilteredNodeToNodeInfo.Add(info); // Qualified destination nodes.
                }
            }

            // The filtered list still passes through the shared preparation step, which returns
            // null when filtering left nothing.
            return PrepareNodeToNodeList(listFilteredNodeToNodeInfo, syntheticLocationScheduledToRunTest.Id);
        }

        private static List<NodeToNodeInfo> PrepareNodeToNodeList(IList<NodeToNodeInfo> listNodeToNodeInfo, short syntheticLocationId)
        {
            // Empty input yields null, but input made up only of self entries yields an empty
            // list.
            if (0 == (listNodeToNodeInfo?.Count ?? 0)) return null;

            // The 255 cap is applied to the input before self entries are removed. With 300
            // entries and self at index 0, the result has 254 entries.
            var listLength = Math.Min(listNodeToNodeInfo.Count, byte.MaxValue);
            var listToReturn = new List<NodeToNodeInfo>(listLength);
            for (int i = 0; i < listLength; i++)
            {
                var info = listNodeToNodeInfo[i];
                if (info.NodeId != syntheticLocationId)
                    listToReturn.Add(new NodeToNodeInfo(info));
            }

            return listToReturn;
        }

        #endregion

        /// <summary>
        /// Get the version parameters.
        /// </summary>
        [PublicAPI]
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, passing the requested version, the parameters, a
            // fixed numeric argument and this class's RandomizeVersionKey.
            return RandomizeUtility.GetVersionParameters(version, parameters, 62, RandomizeVersionKey);
        }

        /// <summary>
        /// Is test flag set?
        /// </summary>
        /// <param name="testBitFlags"> test bit flag? </param>
        /// <param name="flag"> flag in question </param>
        /// <returns> true if set, false otherwise </returns>
        public static bool HasTestFlag(long testBitFlags, AvailableTestFlag flag)
        {
            // Flag value N tests bit N-1, and a flag value of 0 always returns false. For example,
            // flag 3 gives mask 1L << 2 = 4, so bit flags 6 (binary 110) return true.
            var testFlag = (byte)flag;
            return 0 < testFlag && 0 != (testBitFlags & (1L << (testFlag - 1)));
        }

        /// <summary>
        /// Same bit mapping as HasTestFlag, but applied to a 32-bit int word of FTP flags. For
        /// example, flag 1 tests mask 1, so FTP bit flags 2 return false.
        /// </summary>
        public static bool HasFtpTestFlag(int ftpTestBitFlags, AvailableFtpTestFlag flag)
        {
            var ftpTestFlag = (byte)flag;
            return 0 < ftpTestFlag && 0 != (ftpTestBitFlags & (1 << (ftpTestFlag - 1)));
        }
    }
}
