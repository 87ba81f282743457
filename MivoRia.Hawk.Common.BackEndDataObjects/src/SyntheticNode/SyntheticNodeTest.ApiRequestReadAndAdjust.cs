using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents a synthetic test configuration that can be created by users to monitor synthetic network performance.
    /// Contains all data and settings necessary for executing a test against a target URL or service including
    /// the test type, authentication, and performance thresholds for evaluating
    /// the success or failure of synthetic monitoring tests.
    /// </summary>
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// Assigns tracing Ids to a test.
        /// </summary>
        /// <param name="flushRequestHeaders">And flushes out any existing request headers.</param>
        /// <remarks>AdjustRequestHeaders() is not 'virtual' but is used in synthetic node managers, and we need <see cref="SyntheticNodeInstantaneousTest"/> implementation to be invoked</remarks>
        public void AdjustRequestHeaders(bool flushRequestHeaders = false)
        {
            // Tracing headers are only added for HTTP based monitor types and only when tracing is
            // on; otherwise any existing headers are left unchanged.
            if (!DoTracing || !SyntheticUtility.HasMonitorTypeHttpBased(_monitorTypeBitFlags))
                return;
            // Without a flush, calling this again appends a second set of four tracing headers to
            // the existing list.
            if (flushRequestHeaders || _listRequestHeaders == null)
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(4);

            // create mivoria tracing request headers.
            long monitorTypeBitFlags = SyntheticUtility.GetPrimaryMonitorTypeBitFlags(_monitorTypeBitFlags);
            var monitorType = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(monitorTypeBitFlags, false);
            string tracingId;
            long testId;
            // InstantaneousId is set at job creation time if we are an instantaneous test.
            if (!IsInstantaneousTest)
            {
                // Regular tests derive the tracing id from test, location, monitor type and report
                // window, so each run window gets its own id.
                tracingId = SyntheticNodeUtility.GetTracingId(_testId, _syntheticLocationId, monitorType, _reportWindowTime);
                testId = _testId;
            }
            else
            {
                // Instantaneous tests use the id assigned at job creation, so a tracing id can be
                // built before a regular test id exists.
                tracingId = SyntheticNodeUtility.GetTracingId(_instantaneousId, monitorType);
                testId = _instantaneousId;
            }

            // MivoRiaTrace
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.MivoriaMultiRequests, tracingId, MivoriaTraceId));

            // Legacy MivoRiaTrace
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.MivoriaMultiRequests, tracingId, MivoriaTraceId, ".*"));

            // MivoRiaTrace-TestId
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.MivoriaMultiRequests, testId.ToString(), MivoriaTraceTestId));

            // Legacy MivoRiaTrace-TestId
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.MivoriaMultiRequests, testId.ToString(), MivoriaTraceTestId, ".*"));
        }

        /// <summary>
        /// Assigns <see cref="ActualRuntimeSpanOffset"/> assuming there is a matching
        /// previously assigned <see cref="ActualRuntime"/>.
        /// If <see cref="ActualRuntime"/> was never assigned, we'll simply assign the
        /// fallback span offset.
        /// </summary>
        /// <param name="utcNow">DateTime.UtcNow.</param>
        /// <param name="spanOffsetFallback">Fallback span offset in the event ActualRuntime was set with <see cref="DateTime.MinValue"/>.</param>
        public void AssignActualRuntimeSpanOffset(DateTime utcNow, TimeSpan spanOffsetFallback)
        {
            // we know that ActualRuntime must have been previously assigned from test instance, due to the existence
            // of a valid API object.
            if (!_actualRuntime.Equals(DateTime.MinValue))
                _actualRuntimeSpanOffset = utcNow - _actualRuntime;
            else
                _actualRuntimeSpanOffset = spanOffsetFallback;
        }

        /// <summary>
        /// Assigns custom insight test data elements for instantaneous tests.
        /// </summary>
        /// <param name="division">To check.</param>
        public void AssignInsightDataForInstantaneousTest(FeederDivision division)
        {
            // Sets insights dictionary.
            SetDivisionInsightDictionaries(division);

            // If instantaneous test modify existing custom test data objects.
            // Otherwise, they will never be AvailableCustomTestDataType.Success.
            if (IsInstantaneousTest)
            {
                int count = CountCustomTestDataElements;
                var testDivisionId = division?.Id ?? 0;

                if (count > 0)
                {
                    FeederCustomTestDataElementFlyweight customTestDataElementFlyweight;
                    FeederCustomTestDataElement customTestDataElement;
                    int customTestDataElementId;
                    var jobs = FeederCustomTestDataElementJob.Instance;

                    // With no job instance loaded, the list is left untouched, including
                    // unresolved placeholders.
                    if (jobs != null)
                    // ReSharper disable once ForCanBeConvertedToForeach
                    for (int i = 0; i < count; i++)
                    {
                        // Only empty entries are resolved here; entries that already carry data
                        // are kept as they are and skipped.
                        customTestDataElementFlyweight = _listCustomTestDataElements[i];
                        if (!customTestDataElementFlyweight.IsEmpty)
                            continue;

                        FeederCustomTestDataElementFlyweight newTestDataElementToAssign = null;

                        customTestDataElementId = customTestDataElementFlyweight.Id;
                        // NOTE! We are storing the test data element object ID within the object Id when dealing with this specific GUI.
                        if (customTestDataElementId > 0)
                        {
                            customTestDataElement = jobs[customTestDataElementId];
                            // customTestDataElement will be null when client is not recognized as a "reseller" client of a whitelabel and will not validate properly below.
                            if (customTestDataElement != null)
                            {
                                // Validate with test division (if test division not assigned this will fail).
                                if (customTestDataElement.DivisionId == testDivisionId)
                                {
                                    // A fresh flyweight is built from the job's element so the
                                    // list holds the resolved data instead of the bare id
                                    // placeholder added from the request.
                                    newTestDataElementToAssign = new FeederCustomTestDataElementFlyweight((FeederCustomTestDataElementFlyweight) customTestDataElement);
                                }
                            }
                        }

                        // Fall back if not found.
                        if (newTestDataElementToAssign != null)
                        {
                            _listCustomTestDataElements[i] = newTestDataElementToAssign;
                        }
                        else
                        {
                            // Remove invalid custom test data elements.
                            _listCustomTestDataElements.RemoveAt(i--);
                            --count;
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void ReadRequest(JsonObject reader)
        {
            // Not sure if I need this here but to be safe for now.
            IsIpAddressAlreadyChecked = true;

            // Read request dictionary.
            if (reader.IsDictionary)
            {
                var requestDictionary = reader.DictionaryObject;
                JsonObject currentValue;

                // Monitor type.
                if (requestDictionary.TryGetValue("monitor", out currentValue) && currentValue.IsInteger)
                {
                    // The monitor type must be read first: every other field of the request is
                    // read only when "monitor" is present and an integer, so a request without it
                    // changes nothing beyond the IP check flag.
                    var monitorType = (AvailableMonitorType) ((int) currentValue.IntegerObject);
                    // assign right away because we need it for normalization and validation below
                    _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);

                    // Url.
                    if (requestDictionary.TryGetValue("url", out currentValue) && currentValue.IsStringAndHasLength)
                        _url = currentValue.StringObject;

                    // Division Id.
                    if (requestDictionary.TryGetValue("divisionId", out currentValue) && currentValue.IsInteger)
                        _divisionId = (short) currentValue.IntegerObject;

                    // Node Id.
                    if (requestDictionary.TryGetValue("nodeId", out currentValue) && currentValue.IsInteger)
                        _syntheticLocationId = (short) currentValue.IntegerObject;

                    // Test Type Id.
                    if (requestDictionary.TryGetValue("testTypeId", out currentValue) && currentValue.IsInteger)
                        TestTypeId = (byte) currentValue.IntegerObject;

                    // Test flags.
                    if (requestDictionary.TryGetValue("testFlags", out currentValue) && currentValue.IsArray)
                    {
                        // first, reset it and re-assign
                        _testBitFlags = 0L;
                        var list = currentValue.ArrayObject;
                        if (0 < list.Count)
                        {
                            foreach (var value in list)
                            {
                                long testFlag;

                                if (!value.IsStringAndHasLength || !long.TryParse(value.StringObject, out testFlag))
                                    continue;

                                // Each entry is a whole bit mask, not a bit index, so for example
                                // "1" and "4" combine to 5.
                                _testBitFlags |= testFlag;
                            }
                        }
                    }

                    // ftp test flags.
                    if (requestDictionary.TryGetValue("ftpTestFlags", out currentValue) && currentValue.IsArray)
                    {
                        // first, reset it and re-assign
                        _ftpTestBitFlags = 0;
                        var list = currentValue.ArrayObject;
                        if (0 < list.Count)
                        {
                            foreach (var value in list)
                            {
                                int ftpTestFlag;

                                if (!value.IsStringAndHasLength || !int.TryParse(value.StringObject, out ftpTestFlag))
                                    continue;

                                _ftpTestBitFlags |= ftpTestFlag;
                            }
                        }
                    }

                    // Authentication.
                    if (requestDictionary.TryGetValue("auth", out currentValue) && currentValue.IsDictionary)
                    {
                        var authenticaitonDictionary = currentValue.DictionaryObject;
                        if (0 < authenticaitonDictionary.Count)
                        {
                            // Username.
                            if (authenticaitonDictionary.TryGetValue("userName", out currentValue) && currentValue.IsStringAndHasLength)
                                _authenticationUserName = currentValue.StringObject;

                            // Password.
                            if (authenticaitonDictionary.TryGetValue("password", out currentValue) && currentValue.IsStringAndHasLength)
                                EncryptPassword(currentValue.StringObject);

                            // Authentication Type.
                            if (authenticaitonDictionary.TryGetValue("type", out currentValue) && currentValue.IsInteger)
                                _authenticationMethodTypeId = (byte) currentValue.IntegerObject;
                        }
                    }

                    // Insight IDs.
                    if (requestDictionary.TryGetValue("insightIds", out currentValue) && currentValue.IsArray)
                    {
                        var list = currentValue.ArrayObject;
                        if (0 < list.Count)
                        {
                            foreach (var value in list)
                            {
                                if (value.IsInteger && 0 < value.IntegerObject)
                                    AddCustomTestDataElement(new FeederCustomTestDataElementFlyweight((int) value.IntegerObject));
                            }
                        }
                    }

                    // Expanded Auth.
                    if (requestDictionary.TryGetValue("expandedAuth", out currentValue) && currentValue.IsArray)
                    {
                        // Wipe out existing auth as this is passed over as an overwriter.
                        _dictionaryAuthenticationUsernamePasswords = null;
                        var list = currentValue.ArrayObject;
                        if (0 < list.Count)
                        {
                            JsonObject jsonObjectAlias, jsonObjectUser, jsonObjectPassword;

                            foreach (var value in list)
                            {
                                if (!value.IsDictionary)
                                    continue;

                                // The indexer is used here rather than TryGetValue, so each entry
                                // is expected to contain all three keys.
                                jsonObjectAlias = value.DictionaryObject["alias"];
                                jsonObjectUser = value.DictionaryObject["userName"];
                                jsonObjectPassword = value.DictionaryObject["password"];

                                if (jsonObjectAlias.IsStringAndHasLength && jsonObjectUser.IsStringAndHasLength && jsonObjectPassword.IsStringAndHasLength)
                                    TryAddToAuthentication(jsonObjectAlias.StringObject, jsonObjectUser.StringObject, jsonObjectPassword.StringObject, ref _dictionaryAuthenticationUsernamePasswords, AvailableAuthenticationType.HttpDigest);
                            }
                        }
                    }

                    // Expanded Auth Tokens.
                    if (requestDictionary.TryGetValue("expandedAuthTokens", out currentValue) && currentValue.IsArray)
                    {
                        // Wipe out existing auth as this is passed over as an overwriter.
                        _dictionaryAuthenticationTokens = null;

                        var list = currentValue.ArrayObject;
                        if (0 < list.Count)
                        {
                            JsonObject jsonObjectAlias, jsonObjectPassword;

                            foreach (var value in list)
                            {
                                if (!value.IsDictionary)
                                    continue;

                                jsonObjectAlias = value.DictionaryObject["alias"];
                                jsonObjectPassword = value.DictionaryObject["password"];

                                if (jsonObjectAlias.IsStringAndHasLength && jsonObjectPassword.IsStringAndHasLength)
                                    TryAddToAuthentication(jsonObjectAlias.StringObject, null, jsonObjectPassword.StringObject, ref _dictionaryAuthenticationTokens, AvailableAuthenticationType.Header);
                            }
                        }
                    }

                    // TestDataWebhookUrl
                    if (requestDictionary.TryGetValue("testDataWebhookUrl", out currentValue) && currentValue.IsStringAndHasLength)
                    {
                        _apiPostUrlRealTime = currentValue.StringObject;
                        // mark as webhook for monitor type distinction in GetJobSyntheticAgentBiosRealTimeInfo
                        _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.EndpointRealtimeData);
                    }

                    // TestDataWebhookFormat
                    if (requestDictionary.TryGetValue("testDataWebhookFormatType", out currentValue) && currentValue.IsInteger)
                        _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType) (int) currentValue.IntegerObject;

                    // TestDataWebhookTemplate
                    if (requestDictionary.TryGetValue("testDataWebhookTemplate", out currentValue) && currentValue.IsStringAndHasLength)
                        CustomizedFormatData = currentValue.StringObject;

                    // Options.
                    if (requestDictionary.TryGetValue("options", out currentValue) && currentValue.IsDictionary)
                    {
                        var optionsDictionary = currentValue.DictionaryObject;
                        if (0 < optionsDictionary.Count)
                        {

                            // PingMonitor
                            if (optionsDictionary.TryGetValue("pingMonitor", out currentValue) && currentValue.IsInteger)
                            {
                                var pingMonitorType = (AvailableMonitorType) currentValue.IntegerObject;
                                // A ping option is ignored when the primary type is itself a ping,
                                // so a ping test does not get a second ping type.
                                if (AvailableMonitorType.None != pingMonitorType && !SyntheticUtility.IsSyntheticPingMonitorType(monitorType))
                                {
                                    // ReSharper disable once SwitchStatementMissingSomeCases
                                    switch (pingMonitorType)
                                    {
                                        case AvailableMonitorType.SyntheticPingIcmp:
                                        case AvailableMonitorType.SyntheticPingTcp:
                                            _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags((AvailableMonitorType) (int) currentValue.IntegerObject);
                                            break;

                                        default:
                                            // Other values are accepted only when they equal the
                                            // number held in JsonSizeV2.
                                            if (pingMonitorType == (AvailableMonitorType) JsonSizeV2)
                                                _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags((AvailableMonitorType) (int) currentValue.IntegerObject);

                                            break;
                                    }
                                }
                            }

                            // TraceRouteMonitor
                            if (optionsDictionary.TryGetValue("traceRouteMonitor", out currentValue) && currentValue.IsInteger)
                            {
                                var traceRouteMonitorType = (AvailableMonitorType) currentValue.IntegerObject;
                                // Only the listed trace route kinds are added; any other value
                                // falls out of the switch and is ignored.
                                if (AvailableMonitorType.None != traceRouteMonitorType && !SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorType))
                                {
                                    // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
                                    switch (traceRouteMonitorType)
                                    {
                                        case AvailableMonitorType.SyntheticTraceRouteTcp:
                                        case AvailableMonitorType.SyntheticTraceRouteIcmp:
                                        case AvailableMonitorType.SyntheticTraceRouteTcpIcmp:
                                        case AvailableMonitorType.SyntheticMultihopTrace:
                                        case AvailableMonitorType.SyntheticPingTestBgp:
                                            _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(traceRouteMonitorType);

                                            break;
                                    }
                                }
                            }

                            // Film strip freq, note - don't care about min/max as it's a range bound by JSON schema
                            if (optionsDictionary.TryGetValue("filmStripFreq", out currentValue) && currentValue.IsInteger)
                                _captureSnapshotFilmStripFreq = (short) currentValue.IntegerObject;

                            if (optionsDictionary.TryGetValue("ftpTestUploadSize", out currentValue) && currentValue.IsInteger)
                                _ftpTestUploadFileSize = (int) currentValue.IntegerObject;

                            // Height AND Width - must both be the same for ping/trace route
                            if (SyntheticUtility.IsSyntheticPingMonitorType(monitorType) || SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorType))
                            {
                                // height
                                if (optionsDictionary.TryGetValue("height", out currentValue) && currentValue.IsInteger)
                                    _pingAttempts = (short) currentValue.IntegerObject;

                                // width
                                if (optionsDictionary.TryGetValue("width", out currentValue) && currentValue.IsInteger)
                                    _pingBufferSize = (short) currentValue.IntegerObject;
                            }
                            else
                            {
                                // height
                                if (optionsDictionary.TryGetValue("height", out currentValue) && currentValue.IsInteger)
                                    _height = (short) currentValue.IntegerObject;

                                // width
                                if (optionsDictionary.TryGetValue("width", out currentValue) && currentValue.IsInteger)
                                    _width = (short) currentValue.IntegerObject;
                            }

                            // Request Headers
                            if (optionsDictionary.TryGetValue("requestHeaders", out currentValue) && currentValue.IsStringAndHasLength)
                                AddRequestHeaders(currentValue.StringObject);

                            if (optionsDictionary.TryGetValue("dnsQueryTypeId", out currentValue) && currentValue.IsInteger)
                                _dnsQueryTypeId = (UInt16) currentValue.IntegerObject;

                            // Api Transaction Script Type
                            if (IsTransactionalTest && optionsDictionary.TryGetValue("transactionScriptType", out currentValue) && currentValue.IsInteger)
                                _apiTransactionScriptType = (AvailableApiTransactionScriptType) ((int) currentValue.IntegerObject);

                            // Ping Override
                            if (optionsDictionary.TryGetValue("pingOverride", out currentValue) && currentValue.IsStringAndHasLength)
                                _pingOverride = currentValue.StringObject;

                            // Emulated Plus User Agent Type
                            if (optionsDictionary.TryGetValue("emulatedPlusUserAgentTypeId", out currentValue) && currentValue.IsInteger)
                                _emulatedPlusUserAgentType = (AvailableUserAgentType) ((int) currentValue.IntegerObject);

                            // Emulated Plus User Agent String
                            if (optionsDictionary.TryGetValue("emulatedPlusUserAgentTypeString", out currentValue) && currentValue.IsStringAndHasLength)
                                _emulatedPlusUserAgentString = currentValue.StringObject;

                            // Additional Config Data
                            if (optionsDictionary.TryGetValue("additionalConfigData", out currentValue) && currentValue.IsStringAndHasLength)
                                _additionalConfigurationData = currentValue.StringObject;

                            // Post Format Type
                            if (optionsDictionary.TryGetValue("postFormatTypeId", out currentValue) && currentValue.IsInteger)
                                _requestPostDataFormatType = (AvailableTextFormatType) ((int) currentValue.IntegerObject);

                            // Post Data
                            if (optionsDictionary.TryGetValue("requestPostData", out currentValue) && currentValue.IsStringAndHasLength)
                                _requestPostData = currentValue.StringObject;

                            // WaitForNoRequestOverride
                            if (SyntheticUtility.IsSyntheticBrowserMonitorType(monitorType) && optionsDictionary.TryGetValue("waitForNoRequestOverride", out currentValue) && currentValue.IsInteger)
                                _waitForNoRequestOverride = (short) currentValue.IntegerObject;

                            // MaxDownloadBytes
                            if (optionsDictionary.TryGetValue("maxDownloadBytes", out currentValue) && currentValue.IsInteger)
                                MaxDownloadBytes = (int) currentValue.IntegerObject;

                            // MaxStepRuntimeSecOverride
                            if (optionsDictionary.TryGetValue("maxStepRuntimeSecOverride", out currentValue) && currentValue.IsInteger)
                                _maxStepRuntimeSecOverride = (short) currentValue.IntegerObject;

                            // Certificate data.  Note: We must set this before calling AdjustMonitorType() or it will not get used.
                            if (optionsDictionary.TryGetValue("certificateData", out currentValue) && currentValue.IsStringAndHasLength)
                            {
                                var encodedCertificateData = currentValue.StringObject;
                                // Certificate bytes are kept only for HTTP types that take a
                                // certificate; text that is not valid Base64 is dropped and leaves
                                // CertificateData unchanged.
                                if (!string.IsNullOrEmpty(encodedCertificateData) && SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorType))
                                {
                                    try
                                    {
                                        CertificateData = Convert.FromBase64String(encodedCertificateData);
                                    }
                                    catch (Exception)
                                    {
                                        // ignore
                                    }
                                }
                            }

                            // MonitorVersion - duplicate property to MonitorAgentVersion
                            if (optionsDictionary.TryGetValue("monitorVersion", out currentValue) && currentValue.IsStringAndHasLength)
                                MonitorVersion = currentValue.StringObject;

                            // MonitorVersionId - either IE, Firefox, Chrome, etc
                            if (optionsDictionary.TryGetValue("monitorVersionType", out currentValue) && currentValue.IsInteger)
                                _monitorVersionType = (AvailableApplicationVersionType) ((byte) currentValue.IntegerObject);

                            // CertificateValidationThumbprint
                            if (optionsDictionary.TryGetValue("certificateThumbprint", out currentValue) && currentValue.IsString)
                                _certificateThumbprint = StringUtility.ConvertHexStringToByteArray(currentValue.StringObject);

                            // PublicKeyValidationThumbprint
                            if (optionsDictionary.TryGetValue("publicKeyThumbprint", out currentValue) && currentValue.IsString)
                                _publicKeyThumbprint = StringUtility.ConvertHexStringToByteArray(currentValue.StringObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns int MaxDownloadBytes based on several different factors.
        /// </summary>
        public void AdjustMaxDownloadBytesViaClientFeatures(FeederClient client, AvailableSyntheticNetworkType? syntheticNetworkType = null)
        {
            // Adjust based per agent. 
            if (syntheticNetworkType != AvailableSyntheticNetworkType.Wireless)
            {
                // CPN-59176
                if (null != client && client.HasFeature(AvailableFeatures.SyntheticAddtoMaxTestSize))
                {
                    // CPN-71800: For "testSizeDoNotApplyPriceThreshold" customers, respect the user input bypassing threshold restrictions, else limit to client threshold which defaults to
                    // 15MB for new customers. Note "DoAllowTestSizeOverride" actually means "testSizeDoNotApplyPriceThreshold" is true!
                    if (DoAllowTestSizeOverride)
                    {
                        // Clients allowed to override the size keep their requested limit (as read
                        // from the advanced settings) instead of their price threshold.
                        return;
                    }

                    // Other clients with the feature are limited to their own threshold; clients
                    // without it, or with no client, get the job default.
                    MaxDownloadBytes = client.TestSizePriceThresholdBytes;
                    return;
                }

                MaxDownloadBytes = FeederClientJob.DefaultTestSizePriceThresholdBytes;
            }
            else
            {
                if (null != client && client.HasFeature(AvailableFeatures.SyntheticAddtoMaxTestSize))
                {
                    // On wireless, the feature raises the limit to a fixed 15,000,000 bytes;
                    // otherwise the wireless default applies.
                    MaxDownloadBytes = 15000000;
                    return;
                }

                MaxDownloadBytes = FeederClientJob.MaxWirelessTestSizePriceThresholdBytes;
            }
        }

        /// <summary>
        /// Assigns wifi config as needed.
        /// </summary>
        /// <param name="syntheticNetworkType"></param>
        public void AdjustMonitorType(AvailableSyntheticNetworkType? syntheticNetworkType)
        {
            // Setup wifi here
            if (_forceWifi && syntheticNetworkType != null && syntheticNetworkType is AvailableSyntheticNetworkType.Original or AvailableSyntheticNetworkType.External or AvailableSyntheticNetworkType.ExternalBrowser)
            {
                // Set the config to use the wifi monitor
                SetMonitorType(AvailableMonitorType.SyntheticEndpointWifi, true);
            }

            // Setup BGP here
            if (DoBgp)
            {
                DoDebugOnError = false;
                DoDebugOnErrorFirstChild = false;
                // BGP replaces every monitor type flag, including any set above or read from the
                // request, and debug on error is turned off first.
                _monitorTypeBitFlags = 17179869184L;
            }
        }

        /// <summary>
        /// Assigns version categorization object per configuration.
        /// </summary>
        public void AdjustMonitorVersion()
        {
            // First, assign default monitor version type as needed.
            if (!_monitorVersionType.HasValue)
                _monitorVersionType = AvailableApplicationVersionType.Internet;

            // Then, assign the friendly version.
            if (_monitorVersionId.HasValue)
            {
                var instance = FeederApplicationVersionJob.Instance;
                if (instance != null)
                {
                    // An id that is not found leaves the version name null; the id is cleared only
                    // when the job instance exists, so it is looked up again later otherwise.
                    _monitorVersion = instance[_monitorVersionId.Value]?.VersionName;
                    _monitorVersionId = null;
                }
            }
        }

        /// <summary>
        /// Generates emulated user agent string from emulated type.
        /// </summary>
        public void AdjustEmulatedPlusUserAgentString() => _emulatedPlusUserAgentString = GetUserAgentString(_emulatedPlusUserAgentType);

        /// <summary>
        /// Normalizes additional configuration data for a syntheticnode.
        /// </summary>
        public void AdjustAdditionalConfigurationData() => _additionalConfigurationData = ParseAdditionalConfigurationData(_additionalConfigurationData);

        /// <summary>
        /// Assigns test flags to objects in which BackEnd only allows setting Options and TestType.
        /// </summary>
        public void AdjustBackwardsCompatibleTestFlags()
        {
            // Translate HttpSettingsId to AvailableTestFlag
            if (HttpSettingsId == 2) // 2 = DNS, 1 = URL, 0 = IP
            {
                // Switch to AvailableTestFlag.DnsOnly
                this.SetTestFlag(AvailableTestFlag.DnsOnly, true); // 4 is DnsOnly
            }
        }

        /// <summary>
        /// Verifies test can be used with an old agent based on data version, processes overwrites to prevent old agent
        /// from performing tests that lead to software crashes.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>True if can be used.</returns>
        public bool IsDataValidForVersionAndCure(byte version)
        {
            // getting "unknown monitor type: 28" for SyntheticCertificateTest, etc. A bad combination of ping and trace route was added with the Cert test.
            if (version < JsonSizeV22 && IsEnabledForTraceRouteAny(_monitorTypeBitFlags) && IsEnabledForPingAny(_monitorTypeBitFlags))
            {
                // ReSharper disable once SwitchStatementMissingSomeCases
                switch (DisplayTestTypeToUse)
                {
                    case AvailableDisplayTestType.SyntheticPublicKeyPrimary:
                        // remove all pings, keep the trace routes
                        _monitorTypeBitFlags &= ~SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing;
                        break;

                    default:
                        // remove all traceroutes, keep the pings
                        _monitorTypeBitFlags &= ~SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute;
                        break;
                }
            }

            // getting "unknown monitor type: 42" for SyntheticPingTestBgp, etc.
            if (version < JsonSizeV28 && HasMonitorType(AvailableMonitorType.SyntheticPingTestBgp))
            {
                // asking for a pure BGP test, cannot produce a valid test
                if (SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(_monitorTypeBitFlags, false) == AvailableMonitorType.SyntheticPingTestBgp)
                {
                    return false;
                }

                SetMonitorType(AvailableMonitorType.SyntheticPingTestBgp, false);
                // Removing BGP can also leave no flags when BGP was combined with nothing the
                // agent can run.
                if (_monitorTypeBitFlags == 0L)
                {
                    return false;
                }
            }

            // add header config to test again
            // version can be 26 (indirect path) and 30 (direct path) because 2024.11.1.690 is JSON_VERSION = 30
            // logging from AdjustRequestHeaders()
            if (version <= JsonSizeV29)
            {
                AdjustRequestHeaders();
            }

            // cannot use javascript with chrome
            if (version < 56 && _apiTransactionScriptType.HasValue)
            {
                if (_apiTransactionScriptType is AvailableApiTransactionScriptType.MultiStepChainableJavascript or AvailableApiTransactionScriptType.SingleStepTransactionalJavascript)
                {
                    // Javascript scripts on Chrome cannot be cured by dropping a part, so the test
                    // is rejected for agents below version 56.
                    if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChrome, _monitorTypeBitFlags))
                    {
                        return false;
                    }
                }
            }

            // older agents do not support proxy configurations
            if (version < 61 && _listProxyConfig != null)
            {
                // Proxy settings are dropped instead of rejecting the test, so agents below
                // version 61 run it without a proxy.
                _listProxyConfig = null;
            }

            return true;
        }

        /// <summary>
        /// Assigns the alert group items used by the synthetic agent webhook.
        /// </summary>
        private void AssignAlertGroupForSyntheticAgentWebhook(FeederAlertGroup alertGroup, bool isRecentChange) =>
            AssignAlertGroup(out _listApiRealTimeSummaryAlertGroupItems, alertGroup, isRecentChange, true, true);

        /// <summary>
        /// Assigns the alert group items used by the synthetic agent.
        /// </summary>
        private void AssignAlertGroupForSyntheticAgent(FeederAlertGroup alertGroup, bool isRecentChange, bool isSyntheticAgentFull) =>
            AssignAlertGroup(out _listAlertGroupItems, alertGroup, isRecentChange, isSyntheticAgentFull, false);

        /// <summary>
        /// Assigns alert group items unless the test flag restricts it and there was no recent change.
        /// </summary>
        private void AssignAlertGroup(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, FeederAlertGroup alertGroup, bool isRecentChange, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            // With the recent change only flag, items are assigned only when there was a recent
            // change; otherwise the target list is set to null.
            if (!this.HasTestFlag(AvailableTestFlag.AlertsRecentChangeOnly) || isRecentChange)
            {
                AssignListAlertGroupItemsInternal(out listAlertGroupItemsToUpdate, alertGroup?.ListItems, isSyntheticAgentFull, isAgentWebhook);
                return;
            }

            listAlertGroupItemsToUpdate = null;
        }

        /// <summary>
        /// Assigns alert group items from the given list.
        /// </summary>
        private void AssignListAlertGroupItems(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, IList<FeederAlertGroupItem> list, bool isAgentWebhook) =>
            AssignListAlertGroupItemsInternal(out listAlertGroupItemsToUpdate, list, true, isAgentWebhook);

        /// <summary>
        /// Deletes the client certificate file, if any.
        /// </summary>
        private void DeleteCertificateFile()
        {
            // A missing file leaves the filename as it is; after a failed delete the name is also
            // kept, so a later call can try again.
            if (string.IsNullOrEmpty(_clientPemCertFilename) || !File.Exists(_clientPemCertFilename))
                return;

            try
            {
                File.Delete(_clientPemCertFilename);
                _clientPemCertFilename = string.Empty;
            }
            catch (Exception e)
            {
                LoggerSingleton.Log?.From().Error(e, "Failed to delete " + _clientPemCertFilename);
            }
        }
    }
}
