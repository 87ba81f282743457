/*
 * Provides value equality for FeederTest and a way to regenerate its gzip-compressed mini HAR
 * payload. Equals works in stages, and each stage runs only if the one before it passed: the base
 * object, then one short-circuit chain of scalar fields and collection counts, then the synthetic
 * location id keys, then element-wise list checks, then the targeted population sequence. The
 * counts in the chain are what let the later list checks receive a single length.
 * RandomizeMiniHarGzip builds a randomized MiniHarLog, writes it to JSON, encodes it as UTF-8 and
 * compresses it into _miniHarGzip, the same bytes Equals compares.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
{
    public bool Equals(FeederTest other)
    {
        // The && chain stops at the first differing member. _hasEncryptedUserName is compared only
        // when _versionFull is above 18, so two version-18 objects with different flags still
        // pass. The byte arrays compare equal when both are null, unequal when only one is null,
        // and otherwise by their Base64 text, which matches exactly when the bytes match. For the
        // nullable _selfZoneRegexFlags and _applicationVersionType, GetValueOrDefault makes null
        // equal to the type's default value.
        bool result = base.Equals(other) &&
            _versionFull == other._versionFull &&
            _authenticationMethodTypeId == other._authenticationMethodTypeId &&
            _httpMethodTypeId == other._httpMethodTypeId &&
            _testTypeId == other._testTypeId &&
            _displayTestType.Equals(other._displayTestType) &&
            _utilizeAdvancedSettingTypeId == other._utilizeAdvancedSettingTypeId &&
            _utilizeRequestSettingTypeId == other._utilizeRequestSettingTypeId &&
            _utilizeScheduleSettingTypeId == other._utilizeScheduleSettingTypeId &&
            _utilizeCustomTestDataSettingTypeId == other._utilizeCustomTestDataSettingTypeId &&
            _testVersion == other._testVersion &&
            _endTime == other._endTime &&
            _startTime == other._startTime &&
            _maintenanceScheduleId == other._maintenanceScheduleId &&
            _testScheduleId == other._testScheduleId &&
            CountCustomTestDataElementIds == other.CountCustomTestDataElementIds &&
            CountRequestHeaders == other.CountRequestHeaders &&
            CountSyntheticLocationGroupIds == other.CountSyntheticLocationGroupIds &&
            CountSyntheticLocationIds == other.CountSyntheticLocationIds &&
            CountBulkUrls == other.CountBulkUrls &&
            CountProxyConfigIds == other.CountProxyConfigIds &&
            DataWebhookPushApiEndpointId == other.DataWebhookPushApiEndpointId &&
            _runMinuteBitFlags == other._runMinuteBitFlags &&
            ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword) &&
            ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey) &&
            String.Equals(_authenticationUserName, other._authenticationUserName) &&
            (_versionFull <= 18 || _hasEncryptedUserName == other._hasEncryptedUserName) &&
            String.Equals(_url, other._url) &&
            String.Equals(_pingOverride, other._pingOverride) &&
            String.Equals(_realUserUrl, other._realUserUrl) &&
            String.Equals(_requestPostData, other._requestPostData) &&
            _requestPostDataFormatType.Equals(other._requestPostDataFormatType) &&
            String.Equals(_additionalConfigurationData, other._additionalConfigurationData) &&
            _roundRobinAmount == other._roundRobinAmount &&
            _roundRobinType.Equals(other._roundRobinType) &&
            _testBitFlags == other._testBitFlags &&
            _crossLevelTestBitFlags == other._crossLevelTestBitFlags &&
            _fileReferenceId.Equals(other._fileReferenceId) &&
            _ftpTestBitFlags == other._ftpTestBitFlags &&
            _ftpTestUploadFileSize == other._ftpTestUploadFileSize &&
            _captureSnapshotFilmStripFreq == other._captureSnapshotFilmStripFreq &&
            _dnsQueryTypeId == other._dnsQueryTypeId &&
            _emulatedPlusUserAgentType == other._emulatedPlusUserAgentType &&
            _width == other._width &&
            _height == other._height &&
            HttpSettingsId == other.HttpSettingsId &&
            ObjectUtility.Equals(_pingAttempts, other._pingAttempts) &&
            ObjectUtility.Equals(_pingBufferSize, other._pingBufferSize) &&
            ObjectUtility.Equals(PlaybackTime, other.PlaybackTime) &&
            _waitForNoRequestOverride == other._waitForNoRequestOverride &&
            _maxStepRuntimeSecOverride == other._maxStepRuntimeSecOverride &&
            (_miniHarGzip == null && other._miniHarGzip == null ||
            (_miniHarGzip != null && other._miniHarGzip != null && String.Equals(Convert.ToBase64String(_miniHarGzip), Convert.ToBase64String(other._miniHarGzip)))) &&
            (_certificateData == null && other._certificateData == null ||
            (_certificateData != null && other._certificateData != null && String.Equals(Convert.ToBase64String(_certificateData), Convert.ToBase64String(other._certificateData)))) &&
            CertificateIsActive == other.CertificateIsActive &&
            ObjectUtility.Equals(_certificateThumbprint, other._certificateThumbprint) &&
            String.Equals(_apiPostUrlRealTime, other._apiPostUrlRealTime) &&
            _apiPostUrlRealTimeFormatType.Equals(other._apiPostUrlRealTimeFormatType) &&
            ObjectUtility.Equals(_apiPushTemplateRealTimeId, other._apiPushTemplateRealTimeId) &&
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert == other._apiPostUrlRealTimeNumOfAttemptsBeforeAlert &&
            String.Equals(_selfZonePattern, other._selfZonePattern) &&
            _isSelfZonePatternInRegexFormat == other._isSelfZonePatternInRegexFormat &&
            _selfZoneRegexFlags.GetValueOrDefault() == other._selfZoneRegexFlags.GetValueOrDefault() &&
            CountAuthenticationIds == other.CountAuthenticationIds &&
            ObjectUtility.Equals(_publicKeyThumbprint, other._publicKeyThumbprint) &&
            string.Equals(_publishMessage, other._publishMessage) &&
            String.Equals(_publishTopic, other._publishTopic) &&
            String.Equals(_subscribeTopic, other._subscribeTopic) &&
            ObjectUtility.Equals(_applicationVersionId, other._applicationVersionId) &&
            _applicationVersionType.GetValueOrDefault().Equals(
            other._applicationVersionType.GetValueOrDefault()) &&
            (_apiTransactionScriptType ==
            other._apiTransactionScriptType) &&
            ObjectUtility.Equals(DnsQueryAttempts, other.DnsQueryAttempts) &&
            ObjectUtility.Equals(DnsQueryTimeout, other.DnsQueryTimeout) &&
            _dscpValue.Equals(other.DscpValue) &&
            _ecnValue.Equals(other._ecnValue) &&
            _lastHopProbeCount == other._lastHopProbeCount &&
            _pingsPerHop == other._pingsPerHop &&
            _thresholdForContinuousFailingHops == other._thresholdForContinuousFailingHops &&
            ContinuousFrequencyMSec == other.ContinuousFrequencyMSec;

        // This runs only after the chain has shown both objects hold the same number of synthetic
        // location ids, and it is skipped when there are none.
        if (result && CountSyntheticLocationIds > 0)
        {
            // Only keys are looked up here, and the values in this object's dictionary are not
            // compared. Because the counts are equal, finding every key in other means the key
            // sets are the same.
            foreach (var item in _dictionarySyntheticLocationIds)
            {
                // TryGetValue writes straight into result through out, so a key missing from other
                // sets result to false.
                if (!other._dictionarySyntheticLocationIds.TryGetValue(item.Key, out result))
                {
                    // The break ends the loop at the first missing key, leaving result false for
                    // the stages below.
                    break;
                }
            }
        }

        if (result)
        {
            // Each call gets one count because the chain above has already proven both objects
            // have the same count for that collection. The calls run in this order and stop at the
            // first list that differs, for example a request header list that matches in length
            // but not in content.
            result =
                CompareEqualLengthLists(CountRequestHeaders, _listRequestHeaders, other._listRequestHeaders) &&
                CompareEqualLengthLists(CountSyntheticLocationGroupIds, _listSyntheticLocationGroupIds, other._listSyntheticLocationGroupIds) &&
                CompareEqualLengthLists(CountCustomTestDataElementIds, _listCustomTestDataElementIds, other._listCustomTestDataElementIds) &&
                CompareEqualLengthLists(CountAuthenticationIds, _listAuthenticationIds, other._listAuthenticationIds) &&
                CompareEqualLengthLists(CountProxyConfigIds, _listProxyConfigIds, other._listProxyConfigIds) &&
                CompareEqualLengthLists(CountBulkUrls, _listBulkUrls, other._listBulkUrls);
        }

        if (result)
        {
            // Targeted population ids had no count check in the chain, so their lengths as well as
            // their order are left to SafeSequenceEqual.
            result = ObjectUtility.SafeSequenceEqual(_listTargetedPopulationIds, other._listTargetedPopulationIds);
        }

        return result;
    }

    /// <summary>
    /// Runs a randomize algorithm on the GZIP string value for this test
    /// </summary>
    /// <param name="parameters"></param>
    public void RandomizeMiniHarGzip(IDictionary<string, RandomizeParameter> parameters)
    {
        // The payload is regenerated only when _emulatedPlusUserAgentType is 0, and for any other
        // value _miniHarGzip keeps its current bytes.
        if (_emulatedPlusUserAgentType == 0)
        {
            // The values of the randomized log are driven by the parameters dictionary passed in
            // by the caller.
            var randomizedMiniHarLog = RandomizeUtility.RandomizeObject<MiniHarLog>(parameters);

            // Write has no issues writing in a way that the consumption side, Read in MiniHarLog
            // has any issues with during de-serialization
            randomizedMiniHarLog.Write(out JsonObject jsonMiniHarLog);

            // The JSON text is encoded as UTF-8 and compressed, and the result replaces any
            // earlier payload. Because Equals compares these bytes, an object re-randomized after
            // being compared may no longer equal its earlier copy.
            _miniHarGzip = CompressionUtility.Compress(System.Text.Encoding.UTF8.GetBytes(jsonMiniHarLog.ToString()));
        }
    }
}
