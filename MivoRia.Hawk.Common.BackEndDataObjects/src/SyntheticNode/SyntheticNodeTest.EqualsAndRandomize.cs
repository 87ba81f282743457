/*
 * Gives SyntheticNodeTest value equality and random population. Equals compares every field and
 * count pairwise, loosens two checks by version, and ends with CompareCollections. Randomize
 * clears the object and draws a version first. It then fills fields inside nested version
 * thresholds, so a higher version draws more fields. Later draws depend on earlier ones: the group
 * number yields the monitor type flags, which decide whether FTP, snapshot and emulated-plus
 * fields are drawn, and the test id decides the instantaneous id and the division id. One
 * parameters dictionary feeds every RandomizeUtility call and may be changed for old versions.
 */
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
    {
        #region Equals

        /// <summary>
        /// The other instance must not be null, because its fields are read with no null check.
        /// Counts are compared here, and CompareCollections runs last, only after every scalar
        /// field has matched.
        /// </summary>
        public bool Equals(SyntheticNodeTest other)
        {
            // Only this instance's Version decides which version-dependent relaxations apply. The
            // other instance's Version is not compared directly.
            byte version = Version;
            // Nullable monitor version types are compared through GetValueOrDefault, so null
            // matches the default value. The script type also requires both values to be null or
            // both non-null. Certificate bytes are compared as Base64 strings, and null matches
            // only null. The encrypted-user-name flag is ignored at or below JsonSizeV5. Below
            // JsonSizeV22, a DSCP of 0xFF equals 0: at version 21, 0xFF and 0 compare equal, but
            // at JsonSizeV22 they differ.
            return _testId == other._testId && _testVersion == other._testVersion && _groupNumber == other._groupNumber
                && _testBitFlags == other._testBitFlags && _testTypeId == other._testTypeId && _monitorTypeBitFlags == other._monitorTypeBitFlags
                && ObjectUtility.Equals(_monitorVersion, other._monitorVersion) && ObjectUtility.Equals(_monitorVersionId, other._monitorVersionId)
                && _monitorVersionType.GetValueOrDefault() == other._monitorVersionType.GetValueOrDefault() && _syntheticLocationId == other._syntheticLocationId
                && _divisionId == other._divisionId && _instantaneousId == other._instantaneousId && string.Equals(_url, other._url)
                && string.Equals(_requestPostData, other._requestPostData) && _requestPostDataFormatType == other._requestPostDataFormatType
                && string.Equals(_additionalConfigurationData, other._additionalConfigurationData) && _reportWindowTime == other._reportWindowTime
                && _httpMethodTypeId == other._httpMethodTypeId && _authenticationMethodTypeId == other._authenticationMethodTypeId
                && ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword) && ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey)
                && string.Equals(_authenticationUserName, other._authenticationUserName)
                && (version <= JsonSizeV5 || _hasEncryptedUserName == other._hasEncryptedUserName) && ContinuousFrequencyMSec == other.ContinuousFrequencyMSec
                && CountRequestHeaders == other.CountRequestHeaders && CountAlertGroupItems == other.CountAlertGroupItems
                && CountApiRealTimeSummaryRequestHeaders == other.CountApiRealTimeSummaryRequestHeaders
                && CountApiRealTimeSummaryAlertGroupItems == other.CountApiRealTimeSummaryAlertGroupItems && CountCustomTestDataElements == other.CountCustomTestDataElements
                && CountDivisionInsightIndicators == other.CountDivisionInsightIndicators && CountDivisionInsightTracepoints == other.CountDivisionInsightTracepoints
                && CountFileReferences == other.CountFileReferences && _ftpTestBitFlags == other._ftpTestBitFlags
                && FtpTestUploadFileSize == other.FtpTestUploadFileSize && _captureSnapshotFilmStripFreq == other._captureSnapshotFilmStripFreq
                && string.Equals(_pingOverride, other._pingOverride) && _dnsQueryTypeId == other._dnsQueryTypeId
                && _apiPostUrlRealTimeFormatType == other._apiPostUrlRealTimeFormatType && string.Equals(_apiPostUrlRealTime, other._apiPostUrlRealTime)
                && _divisionParentId == other._divisionParentId && _divisionParentType == other._divisionParentType && string.Equals(_testName, other._testName)
                && _emulatedPlusUserAgentType == other._emulatedPlusUserAgentType && string.Equals(_emulatedPlusUserAgentString, other._emulatedPlusUserAgentString)
                && _width == other._width && _height == other._height && HttpSettingsId == other.HttpSettingsId
                && ObjectUtility.Equals(_miniHarLog, other._miniHarLog) && _actualRuntime == other._actualRuntime
                && _actualRuntimeSpanOffset == other._actualRuntimeSpanOffset && _runMinutesFrequency == other._runMinutesFrequency
                && _pingAttempts == other._pingAttempts && _pingBufferSize == other._pingBufferSize
                && _expectedRuntime == other._expectedRuntime && _waitForNoRequestOverride == other._waitForNoRequestOverride
                && _maxDownloadBytes == other._maxDownloadBytes
                && _maxStepRuntimeSecOverride == other._maxStepRuntimeSecOverride
                && (((CertificateData == null) && (other.CertificateData == null))
                    || ((CertificateData != null) && (other.CertificateData != null) &&
                        string.Equals(Convert.ToBase64String(CertificateData), Convert.ToBase64String(other.CertificateData))))
                && ObjectUtility.Equals(_certificateThumbprint, other._certificateThumbprint)
                    && _apiPostUrlRealTimeNumOfAttemptsBeforeAlert == other._apiPostUrlRealTimeNumOfAttemptsBeforeAlert
                && string.Equals(_customizedFormatData, other._customizedFormatData) && _customizedFormatType == other._customizedFormatType
                && _isUsingCloudStorageOverride == other._isUsingCloudStorageOverride && string.Equals(_selfZonePattern, other._selfZonePattern)
                && _isSelfZonePatternInRegexFormat == other._isSelfZonePatternInRegexFormat && _selfZoneRegexFlags == other._selfZoneRegexFlags
                && CountAuthenticationTokens == other.CountAuthenticationTokens && CountAuthenticationUsernamePasswords == other.CountAuthenticationUsernamePasswords
                && ObjectUtility.Equals(_publicKeyThumbprint, other._publicKeyThumbprint) && string.Equals(_publishMessage, other._publishMessage)
                && string.Equals(_publishTopic, other._publishTopic) && string.Equals(_subscribeTopic, other._subscribeTopic)
                && ((_apiTransactionScriptType.GetValueOrDefault() == other._apiTransactionScriptType.GetValueOrDefault()) && (_apiTransactionScriptType != null) == (other._apiTransactionScriptType != null))
                && ObjectUtility.Equals<int, FileReferenceData>(_dictionaryFileData, other._dictionaryFileData)
                && ObjectUtility.Equals(DnsQueryAttempts, other.DnsQueryAttempts)
                && ObjectUtility.Equals(DnsQueryTimeout, other.DnsQueryTimeout)
                && (_dscpValue == other._dscpValue || (version < JsonSizeV22 && ((_dscpValue == 0xFF && other._dscpValue == 0) || (_dscpValue == 0 && other._dscpValue == 0xFF))))
                && _ecnValue == other._ecnValue && _lastHopProbeCount == other._lastHopProbeCount && _pingsPerHop == other._pingsPerHop
                && ObjectUtility.Equals(PlaybackTime, other.PlaybackTime) && _thresholdForContinuousFailingHops == other._thresholdForContinuousFailingHops
                && CompareCollections(other);
        }

        #endregion Equals

        //
        // IRandomize Members
        //
        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, so any field the drawn version does not reach keeps whatever Clear
            // leaves in it.
            Clear();
            // The version is drawn before anything else because almost every later branch is gated
            // on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            // This local list is filled twice: once for the real-time summary alert items and
            // later for the main alert items.
            List<FeederAlertGroupItem> listAlertGroupItems = null;
            _testId = RandomizeUtility.RandomLong(parameters, RandomizeId);
            // A test id divisible by the drawn modulo becomes an instantaneous test. For example,
            // with a modulo of 10, an id of 40 moves to _instantaneousId and _testId becomes 0.
            if (_testId % RandomizeUtility.RandomInt(parameters, RandomizeInstantaneousIdModulo) == 0)
            {
                _instantaneousId = _testId;
                _testId = 0;
            }
            // Below version 16, the alert group item step type is forced to a zeroed parameter.
            if (version < 16)
            {
                // A null dictionary is replaced by a new one. A dictionary passed in is written
                // to, so the zeroed step type stays in it for later calls.
                parameters ??= new Dictionary<string, RandomizeParameter>();
                parameters["FeederAlertGroupItem.StepType"] = ZeroedRandomizeParameter.Instance;
            }
            // The group number is drawn before the monitor type flags because those flags are
            // derived from it.
            _groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            // Before version 20, values of 31 and above are remapped: 31 becomes 0, and 40 becomes
            // 8.
            if (_groupNumber >= 31 && version < 20)
            {
                _groupNumber = (byte)(_groupNumber == 31 ? 0 : (_groupNumber - 32));
            }
            if (version > 11)
            {
                // From version 12, the bit flags are drawn as a long; earlier versions get an int,
                // which is widened on assignment.
                _testBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            }
            else
            {
                _testBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags);
            }
            // The monitor type flags are computed from the group number, not drawn, so the FTP and
            // emulated-plus checks below follow _groupNumber.
            _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(_groupNumber);
            _syntheticLocationId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticLocationId);
            // Because _testId may have been set to 0 above, every instantaneous test gets a
            // division id of 1. The remainder is offset by one, so a zero remainder also gives 1.
            _divisionId = 1 + (int)(_testId % RandomizeUtility.RandomInt(parameters, RandomizeDivisionIdModulo));
            _authenticationMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            // Each nested threshold adds the fields of the next version: version 3 reaches FTP, 4
            // reaches snapshots, 5 the ping override, 6 the DNS query type, 7 the real-time API
            // post, and 8 and later reach emulated plus and RandomizeV10AndUp.
            if (version > 1)
            {
                TestTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);
                if (version > 2)
                {
                    // FTP flags are drawn only for monitor types that target FTP. The upload size
                    // is drawn only when those flags include the upload test.
                    if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
                    {
                        _ftpTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);
                        if (this.HasFtpTestFlag(AvailableFtpTestFlag.UploadTest))
                        {
                            _ftpTestUploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestUploadFileSize);
                        }
                    }
                    if (version > 3)
                    {
                        // The film strip frequency is drawn only when the test has the
                        // capture-snapshot monitor type.
                        if (HasMonitorType(AvailableMonitorType.CaptureSnapshot))
                        {
                            CaptureSnapshotFilmStripFreq = RandomizeUtility.RandomShort(parameters, RandomizeCaptureSnapshotFilmStripFreq);
                        }
                        if (version > 4)
                        {
                            // The ping override stays unset unless a random boolean allows it.
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingOverride))
                            {
                                PingOverride = RandomizeUtility.RandomString(parameters, RandomizePingOverride);
                            }
                            if (version > 5)
                            {
                                _dnsQueryTypeId = RandomizeUtility.RandomUShort(parameters, RandomizeDnsQueryTypeId);
                                if (version > 6)
                                {
                                    _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeFormatType);
                                    // A real-time API post format other than Undefined turns on
                                    // the post URL, division parent, test name and real-time
                                    // summary alert items. With Undefined, all of these stay
                                    // unset.
                                    if (_apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.Undefined)
                                    {
                                        ApiPostUrlRealTime = string.Format(CultureInfo.InvariantCulture, "https://api.{0}.com/", RandomizeUtility.RandomString(parameters, RandomizeApiPostUrlRealTime));
                                        _divisionParentType = (AvailableObjectType)
                                            RandomizeUtility.RandomByte(parameters, RandomizeDivisionParentType);
                                        // A MonitoringRule parent type leaves _divisionParentId
                                        // unset; every other type draws a random parent id.
                                        if (_divisionParentType != AvailableObjectType.MonitoringRule)
                                        {
                                            _divisionParentId = RandomizeUtility.RandomLong(parameters, RandomizeDivisionParentId);
                                        }
                                        TestName = RandomizeUtility.RandomString(parameters, RandomizeTestName);
                                        RandomizeUtility.RandomizeList(ref listAlertGroupItems, parameters, RandomizeUtility.RandomInt(parameters,
                                            RandomizeCountApiRealTimeSummaryAlertGroupItems));
                                        // The true argument marks these items as the real-time
                                        // summary list, unlike the false passed for the main alert
                                        // list below.
                                        AssignListAlertGroupItems(out _listApiRealTimeSummaryAlertGroupItems, listAlertGroupItems, true);
                                    }
                                    if (version > 7)
                                    {
                                        // The user agent type, and sometimes a mini HAR log, are
                                        // drawn only when the flags include emulated plus.
                                        if (SyntheticUtility.HasMonitorTypeEmulatedPlus(_monitorTypeBitFlags))
                                        {
                                            _emulatedPlusUserAgentType = (AvailableUserAgentType)RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMiniHarLog))
                                            {
                                                _miniHarLog = RandomizeUtility.RandomizeObject<MiniHarLog>(parameters);
                                            }
                                        }
                                        // The drawn version is passed in, so the fields for later
                                        // versions are gated there.
                                        RandomizeV10AndUp(parameters, version);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Credentials are drawn only for a nonzero authentication method. The plain password
            // is encrypted at once, and only the ciphertext and the key output by Encrypt are
            // stored. A zero method clears all three values.
            if (_authenticationMethodTypeId != 0)
            {
                string authenticationPassword = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);
                _authenticationPassword = EncryptSymmetricRinjdael.Encrypt(authenticationPassword, out _authenticationPasswordKey);
                AuthenticationUserName = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUserName);
            }
            else
            {
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
                AuthenticationUserName = null;
            }
            // The URL is reset first, so HTML content tests end with a null URL.
            _url = null;
            if (!IsHtmlContentTest)
            {
                _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            }
            _requestPostData = null;
            // HTML content tests always get post data; other tests get it only when a random
            // boolean allows it.
            if (IsHtmlContentTest || RandomizeUtility.RandomBoolean(parameters, RandomizeHasRequestPostData))
            {
                _requestPostData = RandomizeUtility.RandomString(parameters, RandomizeRequestPostData).Trim();
                // The trimmed text is re-encoded according to the current format type. With
                // Base64, "ab" becomes "YWI=". Hex converts the same UTF-8 bytes. Undefined and
                // any other format type keep the plain text, and so does an empty string.
                if (!string.IsNullOrEmpty(_requestPostData) && (_requestPostDataFormatType != AvailableTextFormatType.Undefined))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(_requestPostData);
                    switch (_requestPostDataFormatType)
                    {
                        case AvailableTextFormatType.Hex:
                            _requestPostData = StringUtility.ConvertByteArrayToHexString(bytes);
                            break;

                        case AvailableTextFormatType.Base64:
                            _requestPostData = Convert.ToBase64String(bytes);
                            break;
                    }
                }
            }
            // The report window is counted back in whole 5-minute steps from now.
            int intReportWindowTimeIntervalAgo = RandomizeUtility.RandomInt(parameters, RandomizeReportWindowTime5MinuteIntervalAgo);
            DateTime utcNow = DateTime.UtcNow;
            // The time is rebuilt from the date, hour and minute, so seconds are dropped, and the
            // minute is rounded down to a multiple of 5. For example, at 14:37 with 2 intervals
            // ago: 37 − 2 − 10 = 25, giving 14:25. Subtracting enough minutes moves into an
            // earlier hour or day.
            _reportWindowTime = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(utcNow.Minute - utcNow.Minute % 5 - 5 * intReportWindowTimeIntervalAgo);
            // The local list used for the real-time summary items is passed again, by reference,
            // to build the main alert group items.
            RandomizeUtility.RandomizeList(ref listAlertGroupItems, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountAlertGroupItems));
            AssignListAlertGroupItems(out _listAlertGroupItems, listAlertGroupItems, false);
            // Request headers and custom test data elements are drawn for every version, each with
            // its own random count.
            RandomizeUtility.RandomizeList(ref _listRequestHeaders, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRequestHeaders));
            RandomizeUtility.RandomizeList(ref _listCustomTestDataElements, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountCustomTestDataElements));
        }

        #endregion Randomize
    }
}
