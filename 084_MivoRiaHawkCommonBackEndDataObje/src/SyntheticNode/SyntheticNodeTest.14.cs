/*
 * Extends the synthetic test definition with request parsing, post-load adjustment, version
 * upgrade checks, alert group assignment and certificate cleanup. ReadRequest fills fields from a
 * JSON request that must carry an integer "monitor" key; everything else in the request is
 * optional and parsed only after that key is found. Placeholder insight elements added there are
 * later resolved against the division by AssignInsightDataForInstantaneousTest. The Adjust methods
 * each normalize one concern (tracing headers, download limit, monitor type, version, user agent,
 * configuration data, legacy flags) and can be called independently after loading.
 * IsDataValidForVersionAndCure repairs data written by older serialized versions and reports false
 * when it cannot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IP;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Data;
using MivoRia.Common.Encrypt.NetCore;
using MivoRia.Common.Feature;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Script;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Historian;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.Helper;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.Timing;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.Webhook;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    //data for this tester
    public partial class SyntheticNodeTest :
        BaseVersionedData,
        ICloneable,
        IComparable<SyntheticNodeTest>,
        IDataValidator,
        IEquatable<SyntheticNodeTest>,
        IInstantTestDefinition,
        IJsonReaderWriter,
        IJsonRequestReader,
        IJsonReaderWriterByteDictionary,
        IKey,
        IRandomize
    {
        public void AdjustRequestHeaders(bool flushRequestHeaders = false)
        {
            // Does nothing unless tracing is on and at least one HTTP-based monitor type bit is
            // set, so the header list stays untouched for other tests.
            if (!DoTracing || !SyntheticUtility.HasMonitorTypeHttpBased(_monitorTypeBitFlags)) return;

            // The list is rebuilt only when asked to flush or when it has never been created;
            // otherwise the four tracing headers below are appended after any entries already
            // there, so calling twice without flushing adds them twice.
            if (flushRequestHeaders || _listRequestHeaders == null) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(4);

            // The flags can hold several monitor types at once; only the primary one is reduced to
            // a single monitor type and used in the tracing id.
            var monitorTypeBitFlags = SyntheticUtility.GetPrimaryMonitorTypeBitFlags(_monitorTypeBitFlags);
            var monitorTypeToUse = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(monitorTypeBitFlags, false);
            string tracingId;
            long tracingTest;
            // A scheduled test builds its id from test, location, monitor type and report window
            // time. An instant test has no test id and uses its instantaneous id for both the
            // tracing id and the test header value.
            if (!IsInstantaneousTest)
            {
                tracingId = SyntheticNodeUtility.GetTracingId(_testId, _syntheticLocationId, monitorTypeToUse, _reportWindowTime);
                tracingTest = _testId;
            }
            else
            {
                tracingId = SyntheticNodeUtility.GetTracingId(_instantaneousId, monitorTypeToUse);
                tracingTest = _instantaneousId;
            }
            // Each value is added twice, once plain and once with the ".*" argument, for both the
            // trace id header and the trace test id header.
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.RequestHeaderSetting, tracingId, MivoriaTraceId));
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.RequestHeaderSetting, tracingId, MivoriaTraceId, ".*"));
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.RequestHeaderSetting, tracingTest.ToString(), MivoriaTraceTestId));
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.RequestHeaderSetting, tracingTest.ToString(), MivoriaTraceTestId, ".*"));
        }
        public void AssignActualRuntimeSpanOffset(DateTime utcNow, TimeSpan spanOffsetFallback)
        {
            // DateTime.MinValue marks that no actual runtime was recorded, so the fallback offset
            // is used. Example: utcNow 10:00:30 and _actualRuntime 10:00:00 give an offset of 30
            // seconds.
            if (!_actualRuntime.Equals(DateTime.MinValue)) _actualRuntimeSpanOffset = utcNow - _actualRuntime;
            else _actualRuntimeSpanOffset = spanOffsetFallback;
        }
        public void AssignInsightDataForInstantaneousTest(FeederDivision division)
        {
            // Division insight dictionaries are set for every test; the element resolution below
            // runs only for instantaneous tests.
            SetDivisionInsightDictionaries(division);
            if (IsInstantaneousTest)
            {
                var countListCustomTestDataElements = CountCustomTestDataElements;
                // With no division, the id is 0, so only elements whose DivisionId is 0 can be
                // kept.
                var divisionId = division?.Id ?? 0;
                if (0 < countListCustomTestDataElements)
                {
                    FeederCustomTestDataElement element;
                    FeederCustomTestDataElementJob feederCustomTestDataElementJob = FeederCustomTestDataElementJob.Instance;
                    // When the job instance is null nothing is resolved or removed, and
                    // placeholder entries stay in the list.
                    if (feederCustomTestDataElementJob != null)
                    {
                        FeederCustomTestDataElementFlyweight tempObject, elementToUse;
                        int elementId;
                        for (int ii = 0; ii < countListCustomTestDataElements; ii++)
                        {
                            tempObject = _listCustomTestDataElements[ii];
                            // Entries that are not empty are already resolved and are left as they
                            // are; only empty ones are looked up by id.
                            if (!tempObject.IsEmpty) continue;

                            elementToUse = null;
                            elementId = tempObject.Id;
                            if (0 < elementId)
                            {
                                element = feederCustomTestDataElementJob[elementId];
                                // An element is accepted only if the job knows the id and it
                                // belongs to the same division; a lookup miss and a division
                                // mismatch both lead to removal.
                                if (element != null && element.DivisionId == divisionId) elementToUse = new FeederCustomTestDataElementFlyweight(element);
                            }
                            if (elementToUse != null)
                            {
                                _listCustomTestDataElements[ii] = elementToUse;
                            }
                            else
                            {
                                // Decrementing both the index and the count keeps the loop on the
                                // slot that the next entry just moved into. Example: two empty
                                // entries with ids 5 and 9, where 5 is unknown: index 0 is
                                // removed, ii returns to 0, the count drops to 1, and id 9 is
                                // checked at index 0.
                                _listCustomTestDataElements.RemoveAt(ii--);
                                countListCustomTestDataElements--;
                            }
                        }
                    }
                }
            }
        }
        public void ReadRequest(JsonObject reader)
        {
            // Set before any parsing, so it holds even when the request is not a dictionary or has
            // no monitor key.
            this.IsIpAddressAlreadyChecked = true;

            if (reader.IsDictionary)
            {
                var jsonDictionary = reader.DictionaryObject;
                JsonObject itemObject;

                // All further fields are read only when "monitor" is an integer; a request without
                // it changes nothing but the flag above.
                if (jsonDictionary.TryGetValue("monitor", out itemObject) && itemObject.IsInteger)
                {
                    var monitorTypeToUse = (AvailableMonitorType)(int)itemObject.IntegerObject;
                    // Replaces the whole flag set with the single requested type; the webhook,
                    // ping and trace route bits below are ORed on top of it.
                    _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeToUse);

                    if (jsonDictionary.TryGetValue("url", out itemObject) && itemObject.IsStringAndHasLength) _url = itemObject.StringObject;

                    if (jsonDictionary.TryGetValue("divisionId", out itemObject) && itemObject.IsInteger) _divisionId = (short)itemObject.IntegerObject;

                    if (jsonDictionary.TryGetValue("nodeId", out itemObject) && itemObject.IsInteger) _syntheticLocationId = (short)itemObject.IntegerObject;

                    if (jsonDictionary.TryGetValue("testTypeId", out itemObject) && itemObject.IsInteger)
                        TestTypeId = (byte)itemObject.IntegerObject;

                    if (jsonDictionary.TryGetValue("testFlags", out itemObject) && itemObject.IsArray)
                    {
                        // The flags are reset as soon as the array is present, so an empty array
                        // clears them. Entries that are not numeric strings are skipped. Example:
                        // ["1","4","x"] gives 5.
                        _testBitFlags = 0;

                        var itemArray = itemObject.ArrayObject;
                        if (0 < itemArray.Count)
                        {
                            long tempFlag;
                            foreach (var item in itemArray)
                            {
                                if (item.IsStringAndHasLength && long.TryParse(item.StringObject, out tempFlag)) _testBitFlags |= tempFlag;
                            }
                        }
                    }

                    if (jsonDictionary.TryGetValue("ftpTestFlags", out itemObject) && itemObject.IsArray)
                    {
                        // Same parsing as testFlags, but the values are ints and go into the FTP
                        // flags.
                        _ftpTestBitFlags = 0;

                        var itemArray = itemObject.ArrayObject;
                        if (0 < itemArray.Count)
                        {
                            int tempFlag;
                            foreach (var item in itemArray)
                            {
                                if (item.IsStringAndHasLength && int.TryParse(item.StringObject, out tempFlag)) _ftpTestBitFlags |= tempFlag;
                            }
                        }
                    }

                    if (jsonDictionary.TryGetValue("auth", out itemObject) && itemObject.IsDictionary)
                    {
                        var itemAuthDictionary = itemObject.DictionaryObject;
                        if (0 < itemAuthDictionary.Count)
                        {
                            if (itemAuthDictionary.TryGetValue("userName", out itemObject) && itemObject.IsStringAndHasLength) _authenticationUserName = itemObject.StringObject;

                            // The password is passed through EncryptPassword instead of being
                            // stored as received.
                            if (itemAuthDictionary.TryGetValue("password", out itemObject) && itemObject.IsStringAndHasLength) EncryptPassword(itemObject.StringObject);

                            if (itemAuthDictionary.TryGetValue("type", out itemObject) && itemObject.IsInteger) _authenticationMethodTypeId = (byte)itemObject.IntegerObject;
                        }
                    }
                    if (jsonDictionary.TryGetValue("insightIds", out itemObject) && itemObject.IsArray)
                    {
                        var itemArray = itemObject.ArrayObject;
                        if (0 < itemArray.Count)
                        {
                            foreach (var item in itemArray)
                            {
                                // Only positive ids are added, each as a flyweight built from the
                                // id alone; AssignInsightDataForInstantaneousTest later swaps
                                // these for full elements or drops them.
                                if (item.IsInteger && 0 < item.IntegerObject) AddCustomTestDataElement(new FeederCustomTestDataElementFlyweight((int)item.IntegerObject));
                            }
                        }
                    }
                    if (jsonDictionary.TryGetValue("expandedAuth", out itemObject) && itemObject.IsArray)
                    {
                        // The existing dictionary is dropped whenever the key is present, so an
                        // empty array clears all username and password entries.
                        _dictionaryAuthenticationUsernamePasswords = null;

                        var itemArray = itemObject.ArrayObject;
                        if (0 < itemArray.Count)
                        {
                            JsonObject jsonObjectAlias, jsonObjectUserName, jsonObjectPassword;
                            foreach (var item in itemArray)
                            {
                                if (item.IsDictionary)
                                {
                                    jsonObjectAlias = item.DictionaryObject["alias"];
                                    jsonObjectUserName = item.DictionaryObject["userName"];
                                    jsonObjectPassword = item.DictionaryObject["password"];

                                    // An entry is added only when alias, user name and password
                                    // are all non-empty strings; TryAddToAuthentication receives
                                    // the field by ref so it can fill it.
                                    if (jsonObjectAlias.IsStringAndHasLength && jsonObjectUserName.IsStringAndHasLength && jsonObjectPassword.IsStringAndHasLength) TryAddToAuthentication(jsonObjectAlias.StringObject, jsonObjectUserName.StringObject, jsonObjectPassword.StringObject, ref _dictionaryAuthenticationUsernamePasswords);
                                }
                            }
                        }
                    }
                    if (jsonDictionary.TryGetValue("expandedAuthTokens", out itemObject) && itemObject.IsArray)
                    {
                        // As with expandedAuth, the key being present clears earlier tokens;
                        // tokens carry an alias and a secret but no user name.
                        _dictionaryAuthenticationTokens = null;

                        var itemArray = itemObject.ArrayObject;
                        if (0 < itemArray.Count)
                        {
                            JsonObject jsonAlias, jsonPassword;
                            foreach (var item in itemArray)
                            {
                                if (item.IsDictionary)
                                {
                                    jsonAlias = item.DictionaryObject["alias"];
                                    jsonPassword = item.DictionaryObject["password"];
                                    if (jsonAlias.IsStringAndHasLength && jsonPassword.IsStringAndHasLength) TryAddToAuthentication(jsonAlias.StringObject, null, jsonPassword.StringObject, ref _dictionaryAuthenticationTokens, AvailableAuthenticationType.Tokens);
                                }
                            }
                        }
                    }
                    if (jsonDictionary.TryGetValue("testDataWebhookUrl", out itemObject) && itemObject.IsStringAndHasLength)
                    {
                        _apiPostUrlRealTime = itemObject.StringObject;
                        // A webhook URL also turns on the webhook push monitor bit, in addition to
                        // the primary type.
                        _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticWebhookPush);
                    }
                    if (jsonDictionary.TryGetValue("testDataWebhookFormatType", out itemObject) && itemObject.IsInteger) _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)(int)itemObject.IntegerObject;
                    if (jsonDictionary.TryGetValue("testDataWebhookTemplate", out itemObject) && itemObject.IsStringAndHasLength) CustomizedFormatData = itemObject.StringObject;

                    if (jsonDictionary.TryGetValue("options", out itemObject) && itemObject.IsDictionary)
                    {
                        var itemOptionsDictionary = itemObject.DictionaryObject;
                        if (0 < itemOptionsDictionary.Count)
                        {
                            if (itemOptionsDictionary.TryGetValue("pingMonitor", out itemObject) && itemObject.IsInteger)
                            {
                                var itemMonitorType = (AvailableMonitorType)(int)itemObject.IntegerObject;
                                if (itemMonitorType != AvailableMonitorType.Undefined)
                                {
                                    // A ping bit is added only when the primary type is not
                                    // already a ping type, and only for the three ping variants
                                    // listed; any other value is ignored.
                                    if (!SyntheticUtility.IsSyntheticPingMonitorType(monitorTypeToUse))
                                    {
                                        switch (itemMonitorType)
                                        {
                                            case AvailableMonitorType.SyntheticPing:
                                            case AvailableMonitorType.SyntheticPingNamedNode:
                                            case AvailableMonitorType.SyntheticPingNamedNodeUsingSyntheticNetwork:
                                                _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags((AvailableMonitorType)(int)itemObject.IntegerObject);
                                                break;
                                        }
                                    }
                                }
                            }
                            if (itemOptionsDictionary.TryGetValue("traceRouteMonitor", out itemObject) && itemObject.IsInteger)
                            {
                                var itemMonitorType = (AvailableMonitorType)(int)itemObject.IntegerObject;
                                if (itemMonitorType != AvailableMonitorType.Undefined)
                                {
                                    // Same rule for trace route, whose accepted list also includes
                                    // background write and BGP watch.
                                    if (!SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorTypeToUse))
                                    {
                                        switch (itemMonitorType)
                                        {
                                            case AvailableMonitorType.SyntheticTraceRoute:
                                            case AvailableMonitorType.SyntheticTraceRouteNamedNode:
                                            case AvailableMonitorType.SyntheticTraceRouteNamedNodeUsingSyntheticNetwork:
                                            case AvailableMonitorType.SyntheticBackgroundWrite:
                                            case AvailableMonitorType.SyntheticBgpWatch:
                                                _monitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(itemMonitorType);
                                                break;
                                        }
                                    }
                                }
                            }
                            if (itemOptionsDictionary.TryGetValue("filmStripFreq", out itemObject) && itemObject.IsInteger) _captureSnapshotFilmStripFreq = (short)itemObject.IntegerObject;
                            if (itemOptionsDictionary.TryGetValue("ftpTestUploadSize", out itemObject) && itemObject.IsInteger) _ftpTestUploadFileSize = (int)itemObject.IntegerObject;

                            // The shared height and width keys mean ping attempts and buffer size
                            // for ping or trace route primaries, and dimensions for every other
                            // type.
                            if (SyntheticUtility.IsSyntheticPingMonitorType(monitorTypeToUse) || SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorTypeToUse))
                            {
                                if (itemOptionsDictionary.TryGetValue("height", out itemObject) && itemObject.IsInteger) _pingAttempts = (short)itemObject.IntegerObject;
                                if (itemOptionsDictionary.TryGetValue("width", out itemObject) && itemObject.IsInteger) _pingBufferSize = (short)itemObject.IntegerObject;
                            }
                            else
                            {
                                if (itemOptionsDictionary.TryGetValue("height", out itemObject) && itemObject.IsInteger) _height = (short)itemObject.IntegerObject;
                                if (itemOptionsDictionary.TryGetValue("width", out itemObject) && itemObject.IsInteger) _width = (short)itemObject.IntegerObject;
                            }

                            if (itemOptionsDictionary.TryGetValue("requestHeaders", out itemObject) && itemObject.IsStringAndHasLength) AddRequestHeaders(itemObject.StringObject);
                            if (itemOptionsDictionary.TryGetValue("dnsQueryTypeId", out itemObject) && itemObject.IsInteger) _dnsQueryTypeId = (ushort)itemObject.IntegerObject;

                            // IsTransactionalTest is evaluated after the monitor flags above are
                            // set, so the script type is accepted only when those flags make the
                            // test transactional.
                            if (IsTransactionalTest && itemOptionsDictionary.TryGetValue("transactionScriptType", out itemObject) && itemObject.IsInteger) _apiTransactionScriptType = (AvailableApiTransactionScriptType)(int)itemObject.IntegerObject;

                            if (itemOptionsDictionary.TryGetValue("pingOverride", out itemObject) && itemObject.IsStringAndHasLength) _pingOverride = itemObject.StringObject;

                            if (itemOptionsDictionary.TryGetValue("emulatedPlusUserAgentTypeId", out itemObject) && itemObject.IsInteger) _emulatedPlusUserAgentType = (AvailableUserAgentType)(int)itemObject.IntegerObject;
                            if (itemOptionsDictionary.TryGetValue("emulatedPlusUserAgentTypeString", out itemObject) && itemObject.IsStringAndHasLength) _emulatedPlusUserAgentString = itemObject.StringObject;
                            if (itemOptionsDictionary.TryGetValue("additionalConfigData", out itemObject) && itemObject.IsStringAndHasLength) _additionalConfigurationData = itemObject.StringObject;

                            if (itemOptionsDictionary.TryGetValue("postFormatTypeId", out itemObject) && itemObject.IsInteger) _requestPostDataFormatType = (AvailableTextFormatType)(int)itemObject.IntegerObject;
                            if (itemOptionsDictionary.TryGetValue("requestPostData", out itemObject) && itemObject.IsStringAndHasLength) _requestPostData = itemObject.StringObject;

                            if (SyntheticUtility.IsSyntheticBrowserMonitorType(monitorTypeToUse))
                            {
                                // Accepted only for browser monitor types; other types ignore the
                                // key.
                                if (itemOptionsDictionary.TryGetValue("waitForNoRequestOverride", out itemObject) && itemObject.IsInteger) _waitForNoRequestOverride = (short)itemObject.IntegerObject;
                            }


                            if (itemOptionsDictionary.TryGetValue("maxDownloadBytes", out itemObject) && itemObject.IsInteger) MaxDownloadBytes = (int)itemObject.IntegerObject;
                            if (itemOptionsDictionary.TryGetValue("maxStepRuntimeSecOverride", out itemObject) && itemObject.IsInteger) _maxStepRuntimeSecOverride = (short)itemObject.IntegerObject;

                            if (itemOptionsDictionary.TryGetValue("certificateData", out itemObject) && itemObject.IsStringAndHasLength)
                            {
                                var certData = itemObject.StringObject;
                                // Decoded only for HTTP-based types that use a certificate; a
                                // malformed base64 string throws inside the try, so
                                // CertificateData keeps its earlier value.
                                if (!string.IsNullOrEmpty(certData) && SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorTypeToUse))
                                {
                                    try
                                    {
                                        CertificateData = Convert.FromBase64String(certData);
                                    }
                                    catch (Exception) { }
                                }
                            }
                            if (itemOptionsDictionary.TryGetValue("monitorVersion", out itemObject) && itemObject.IsStringAndHasLength) MonitorVersion = itemObject.StringObject;

                            // The cast through byte keeps only the low 8 bits. Example: 257
                            // becomes 1.
                            if (itemOptionsDictionary.TryGetValue("monitorVersionType", out itemObject) && itemObject.IsInteger) _monitorVersionType = (AvailableApplicationVersionType?)(int)(byte)itemObject.IntegerObject;

                            // IsString rather than IsStringAndHasLength, so an empty string still
                            // reaches the hex converter.
                            if (itemOptionsDictionary.TryGetValue("certificateThumbprint", out itemObject) && itemObject.IsString) _certificateThumbprint = StringUtility.ConvertHexStringToByteArray(itemObject.StringObject);
                            if (itemOptionsDictionary.TryGetValue("publicKeyThumbprint", out itemObject) && itemObject.IsString) _publicKeyThumbprint = StringUtility.ConvertHexStringToByteArray(itemObject.StringObject);
                        }
                    }
                }
            }
        }
        public void AdjustMaxDownloadBytesViaClientFeatures(FeederClient client, AvailableSyntheticNetworkType? syntheticNetworkType = null)
        {
            // A null network type counts as not Wifi. A null client counts as a client without the
            // extended override feature.
            if (!syntheticNetworkType.HasValue || syntheticNetworkType.Value != AvailableSyntheticNetworkType.Wifi)
            {
                if (client != null && client.HasFeature(AvailableFeatures.SyntheticTestSizeExtendedOverride))
                {
                    // With the feature, the fixed 30000000 applies only when
                    // DoAllowTestSizeOverride is set; otherwise the client's own threshold
                    // applies.
                    if (DoAllowTestSizeOverride) MaxDownloadBytes = 30000000;
                    else MaxDownloadBytes = client.TestSizePriceThresholdBytes;
                }
                else
                {
                    MaxDownloadBytes = FeederClientJob.DefaultTestSizePriceThresholdBytes;
                }
            }
            else
            {
                // Wifi uses its own pair of limits: the fixed 15000000 with the feature, or the
                // wireless maximum without it.
                if (client != null && client.HasFeature(AvailableFeatures.SyntheticTestSizeExtendedOverride)) MaxDownloadBytes = 15000000;
                else MaxDownloadBytes = FeederClientJob.MaxWirelessTestSizePriceThresholdBytes;
            }
        }
        public void AdjustMonitorType(AvailableSyntheticNetworkType? syntheticNetworkType)
        {
            // A null network type does not force Chrome; Wifi, Auto and Undefined do.
            if (_forceWifi && syntheticNetworkType.HasValue && (syntheticNetworkType == AvailableSyntheticNetworkType.Wifi || syntheticNetworkType == AvailableSyntheticNetworkType.Auto || syntheticNetworkType == AvailableSyntheticNetworkType.Undefined))
            {
                this.SetMonitorType(AvailableMonitorType.SyntheticBrowserChrome, true);
            }

            // Runs after the Wifi step and overwrites every flag, so BGP wins over a forced Chrome
            // type; debugging on error is turned off for it.
            if (DoBgp)
            {
                this.DoDebugOnError = false;
                this.DoDebugOnErrorFirstChild = false;
                _monitorTypeBitFlags = SyntheticUtility.MonitorTypeBitFlagSyntheticBgpWatch;
            }
        }
        public void AdjustMonitorVersion()
        {
            // A missing version type defaults to Browser before the id lookup.
            if (!_monitorVersionType.HasValue)
            {
                _monitorVersionType = AvailableApplicationVersionType.Browser;
            }
            if (_monitorVersionId.HasValue)
            {
                var feederApplicationVersionJob = FeederApplicationVersionJob.Instance;
                if (feederApplicationVersionJob != null)
                {
                    // When the job knows no such id, _monitorVersion becomes null; the id is still
                    // cleared, so the lookup happens only once.
                    _monitorVersion = feederApplicationVersionJob[_monitorVersionId.Value]?.VersionName;
                    // The id is cleared only when the job instance exists, so a call made before
                    // the job is available can retry later.
                    _monitorVersionId = null;
                }
            }
        }
        public void AdjustEmulatedPlusUserAgentString()
        {
            // Overwrites any user agent string read from the request with the one derived from the
            // type.
            _emulatedPlusUserAgentString = GetUserAgentString(_emulatedPlusUserAgentType);
        }
        public void AdjustAdditionalConfigurationData()
        {
            _additionalConfigurationData = ParseAdditionalConfigurationData(_additionalConfigurationData);
        }
        public void AdjustBackwardsCompatibleTestFlags()
        {
            // An HttpSettingsId of 2 is carried forward by setting the NoCacheLoad flag; other ids
            // leave the flags alone.
            if (this.HttpSettingsId == 2) this.SetTestFlag(AvailableTestFlag.NoCacheLoad, true);
        }
        /// <summary>
        /// Returns false when data from an older version cannot be repaired; otherwise fixes the
        /// fields in place and returns true.
        /// </summary>
        public bool IsDataValidForVersionAndCure(byte version)
        {
            // Older data with both ping and trace route bits keeps only one family, chosen by the
            // display test type.
            if (version < JsonSizeV22 &&
                IsEnabledForTraceRouteAny(_monitorTypeBitFlags) &&
                IsEnabledForPingAny(_monitorTypeBitFlags))
            {
                switch (DisplayTestTypeToUse)
                {
                    case AvailableDisplayTestType.ICMP:
                    // ICMP and any display type not listed keep ping and drop every trace route
                    // bit.
                    default:
                        _monitorTypeBitFlags &= ~SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute;
                        break;
                    case AvailableDisplayTestType.TraceRoute:
                        _monitorTypeBitFlags &= ~SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing;
                        break;
                }
            }

            // Before V28 a background write bit is removed. The data is rejected if background
            // write was the primary type, or if removing it leaves no monitor type at all.
            if (version < JsonSizeV28 && HasMonitorType(AvailableMonitorType.SyntheticBackgroundWrite))
            {
                if (SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(_monitorTypeBitFlags, false) == AvailableMonitorType.SyntheticBackgroundWrite) return false;
                SetMonitorType(AvailableMonitorType.SyntheticBackgroundWrite, false);
                if (_monitorTypeBitFlags == 0) return false;
            }

            // Rebuilds the tracing headers without flushing, so they are appended to any existing
            // list.
            if (version <= JsonSizeV29) AdjustRequestHeaders();

            // Before version 56, script type 3 or 4 combined with any Chrome browser bit makes the
            // data invalid.
            if (version < 56 && _apiTransactionScriptType.HasValue && ((int)_apiTransactionScriptType.Value == 3 || (int)_apiTransactionScriptType.Value == 4) && SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChrome, _monitorTypeBitFlags)) return false;

            // Proxy configuration from versions before 61 is discarded.
            if (version < 61 && _listProxyConfig != null) _listProxyConfig = null;
            return true;
        }

        private void AssignAlertGroupForSyntheticAgentWebhook(FeederAlertGroup alertGroup, bool isRecentChange)
        {
            // Writes the webhook summary list, always as a full agent with the webhook option set.
            AssignAlertGroup(out _listApiRealTimeSummaryAlertGroupItems, alertGroup, isRecentChange, isSyntheticAgentFull: true, isAgentWebhook: true);
        }
        private void AssignAlertGroupForSyntheticAgent(FeederAlertGroup alertGroup, bool isRecentChange, bool isSyntheticAgentFull)
        {
            // Writes the regular alert list; the caller chooses whether the agent is full.
            AssignAlertGroup(out _listAlertGroupItems, alertGroup, isRecentChange, isSyntheticAgentFull);
        }
        private void AssignAlertGroup(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, FeederAlertGroup alertGroup, bool isRecentChange, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            // With the StaticAlert flag set, the list is rebuilt only on a recent change;
            // otherwise it is set to null. A null alert group passes a null item list to the
            // builder.
            if (!this.HasTestFlag(AvailableTestFlag.StaticAlert) || isRecentChange) AssignListAlertGroupItemsInternal(out listAlertGroupItemsToUpdate, alertGroup?.ListItems, isSyntheticAgentFull, isAgentWebhook);
            else listAlertGroupItemsToUpdate = null;
        }
        private void AssignListAlertGroupItems(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, IList<FeederAlertGroupItem> list, bool isAgentWebhook)
        {
            // Unlike AssignAlertGroup, this skips the StaticAlert check and always treats the
            // agent as full.
            AssignListAlertGroupItemsInternal(out listAlertGroupItemsToUpdate, list, true, isAgentWebhook);
        }
        private void DeleteCertificateFile()
        {
            // Skips when there is no filename or the file is already gone; in that second case the
            // stored name is kept.
            if (string.IsNullOrEmpty(_clientPemCertFilename) || !File.Exists(_clientPemCertFilename)) return;
            try
            {
                File.Delete(_clientPemCertFilename);
                // The name is cleared only after a successful delete; on failure it is logged and
                // kept, so a later call can try again.
                _clientPemCertFilename = string.Empty;
            }
            catch (Exception e)
            {
                LoggerSingleton.Log?.From(FileName, nameof(DeleteCertificateFile), 8727).Error(e, $"Failed to delete {_clientPemCertFilename}");
            }
        }
    }
}
