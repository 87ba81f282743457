/*
 * Builds the per-run synthetic test definition that a node executes and holds the static helpers
 * that shape it. The main constructor copies a feeder test and its scheduling context into fields,
 * then runs the adjustment steps in a fixed order, because later steps read flags and monitor
 * types set by earlier ones. The copy constructor duplicates an existing instance, and the
 * finalizer removes its certificate file. The static members register configuration parameters,
 * which write static settings that constructors read later, filter node-to-node target lists by
 * location visibility, and test single bits in test and FTP flag words.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// The test argument is dereferenced at once, so it must not be null, while most other
        /// reference arguments may be null and are then skipped. After the field copies, the order
        /// matters: advanced settings and test-level flags come first, then client feature and
        /// network type adjustments. Only after that can HasMonitorType decide on MQTT and
        /// HasTestFlag decide on continuous frequency. The node adjustment runs last so it sees the
        /// final flags. Each list argument is copied into a new list or dictionary of clones,
        /// capped at 255 items.
        /// </summary>
        public SyntheticNodeTest(FeederTest test, FeederAlertGroup alertGroup, FeederAlertGroup apiRealTimeSummaryAlertGroup, FeederDivision division, FeederClient client, IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders, IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements, DateTime reportWindowTime, DateTime actualRuntime, DateTime expectedRuntime, RunMinutes runMinutes, byte authenticationMethodTypeId, string authenticationUserName, bool hasEncryptedUserName, byte[] authenticationPassword, byte[] authenticationPasswordKey, IList<FeederAuthentication> listAuthenticationUsernamePasswords, IAssociatedAdvancedSettings associatedAdvancedSettings = null, short syntheticLocationId = 0, FeederBandwidthThrottleSettings bandwidthThrottleSettings = null, string syntheticLocationIpAddress = null, AvailableSyntheticNetworkType? syntheticNetworkType = null, string emulatedPlusUserAgentString = null, string monitorVersion = null, FeederPushApiEndpoint pushApiEndpoint = null, IList<NodeToNodeInfo> listNodeToNodeInfo = null, IList<FeederAuthentication> listAuthenticationTokens = null, bool isSyntheticAgentFull = true, List<FeederProxyConfig> listProxyConfigs = null)
        {
            _testId = test.Id;
            _testVersion = test.TestVersion;

            Url = test.Url;
            DisplayTestType = test.DisplayTestType;
            _divisionId = test.DivisionId;

            // The change is recent when it happened at most the configured number of seconds
            // before the run. For example, with a threshold of 300, a run at 10:05:00 and a change
            // at 10:02:00 give 180 seconds, which makes it recent. A change date later than the
            // run gives a negative span, which also counts as recent. The result feeds both alert
            // group assignments.
            var isRecentlyChanged = (actualRuntime - test.ChangeDate).TotalSeconds <= AlertTriggerRecentChangeThresholdSeconds;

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

            // A missing ping attempt count or buffer size is stored as 0, not left unset.
            _pingAttempts = test.PingAttempts ?? 0;
            _pingBufferSize = test.PingBufferSize ?? 0;

            _syntheticLocationId = syntheticLocationId;
            _syntheticLocationIpAddress = syntheticLocationIpAddress;
            _bandwidthThrottleSettings = bandwidthThrottleSettings;
            _emulatedPlusUserAgentString = emulatedPlusUserAgentString;

            _monitorVersion = monitorVersion;
            // A test with no version type resolves a version if it can.
            _monitorVersionType = test.ApplicationVersionType ?? AvailableApplicationVersionType.ResolveIfPossible;
            _certificateThumbprint = test.CertificateThumbprint;
            _publicKeyThumbprint = test.PublicKeyThumbprint;

            _apiTransactionScriptType = test.ApiTransactionScriptType;

            ObjectUtility.Clone(test.Labels, out _listLabels);
            ObjectUtility.Clone(listProxyConfigs, out _listProxyConfig);

            // LatestSnapshot needs an explicit version string. With no string, the type falls back
            // to ResolveIfPossible so no snapshot is asked for without a version.
            if (string.IsNullOrEmpty(_monitorVersion)
                && _monitorVersionType == AvailableApplicationVersionType.LatestSnapshot)
            {
                _monitorVersionType = AvailableApplicationVersionType.ResolveIfPossible;
            }

            // With no separate advanced settings, the test itself supplies them. The test-level
            // flags are ORed in afterwards, so they add to whatever flags the settings produced
            // and can never clear them.
            ApplyAssociatedAdvancedSettings(associatedAdvancedSettings ?? test);
            _testBitFlags |= test.TestLevelBitFlags;
            
            // Both adjustments must run before the HasMonitorType check below, because they can
            // change which monitor types are active.
            AdjustMaxDownloadBytesViaClientFeatures(client, syntheticNetworkType);
            AdjustMonitorType(syntheticNetworkType);

            // MQTT topics and the message are copied only when the adjusted monitor types include
            // TransactionMqtt. Otherwise they keep their defaults.
            if (HasMonitorType(AvailableMonitorType.TransactionMqtt))
            {
                SubscribeTopic = test.SubscribeTopic;
                PublishTopic = test.PublishTopic;
                PublishMessage = test.PublishMessage;
            }

            // Without a division, the parent id, parent type, cloud storage override and insight
            // dictionaries stay at their defaults.
            if (division != null)
            {
                _divisionParentId = division.ObjectId;
                _divisionParentType = (AvailableObjectType)division.ObjectTypeId;
                _isUsingCloudStorageOverride = division.DoUseCloudStorage;
                SetDivisionInsightDictionaries(division);
            }

            // Real-time push settings apply only to full synthetic agents that have an endpoint.
            // Otherwise none of the push fields, the webhook alert group or the summary headers
            // are set.
            if (isSyntheticAgentFull
                && pushApiEndpoint != null)
            {
                ApiPostUrlRealTime = pushApiEndpoint.Url;
                _apiPostUrlRealTimeFormatType = pushApiEndpoint.FormatType;

                AssignAlertGroupForSyntheticAgentWebhook(apiRealTimeSummaryAlertGroup, isRecentlyChanged);

                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = pushApiEndpoint.CountPushAttemptsBeforeAlert;

                if (_apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Customized
                    && pushApiEndpoint.TemplateId.HasValue)
                {
                    // A template is looked up only for the Customized format with a template id.
                    // If the job instance or the template is missing, the customized format data
                    // and type stay unset.
                    var template = FeederApiPushTemplateJob.Instance?[pushApiEndpoint.TemplateId.Value];
                    if (template != null)
                    {
                        CustomizedFormatData = template.FormatData;
                        CustomizedFormatType = template.FormatType;
                    }
                }

                // Summary request headers are cloned so that later changes to the endpoint do not
                // reach this instance. For example, 300 headers yield the first 255, and a null or
                // empty list leaves the field unset.
                var requestHeaders = pushApiEndpoint.ListRequestHeaders;
                var iLoop = (requestHeaders == null ? 0 : requestHeaders.Count);

                if (iLoop > 0)
                {
                    iLoop = Math.Min(iLoop, 255);
                    _listApiRealTimeSummaryRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(iLoop);
                    for (var i = 0; i < iLoop; ++i)
                    {
                        _listApiRealTimeSummaryRequestHeaders.Add((FeederAssociatedRequestHeaderFlyweight)requestHeaders[i].Clone());
                    }
                }
            }

            // The regular alert group is assigned whether or not a push endpoint exists, and it
            // runs before the client and product feature flags are adjusted.
            AssignAlertGroupForSyntheticAgent(alertGroup, isRecentlyChanged, isSyntheticAgentFull);

            AdjustTestBitFlagsViaClientAndProductFeatures(client, test.ProductId);

            // Request headers and custom data elements follow the same rule: a null or empty list
            // leaves the field null, and otherwise at most the first 255 items are cloned in
            // order.
            if (0 < (listRequestHeaders == null ? 0 : listRequestHeaders.Count))
            {
                var iLoop = Math.Min(listRequestHeaders.Count, 255);
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(iLoop);
                for (var i = 0; i < iLoop; ++i)
                {
                    _listRequestHeaders.Add((FeederAssociatedRequestHeaderFlyweight)listRequestHeaders[i].Clone());
                }
            }

            if (0 < (listCustomTestDataElements == null ? 0 : listCustomTestDataElements.Count))
            {
                var iLoop = Math.Min(listCustomTestDataElements.Count, 255);
                _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(iLoop);
                for (var i = 0; i < iLoop; ++i)
                {
                    _listCustomTestDataElements.Add((FeederCustomTestDataElementFlyweight)listCustomTestDataElements[i].Clone());
                }
            }

            // Credentials are keyed by alias, and the 255 cap counts list items before duplicates
            // merge. A later item with the same alias replaces the earlier one, so the dictionary
            // can hold fewer entries than items read. A null alias throws, because a Dictionary
            // rejects null keys.
            if (0 < (listAuthenticationUsernamePasswords == null ? 0 : listAuthenticationUsernamePasswords.Count))
            {
                var iLoop = Math.Min(listAuthenticationUsernamePasswords.Count, 255);
                _dictionaryAuthenticationUsernamePasswords = new Dictionary<string, FeederAuthentication>(iLoop);

                for (var i = 0; i < iLoop; ++i)
                {
                    var authNew = listAuthenticationUsernamePasswords[i];
                    _dictionaryAuthenticationUsernamePasswords[authNew.AuthenticationAlias] = (FeederAuthentication)authNew.Clone();
                }
            }

            // Runs after the username/password dictionary is filled and before the token
            // dictionary is built.
            ApplyAuthentication();

            // Tokens use the same alias-keyed, last-wins, 255-capped copy as the username/password
            // entries.
            if (0 < (listAuthenticationTokens == null ? 0 : listAuthenticationTokens.Count))
            {
                var iLoop = Math.Min(listAuthenticationTokens.Count, 255);
                _dictionaryAuthenticationTokens = new Dictionary<string, FeederAuthentication>(iLoop);

                for (var i = 0; i < iLoop; ++i)
                {
                    var authNew = listAuthenticationTokens[i];
                    _dictionaryAuthenticationTokens[authNew.AuthenticationAlias] = (FeederAuthentication)authNew.Clone();
                }
            }

            // The lookup may be null when the job instance or the location is missing. Both
            // AdjustNodeToNodeInfoList and AdjustTestBitFlagsViaNode receive it as it is.
            var syntheticLocation = FeederSyntheticLocationJob.Instance?[_syntheticLocationId];

            var iLoopNodeToNode = (listNodeToNodeInfo == null) ? 0 : listNodeToNodeInfo.Count;
            if (0 < iLoopNodeToNode)
            {
                // Any non-null result replaces the list and turns off DoVerifyOnError, even an
                // empty one, which happens when every entry is the running location itself. A null
                // result, from an unknown location or no allowed targets, leaves both unchanged.
                var listNodeToNodeInfoNew = AdjustNodeToNodeInfoList(syntheticLocation, listNodeToNodeInfo);
                if (listNodeToNodeInfoNew != null)
                {
                    _listNodeToNodeInfo = listNodeToNodeInfoNew;
                    DoVerifyOnError = false;
                }
            }

            if (test.FileReferenceId != null)
            {
                // The file data dictionary gets a single entry keyed by the test's file reference
                // id, and only when the file reference job returns an entry for it.
                var fileId = (int)test.FileReferenceId;
                var mgrFileReference = FeederFileReferenceJob.Instance;
                var fileReference = mgrFileReference?[fileId];
                if (fileReference != null)
                {
                    _dictionaryFileData = new Dictionary<int, FileReferenceData>
                    {
                        { fileId, new FileReferenceData(fileReference) }
                    };
                }
            }

            // Continuous frequency is set only under the JsonSizeV22 flag. Heartbeat monitor types
            // take the heartbeat frequency and have WiFi turned off, and all other types take the
            // regular frequency.
            if (HasTestFlag(AvailableTestFlag.JsonSizeV22))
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

            // Runs last so that the node's adjustments apply on top of every flag set above.
            AdjustTestBitFlagsViaNode(syntheticLocation);
        }

        /// <summary>
        /// Copies field by field, so any new field must be added here or copies will silently keep
        /// its default. Byte arrays, labels and proxy configs go through ObjectUtility.Clone, and
        /// transaction steps are cloned one by one. Alert group items go through
        /// AssignListAlertGroupItemsInternal with true, and CopyCollections handles the rest.
        /// Strings and value fields are assigned directly.
        /// </summary>
        public SyntheticNodeTest(SyntheticNodeTest copyFrom) : base(copyFrom)
        {
            _actualRuntime = copyFrom._actualRuntime;
            _actualRuntimeSpanOffset = copyFrom._actualRuntimeSpanOffset;
            _additionalConfigurationData = copyFrom._additionalConfigurationData;
            _apiPostUrlRealTime = copyFrom._apiPostUrlRealTime;
            _apiPostUrlRealTimeFormatType = copyFrom._apiPostUrlRealTimeFormatType;
            _customizedFormatType = copyFrom._customizedFormatType;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = copyFrom._apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            _apiTransactionScriptType = copyFrom._apiTransactionScriptType;
            _authenticationMethodTypeId = copyFrom._authenticationMethodTypeId;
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

            // Unlike the main constructor's lists, transaction steps are not capped at 255. A null
            // or empty source leaves the list null.
            var iLoop = (copyFrom._listTransactionSteps == null) ? 0 : copyFrom._listTransactionSteps.Count;
            if (0 < iLoop)
            {
                _listTransactionSteps = new List<SyntheticNodeTestTransactionStep>(iLoop);
                for (var i = 0; i < iLoop; ++i)
                {
                    _listTransactionSteps.Add((SyntheticNodeTestTransactionStep)copyFrom._listTransactionSteps[i].Clone());
                }
            }

            AssignListAlertGroupItemsInternal(out _listAlertGroupItems, copyFrom._listAlertGroupItems, true);
            AssignListAlertGroupItemsInternal(out _listApiRealTimeSummaryAlertGroupItems, copyFrom._listApiRealTimeSummaryAlertGroupItems, true);

            CopyCollections(copyFrom);
        }

        /// <summary>
        /// The certificate file is removed when the garbage collector finalizes the instance, on
        /// the finalizer thread, not at a predictable time.
        /// </summary>
        ~SyntheticNodeTest()
        {
            DeleteCertificateFile();
        }

        /// <summary>
        /// Each parameter's handler writes a static field, so a new value affects every instance
        /// and every constructor call made after it. The four boolean parameters are created with
        /// true as their default value.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var parameter = new ConfigParameter(ParameterApplyClientFeaturesForCaptureSettings, ParameterApplyClientFeaturesForCaptureSettingsDescription, true);
            parameter.OnSetValue +=
                delegate (object sender, EventArgs e)
                {
                    _applyClientSettingsForCaptureSettings = ((ConfigParameter)sender).ValueBool;
                };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterApplyClientFeaturesForMonitorTypes, ParameterApplyClientFeaturesForMonitorTypesDescription, true);
            parameter.OnSetValue +=
                delegate (object sender, EventArgs e)
                {
                    _applyClientSettingsForMonitorTypes = ((ConfigParameter)sender).ValueBool;
                };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterApplyClientFeaturesForNetworkTypes, ParameterApplyClientFeaturesForNetworkTypesDescription, true);
            parameter.OnSetValue +=
                delegate (object sender, EventArgs e)
                {
                    _applyClientSettingsForNetworkTypes = ((ConfigParameter)sender).ValueBool;
                };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterForceWifiFlag, ParameterForceWifiFlagDescription, true);
            parameter.OnSetValue +=
                delegate (object sender, EventArgs e)
                {
                    _forceWifi = ((ConfigParameter)sender).ValueBool;
                };
            parameters.Add(parameter);

            // The threshold is read when the constructor computes isRecentlyChanged, so a change
            // applies only to instances built afterwards.
            parameters.Add(new IntConfigParameter(ParameterAlertTriggerRecentChangeThresholdSeconds, ParameterAlertTriggerRecentChangeThresholdSecondsDescription,
                ParameterAlertTriggerRecentChangeThresholdSecondsLimits, x => AlertTriggerRecentChangeThresholdSeconds = x));

            // The configured integer is narrowed to a byte for the default playback time.
            parameters.Add(new IntConfigParameter(ParameterDefaultPlaybackTimeSec, ParameterDefaultPlaybackTimeSecDescription,
                ParameterDefaultPlaybackTimeSecLimits, x => DefaultPlaybackTimeSec = (byte)x));
        }

        /// <summary>
        /// Returns null when the location or the list is missing or empty. A location that is not
        /// public-and-not-in-cloud keeps every target except itself. A public, not-in-cloud
        /// location keeps only known targets that are not public-and-not-in-cloud. For example,
        /// location 5 (public) with targets [5, 7 (private), 9 (public)] keeps [7].
        /// </summary>
        public static List<NodeToNodeInfo> AdjustNodeToNodeInfoList(FeederSyntheticLocation syntheticLocationScheduledToRunTest, IList<NodeToNodeInfo> listNodeToNodeInfo)
        {
            if (syntheticLocationScheduledToRunTest == null
                || listNodeToNodeInfo == null || listNodeToNodeInfo.Count == 0)
            {
                return null;
            }

            if (!syntheticLocationScheduledToRunTest.IsPublicAndNotInCloud)
            {
                return PrepareNodeToNodeList(listNodeToNodeInfo, syntheticLocationScheduledToRunTest.Id);
            }

            IList<NodeToNodeInfo> listNodeToNodeInfoNoPublicNoCloud = new List<NodeToNodeInfo>(listNodeToNodeInfo.Count);
            foreach (var info in listNodeToNodeInfo)
            {
                // Node ids are narrowed to short for the location lookup, and a target whose
                // location is not found is dropped.
                var syntheticLocationNodeInfo = FeederSyntheticLocationJob.Instance?[(short)info.NodeId];
                if (syntheticLocationNodeInfo != null
                    && info.NodeId != syntheticLocationScheduledToRunTest.Id
                    && !syntheticLocationNodeInfo.IsPublicAndNotInCloud)
                {
                    listNodeToNodeInfoNoPublicNoCloud.Add(info);
                }
            }
            return PrepareNodeToNodeList(listNodeToNodeInfoNoPublicNoCloud, syntheticLocationScheduledToRunTest.Id);
        }

        /// <summary>
        /// The 255 cap is applied before the running location is removed. So 300 entries whose
        /// first entry is the running location yield 254 results. Each kept entry is a new
        /// NodeToNodeInfo built from the source, and a list with only the running location returns
        /// an empty, non-null list.
        /// </summary>
        private static List<NodeToNodeInfo> PrepareNodeToNodeList(IList<NodeToNodeInfo> listNodeToNodeInfo, short syntheticLocationId)
        {
            if (listNodeToNodeInfo == null || listNodeToNodeInfo.Count == 0)
            {
                return null;
            }

            var iLoopNodeToNode = Math.Min(listNodeToNodeInfo.Count, 255);
            var listNodeToNodeNew = new List<NodeToNodeInfo>(iLoopNodeToNode);
            for (var j = 0; j < iLoopNodeToNode; ++j)
            {
                var infoNew = listNodeToNodeInfo[j];
                if (infoNew.NodeId != syntheticLocationId)
                {
                    listNodeToNodeNew.Add(new NodeToNodeInfo(infoNew));
                }
            }
            return listNodeToNodeNew;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this type's version key, so version filtering stays
        /// the same across callers.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, 62, RandomizeVersionKey);
        }

        /// <summary>
        /// A flag with value n maps to bit n - 1, and a flag value of 0 always gives false. For
        /// example, flag 3 checks mask 1L &lt;&lt; 2 = 4, and flags 6 (binary 110) give 6 &amp; 4 =
        /// 4, which is true.
        /// </summary>
        public static bool HasTestFlag(long testBitFlags, AvailableTestFlag flag)
        {
            var flagTestIdNumber = (byte)flag;
            return (0 < flagTestIdNumber)
                    && (0 < (testBitFlags & (1L << (flagTestIdNumber - 1))));
        }

        /// <summary>
        /// Same bit mapping as HasTestFlag, applied to the 32-bit FTP flag word.
        /// </summary>
        public static bool HasFtpTestFlag(int ftpTestBitFlags, AvailableFtpTestFlag flag)
        {
            var flagTestIdNumber = (byte)flag;
            return (0 < flagTestIdNumber)
                    && (0 < (ftpTestBitFlags & (1 << (flagTestIdNumber - 1))));
        }

        /// <summary>
        /// Answers yes or no about targets without building a list, and an unknown running location
        /// gives false. A public, not-in-cloud location needs at least one other known target that
        /// is not public-and-not-in-cloud.
        /// </summary>
        public static bool HasAllowedNodeToNodeTargets(short syntheticLocationId, IList<NodeToNodeInfo> listNodeToNodeInfo)
        {
            var hasAllowedNodeToNodeTargets = false;
            if (listNodeToNodeInfo == null
                || listNodeToNodeInfo.Count == 0)
            {
                return hasAllowedNodeToNodeTargets;
            }

            var syntheticLocationScheduledToRunTest = FeederSyntheticLocationJob.Instance?[syntheticLocationId];
            if (syntheticLocationScheduledToRunTest == null)
            {
                return hasAllowedNodeToNodeTargets;
            }

            if (syntheticLocationScheduledToRunTest.IsPublicAndNotInCloud)
            {
                foreach (var info in listNodeToNodeInfo)
                {
                    if (info.NodeId != syntheticLocationId)
                    {
                        // A null entry is looked up as node 0.
                        var syntheticLocationNodeInfo = FeederSyntheticLocationJob.Instance?[(short)(info?.NodeId ?? 0)];
                        // A missing location compares as null, not false, so unknown targets never
                        // count.
                        if (syntheticLocationNodeInfo?.IsPublicAndNotInCloud == false)
                        {
                            hasAllowedNodeToNodeTargets = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // For other locations the decision rests on count alone: two or more entries count
                // as having targets, and a single entry counts only if it is not the running
                // location.
                hasAllowedNodeToNodeTargets = (listNodeToNodeInfo.Count > 1 || listNodeToNodeInfo[0].NodeId != syntheticLocationId);
            }
            return hasAllowedNodeToNodeTargets;
        }
    }
}
