/*
 * Gives SyntheticNodeTest field-by-field value equality and a randomized fill used to produce test
 * instances. Equals compares scalar fields, then the child-collection counts, and only then hands
 * off to CompareCollections. A few comparisons are relaxed according to this object's Version.
 * Randomize clears the object and picks a Version first. It then fills fields inside nested
 * version gates, so a field added at a later version stays at its cleared default for lower
 * versions. After the gates it fills authentication, URL, post data, report window time and the
 * lists, which do not depend on version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Node;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonRequestReader
    {
        #region IEquatable implementation

        /// <summary>Returns true if the specified object contains the same value as this object.</summary>
        public bool Equals(SyntheticNodeTest other)
        {
            // Only this object's Version decides the version-dependent rules below, so a.Equals(b)
            // and b.Equals(a) can differ when the two versions differ.
            var version = Version;
            // Evaluation short-circuits left to right, so CompareCollections runs only after every
            // scalar field and collection count has matched. Nullable _monitorVersionType compares
            // through GetValueOrDefault, so null equals the enum default. _hasEncryptedUserName
            // counts only when version is above JsonSizeV5. Below JsonSizeV22, a DSCP of
            // byte.MaxValue on one side and 0 on the other also count as equal: 255 against 0 at a
            // lower version passes. CertificateData matches when both are null, or when both are
            // present with identical Base64 text.
            return
                _testId == other._testId &&
                _testVersion == other._testVersion &&
                _groupNumber == other._groupNumber &&
                _testBitFlags == other._testBitFlags &&
                _testTypeId == other._testTypeId &&
                _monitorTypeBitFlags == other._monitorTypeBitFlags &&
                ObjectUtility.Equals(_monitorVersion, other._monitorVersion) &&
                ObjectUtility.Equals(_monitorVersionId, other._monitorVersionId) &&
                _monitorVersionType.GetValueOrDefault() == other._monitorVersionType.GetValueOrDefault() &&
                _syntheticLocationId == other._syntheticLocationId &&
                _divisionId == other._divisionId &&
                _instantaneousId == other._instantaneousId &&
                string.Equals(_url, other._url) &&
                string.Equals(_requestPostData, other._requestPostData) &&
                _requestPostDataFormatType == other._requestPostDataFormatType &&
                string.Equals(_additionalConfigurationData, other._additionalConfigurationData) &&
                _reportWindowTime == other._reportWindowTime &&
                _httpMethodTypeId == other._httpMethodTypeId &&
                _authenticationMethodTypeId == other._authenticationMethodTypeId &&
                ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword) &&
                ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey) &&
                string.Equals(_authenticationUserName, other._authenticationUserName) &&
                (version <= JsonSizeV5 || _hasEncryptedUserName == other._hasEncryptedUserName)  &&
                ContinuousFrequencyMSec == other.ContinuousFrequencyMSec &&
                CountRequestHeaders == other.CountRequestHeaders &&
                CountAlertGroupItems == other.CountAlertGroupItems &&
                CountApiRealTimeSummaryRequestHeaders == other.CountApiRealTimeSummaryRequestHeaders &&
                CountApiRealTimeSummaryAlertGroupItems == other.CountApiRealTimeSummaryAlertGroupItems &&
                CountCustomTestDataElements == other.CountCustomTestDataElements &&
                CountDivisionInsightIndicators == other.CountDivisionInsightIndicators &&
                CountDivisionInsightTracepoints == other.CountDivisionInsightTracepoints &&
                CountFileReferences == other.CountFileReferences &&
                _ftpTestBitFlags == other._ftpTestBitFlags &&
                FtpTestUploadFileSize == other.FtpTestUploadFileSize &&
                _captureSnapshotFilmStripFreq == other._captureSnapshotFilmStripFreq &&
                string.Equals(_pingOverride, other._pingOverride) &&
                _dnsQueryTypeId == other._dnsQueryTypeId &&
                _apiPostUrlRealTimeFormatType == other._apiPostUrlRealTimeFormatType &&
                string.Equals(_apiPostUrlRealTime, other._apiPostUrlRealTime) &&
                _divisionParentId == other._divisionParentId &&
                _divisionParentType == other._divisionParentType &&
                string.Equals(_testName, other._testName) &&
                _emulatedPlusUserAgentType == other._emulatedPlusUserAgentType &&
                string.Equals(_emulatedPlusUserAgentString, other._emulatedPlusUserAgentString) &&
                _width == other._width &&
                _height == other._height &&
                HttpSettingsId == other.HttpSettingsId &&
                ObjectUtility.Equals(_miniHarLog, other._miniHarLog) &&
                _actualRuntime == other._actualRuntime &&
                _actualRuntimeSpanOffset == other._actualRuntimeSpanOffset &&
                _runMinutesFrequency == other._runMinutesFrequency &&
                _pingAttempts == other._pingAttempts &&
                _pingBufferSize == other._pingBufferSize &&
                _expectedRuntime == other._expectedRuntime &&
                _waitForNoRequestOverride == other._waitForNoRequestOverride &&
                _maxDownloadBytes == other._maxDownloadBytes &&
                _maxStepRuntimeSecOverride == other._maxStepRuntimeSecOverride &&
                ((CertificateData == null && other.CertificateData == null) ||
                    (CertificateData != null && other.CertificateData != null && string.Equals(Convert.ToBase64String(CertificateData), Convert.ToBase64String(other.CertificateData)))
                ) &&
                ObjectUtility.Equals(_certificateThumbprint, other._certificateThumbprint) &&
                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert == other._apiPostUrlRealTimeNumOfAttemptsBeforeAlert &&
                string.Equals(_customizedFormatData, other._customizedFormatData) &&
                _customizedFormatType == other._customizedFormatType &&
                _isUsingCloudStorageOverride == other._isUsingCloudStorageOverride &&
                string.Equals(_selfZonePattern, other._selfZonePattern) &&
                _isSelfZonePatternInRegexFormat == other._isSelfZonePatternInRegexFormat &&
                _selfZoneRegexFlags == other._selfZoneRegexFlags &&
                CountAuthenticationTokens == other.CountAuthenticationTokens &&
                CountAuthenticationUsernamePasswords == other.CountAuthenticationUsernamePasswords &&
                ObjectUtility.Equals(_publicKeyThumbprint, other._publicKeyThumbprint) &&
                string.Equals(_publishMessage, other._publishMessage) &&
                string.Equals(_publishTopic, other._publishTopic) &&
                string.Equals(_subscribeTopic, other._subscribeTopic) &&
                _apiTransactionScriptType == other._apiTransactionScriptType &&
                ObjectUtility.Equals(_dictionaryFileData, other._dictionaryFileData) &&
                ObjectUtility.Equals(DnsQueryAttempts, other.DnsQueryAttempts) &&
                ObjectUtility.Equals(DnsQueryTimeout, other.DnsQueryTimeout) &&
                (_dscpValue == other._dscpValue ||
                        (version < JsonSizeV22 &&
                        (_dscpValue == byte.MaxValue && other._dscpValue == 0 || _dscpValue == 0 && other._dscpValue == byte.MaxValue)
                        )
                ) &&
                _ecnValue == other._ecnValue &&
                _lastHopProbeCount == other._lastHopProbeCount &&
                _pingsPerHop == other._pingsPerHop &&
                ObjectUtility.Equals(PlaybackTime, other.PlaybackTime) &&
                _thresholdForContinuousFailingHops == other._thresholdForContinuousFailingHops
                && CompareCollections(other);
        }

        #endregion

        /// <summary>
        /// Replaces the whole state with random values drawn from the named parameters; a null
        /// dictionary is accepted and replaced where an override has to be stored.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first means every field skipped by the version gates below keeps its
            // default instead of a value left from earlier use.
            Clear();
            // The version chosen here controls which fields get filled; the local copy is read by
            // every gate that follows.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            List<FeederAlertGroupItem> alertGroupItems = null;
            // When the random id is divisible by a random modulo, the object becomes an instant
            // test. For example, id 40 with modulo 8 gives _instantaneousId 40 and _testId 0. The
            // modulo has to be nonzero.
            _testId = RandomizeUtility.RandomLong(parameters, RandomizeId);
            if (_testId % RandomizeUtility.RandomInt(parameters, RandomizeInstantaneousIdModulo) == 0)
            {
                _instantaneousId = _testId;
                _testId = 0;
            }
            // Before version 16, alert group items must have a zero step type. A
            // ZeroedRandomizeParameter is stored under that key, in the caller's dictionary when
            // one was passed, and it stays there after this call returns.
            if (version < 16)
            {
                if (parameters == null) parameters = new Dictionary<string, RandomizeParameter>();
                parameters["FeederAlertGroupItem.StepType"] = ZeroedRandomizeParameter.Instance;
            }
            _groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            // Before version 20, group numbers from 31 up are folded down: 31 becomes 0 and larger
            // values lose 32, so 45 becomes 13 and 32 becomes 0.
            if (_groupNumber >= 31 && version < 20) _groupNumber = (byte)(_groupNumber == 31 ? 0 : _groupNumber - 32);
            // From version 12 the flags take a full 64-bit random value; earlier versions get only
            // a 32-bit int.
            if (version > 11) _testBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeTestBitFlags);
            else _testBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeTestBitFlags); // 32 bits
            // The monitor-type flags come from the group number, and the FTP, transaction and
            // emulated-plus checks further down all read them.
            _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(_groupNumber);
            _syntheticLocationId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticLocationId);
            // Reuses the test id, so the division id falls between 1 and the modulo. Id 40 with
            // modulo 7 gives 1 + 5 = 6, and an id zeroed by the instant-test branch always gives
            // 1.
            _divisionId = 1 + (int)(_testId % RandomizeUtility.RandomInt(parameters, RandomizeDivisionIdModulo));
            _authenticationMethodTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAuthenticationMethodTypeId);
            // Each nesting level below adds the fields introduced at the next version, so version
            // 4 fills test type, FTP data and the film-strip setting but nothing past them.
            if (version > 1)
            {
                TestTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTestTypeId);
                if (version > 2)
                {
                    // FTP flags apply only to FTP monitor types, and an upload size is drawn only
                    // when those flags include FileUpload.
                    if (SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticFtp))
                    {
                        _ftpTestBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestBitFlags);
                        if (HasFtpTestFlag(AvailableFtpTestFlag.FileUpload))
                            _ftpTestUploadFileSize = RandomizeUtility.RandomInt(parameters, RandomizeFtpTestUploadFileSize);
                    }
                    if (version > 3)
                    {
                        // The film-strip capture frequency applies only to transaction monitors.
                        if (HasMonitorType(AvailableMonitorType.Transaction))
                            CaptureSnapshotFilmStripFreq = RandomizeUtility.RandomShort(parameters, RandomizeCaptureSnapshotFilmStripFreq);
                        if (version > 4)
                        {
                            // The ping override is set on a random flag, otherwise it stays as
                            // cleared.
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingOverride))
                                PingOverride = RandomizeUtility.RandomString(parameters, RandomizePingOverride);
                            if (version > 5)
                            {
                                _dnsQueryTypeId = RandomizeUtility.RandomUShort(parameters, RandomizeDnsQueryTypeId);
                                if (version > 6)
                                {
                                    // Real-time API posting fields are tied together. Only a
                                    // format other than None gets a URL, division parent, test
                                    // name and summary alert group items.
                                    _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizeApiPostUrlRealTimeFormatType);
                                    if (_apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.None)
                                    {
                                        // The random text is wrapped in a fixed https template
                                        // using the invariant culture.
                                        ApiPostUrlRealTime = string.Format(System.Globalization.CultureInfo.InvariantCulture, "https://api.{0}.com/", RandomizeUtility.RandomString(parameters, RandomizeApiPostUrlRealTime));
                                        _divisionParentType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeDivisionParentType);
                                        // A parent id is drawn only for non-Synthetic parent
                                        // types; otherwise it keeps its cleared value.
                                        if (_divisionParentType != AvailableObjectType.Synthetic) _divisionParentId = RandomizeUtility.RandomLong(parameters, RandomizeDivisionParentId);
                                        TestName = RandomizeUtility.RandomString(parameters, RandomizeTestName);
                                        // Builds the summary alert items in the local list and
                                        // stores them through AssignListAlertGroupItems with true.
                                        // The regular alert items further down pass false.
                                        RandomizeUtility.RandomizeList(ref alertGroupItems, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountApiRealTimeSummaryAlertGroupItems));
                                        AssignListAlertGroupItems(out _listApiRealTimeSummaryAlertGroupItems, alertGroupItems, true);
                                    }
                                    if (version > 7)
                                    {
                                        // The user-agent type and the optional mini HAR log apply
                                        // only when the flags include an emulated-plus monitor
                                        // type.
                                        if (SyntheticUtility.HasMonitorTypeEmulatedPlus(_monitorTypeBitFlags))
                                        {
                                            _emulatedPlusUserAgentType = (AvailableUserAgentType)RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);
                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMiniHarLog))
                                                _miniHarLog = RandomizeUtility.RandomizeObject<MiniHarLog>(parameters);
                                        }
                                        // Fields from version 8 onward are filled there, and the
                                        // version is passed so it can apply its own gates.
                                        RandomizeV10AndUp(parameters, version);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #region Randomize AuthenticationPassword

            // Credentials exist only for a nonzero authentication method. The random password is
            // encrypted, and the generated key is written to _authenticationPasswordKey. Method 0
            // clears the password, key and user name together.
            if (_authenticationMethodTypeId != 0)
            {
                var stringAuthenticationPassword = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationPassword);
                _authenticationPassword = EncryptSymmetricRinjdael.Encrypt(stringAuthenticationPassword, out _authenticationPasswordKey);
                AuthenticationUserName = RandomizeUtility.RandomString(parameters, RandomizeAuthenticationUserName);
            }
            else
            {
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
                AuthenticationUserName = null;
            }

            #endregion
            #region Randomize Url

            _url = null;
            // HTML content tests carry no URL; every other test gets a random one.
            if (!IsHtmlContentTest) _url = RandomizeUtility.RandomString(parameters, RandomizeUrl);

            #endregion
            #region Randomize RequestPostData

            _requestPostData = null;
            // HTML content tests always get post data, while other tests get it on a random flag.
            if (IsHtmlContentTest || RandomizeUtility.RandomBoolean(parameters, RandomizeHasRequestPostData))
            {
                // The text is trimmed before encoding, so an all-whitespace value becomes empty
                // and skips the conversion.
                _requestPostData = RandomizeUtility.RandomString(parameters, RandomizeRequestPostData).Trim();
                // Encoding follows the current _requestPostDataFormatType, which Randomize does
                // not draw itself. Text leaves the string as is, and format types other than
                // Base64 and HexString also leave it unchanged.
                if (!string.IsNullOrEmpty(_requestPostData) && _requestPostDataFormatType != AvailableTextFormatType.Text)
                {
                    // Both encodings work on the UTF-8 bytes of the trimmed text.
                    byte[] dataBytes = Encoding.UTF8.GetBytes(_requestPostData);
                    switch (_requestPostDataFormatType)
                    {
                        case AvailableTextFormatType.Base64:
                            _requestPostData = Convert.ToBase64String(dataBytes);
                            break;

                        case AvailableTextFormatType.HexString:
                            _requestPostData = StringUtility.ConvertByteArrayToHexString(dataBytes);
                            break;
                    }
                }
            }

            #endregion
            #region Randomize report window time

            int nAgo = RandomizeUtility.RandomInt(parameters, RandomizeReportWindowTime5MinuteIntervalAgo);
            var actualTime = DateTime.UtcNow;
            // Rounds the current UTC time down to a 5-minute boundary, then steps back nAgo
            // intervals. At 10:17 with nAgo 2 this gives 10:15 minus 10 minutes, which is 10:05.
            // Negative minute totals carry into earlier hours or days through AddMinutes.
            _reportWindowTime = actualTime.Date.AddHours(actualTime.Hour).AddMinutes(actualTime.Minute - actualTime.Minute % 5 - 5 * nAgo);

            #endregion
            #region Randomize AlertGroupItems

            // The regular alert group items are stored with false, which separates them from the
            // real-time summary items assigned earlier.
            RandomizeUtility.RandomizeList(ref alertGroupItems, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountAlertGroupItems));
            AssignListAlertGroupItems(out _listAlertGroupItems, alertGroupItems, false);

            #endregion
            #region Randomize RequestHeaders

            // Request headers are randomized directly into the field, with a count drawn from the
            // parameters.
            RandomizeUtility.RandomizeList(ref _listRequestHeaders, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountRequestHeaders));

            #endregion
            #region Randomize CustomTestDataElements

            // Custom test data elements are filled the same way; they are the last step, so
            // nothing after it depends on their values.
            RandomizeUtility.RandomizeList(ref _listCustomTestDataElements, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountCustomTestDataElements));

            #endregion
        }
    }
}
