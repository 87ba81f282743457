/*
 * Gives FeederTest value equality and a helper that fills its compressed mini HAR payload with
 * random data. Equals first defers to the base class, then checks scalar fields, strings, nullable
 * values, byte arrays and the element count of each collection in one short-circuiting chain. Only
 * when all of those match does it walk the synthetic location dictionary, the count-bounded lists
 * and the targeted population list. RandomizeMiniHarGzip writes _miniHarGzip, which Equals
 * compares by content, so two instances given different random payloads stop being equal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest
    {
        /// <summary>
        /// Returns false at the first difference found. The order of checks is cheap scalars first,
        /// then collection contents, so the list walks run only for objects whose counts already
        /// agree.
        /// </summary>
        public bool Equals(FeederTest other)
        {
            // The whole condition is one OR chain, so evaluation stops at the first mismatch.
            // _hasEncryptedUserName is compared only when _versionFull is above 18; at version 18
            // or lower two objects differing only in that flag are equal. Byte arrays are compared
            // by their Base64 text: both null counts as equal, exactly one null as unequal,
            // otherwise the encoded contents must match. For _selfZoneRegexFlags and
            // _applicationVersionType, GetValueOrDefault makes null equal to the default value.
            // _apiTransactionScriptType also compares HasValue, so null and the default value
            // differ there.
            if (!base.Equals(other)
                || !other._versionFull.Equals(_versionFull)
                || !other._authenticationMethodTypeId.Equals(_authenticationMethodTypeId)
                || !other._httpMethodTypeId.Equals(_httpMethodTypeId)
                || !other._testTypeId.Equals(_testTypeId)
                || !other._displayTestType.Equals(_displayTestType)
                || !other._utilizeAdvancedSettingTypeId.Equals(_utilizeAdvancedSettingTypeId)
                || !other._utilizeRequestSettingTypeId.Equals(_utilizeRequestSettingTypeId)
                || !other._utilizeScheduleSettingTypeId.Equals(_utilizeScheduleSettingTypeId)
                || !other._utilizeCustomTestDataSettingTypeId.Equals(_utilizeCustomTestDataSettingTypeId)
                || !other._testVersion.Equals(_testVersion)
                || !other._endTime.Equals(_endTime)
                || !other._startTime.Equals(_startTime)
                || !other._maintenanceScheduleId.Equals(_maintenanceScheduleId)
                || !other._testScheduleId.Equals(_testScheduleId)
                || !other.CountCustomTestDataElementIds.Equals(CountCustomTestDataElementIds)
                || !other.CountRequestHeaders.Equals(CountRequestHeaders)
                || !other.CountSyntheticLocationGroupIds.Equals(CountSyntheticLocationGroupIds)
                || !other.CountSyntheticLocationIds.Equals(CountSyntheticLocationIds)
                || !other.CountBulkUrls.Equals(CountBulkUrls)
                || !other.CountProxyConfigIds.Equals(CountProxyConfigIds)
                || !other.DataWebhookPushApiEndpointId.Equals(DataWebhookPushApiEndpointId)
                || !other._runMinuteBitFlags.Equals(_runMinuteBitFlags)
                || !ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword)
                || !ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey)
                || !string.Equals(other._authenticationUserName, _authenticationUserName)
                || _versionFull > 18U && !other._hasEncryptedUserName.Equals(_hasEncryptedUserName)
                || !string.Equals(other._url, _url)
                || !string.Equals(other._pingOverride, _pingOverride)
                || !string.Equals(other._realUserUrl, _realUserUrl)
                || !string.Equals(other._requestPostData, _requestPostData)
                || !other._requestPostDataFormatType.Equals(_requestPostDataFormatType)
                || !string.Equals(other._additionalConfigurationData, _additionalConfigurationData)
                || !other._roundRobinAmount.Equals(_roundRobinAmount)
                || !other._roundRobinType.Equals(_roundRobinType)
                || !other._testBitFlags.Equals(_testBitFlags)
                || !other._crossLevelTestBitFlags.Equals(_crossLevelTestBitFlags)
                || !other._fileReferenceId.Equals(_fileReferenceId)
                || !other._ftpTestBitFlags.Equals(_ftpTestBitFlags)
                || !other._ftpTestUploadFileSize.Equals(_ftpTestUploadFileSize)
                || !other._captureSnapshotFilmStripFreq.Equals(_captureSnapshotFilmStripFreq)
                || !other._dnsQueryTypeId.Equals(_dnsQueryTypeId)
                || !other._emulatedPlusUserAgentType.Equals(_emulatedPlusUserAgentType)
                || !other._width.Equals(_width)
                || !other._height.Equals(_height)
                || !other.HttpSettingsId.Equals(HttpSettingsId)
                || !ObjectUtility.Equals(_pingAttempts, other._pingAttempts)
                || !ObjectUtility.Equals(_pingBufferSize, other._pingBufferSize)
                || !ObjectUtility.Equals(PlaybackTime, other.PlaybackTime)
                || !other._waitForNoRequestOverride.Equals(_waitForNoRequestOverride)
                || !other._maxStepRuntimeSecOverride.Equals(_maxStepRuntimeSecOverride)
                || (_miniHarGzip != null || other._miniHarGzip != null)
                && (_miniHarGzip == null || other._miniHarGzip == null
                    || !string.Equals(Convert.ToBase64String(_miniHarGzip), Convert.ToBase64String(other._miniHarGzip)))
                || (_certificateData != null || other._certificateData != null)
                && (_certificateData == null || other._certificateData == null
                    || !string.Equals(Convert.ToBase64String(_certificateData),
                        Convert.ToBase64String(other._certificateData)))
                || !other.CertificateIsActive.Equals(CertificateIsActive)
                || !ObjectUtility.Equals(_certificateThumbprint, other._certificateThumbprint)
                || !string.Equals(other._apiPostUrlRealTime, _apiPostUrlRealTime)
                || !other._apiPostUrlRealTimeFormatType.Equals(_apiPostUrlRealTimeFormatType)
                || !ObjectUtility.Equals(_apiPushTemplateRealTimeId, other._apiPushTemplateRealTimeId)
                || !other._apiPostUrlRealTimeNumOfAttemptsBeforeAlert.Equals(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert)
                || !string.Equals(other._selfZonePattern, _selfZonePattern)
                || !other._isSelfZonePatternInRegexFormat.Equals(_isSelfZonePatternInRegexFormat)
                ||!other._selfZoneRegexFlags.GetValueOrDefault().Equals(_selfZoneRegexFlags.GetValueOrDefault())
                || !other.CountAuthenticationIds.Equals(CountAuthenticationIds)
                || !ObjectUtility.Equals(_publicKeyThumbprint, other._publicKeyThumbprint)
                || !string.Equals(other._publishMessage, _publishMessage)
                || !string.Equals(other._publishTopic, _publishTopic)
                || !string.Equals(other._subscribeTopic, _subscribeTopic)
                || !ObjectUtility.Equals(_applicationVersionId, other._applicationVersionId)
                || !other._applicationVersionType.GetValueOrDefault().Equals(_applicationVersionType.GetValueOrDefault())
                || other._apiTransactionScriptType.GetValueOrDefault() != _apiTransactionScriptType.GetValueOrDefault()
                || other._apiTransactionScriptType.HasValue != _apiTransactionScriptType.HasValue
                || !ObjectUtility.Equals(DnsQueryAttempts, other.DnsQueryAttempts)
                || !ObjectUtility.Equals(DnsQueryTimeout, other.DnsQueryTimeout)
                || !_dscpValue.Equals(other.DscpValue)
                || !other._ecnValue.Equals(_ecnValue)
                || other._lastHopProbeCount != _lastHopProbeCount
                || other._pingsPerHop != _pingsPerHop
                || other._thresholdForContinuousFailingHops != _thresholdForContinuousFailingHops
                || !other.ContinuousFrequencyMSec.Equals(ContinuousFrequencyMSec))
            {
                // Any single field difference ends the comparison here, before any collection is
                // walked.
                return false;
            }

            // From here on, equal carries the result through each collection stage, and each stage
            // runs only if the previous one left it true.
            var equal = true;

            if (equal && CountSyntheticLocationIds > 0)
            {
                // Only keys are looked up in the other dictionary. Because the counts already
                // matched, every key of this object being found means both dictionaries have the
                // same key set.
                foreach (var item in _dictionarySyntheticLocationIds)
                {
                    // When a key is missing, TryGetValue sets equal to false and returns false, so
                    // the loop breaks with equal false. When the key is found, equal takes the
                    // bool stored under that key in other.
                    if (!other._dictionarySyntheticLocationIds.TryGetValue(item.Key, out equal))
                    {
                        break;
                    }
                }
            }

            if (equal)
            {
                // The Count properties were already found equal in the chain above, so one count
                // is passed for both lists of each pair. The && chain skips the remaining pairs
                // after the first one that differs.
                equal = CompareEqualLengthLists(CountRequestHeaders, _listRequestHeaders, other._listRequestHeaders)
                        && CompareEqualLengthLists(CountSyntheticLocationGroupIds, _listSyntheticLocationGroupIds,
                            other._listSyntheticLocationGroupIds)
                        && CompareEqualLengthLists(CountCustomTestDataElementIds, _listCustomTestDataElementIds,
                            other._listCustomTestDataElementIds)
                        && CompareEqualLengthLists(CountAuthenticationIds, _listAuthenticationIds,
                            other._listAuthenticationIds)
                        && CompareEqualLengthLists(CountProxyConfigIds, _listProxyConfigIds, other._listProxyConfigIds)
                        && CompareEqualLengthLists(CountBulkUrls, _listBulkUrls, other._listBulkUrls);
            }

            if (equal)
            {
                // This list has no count check in the chain above, so SafeSequenceEqual alone
                // decides its length and order match.
                equal = ObjectUtility.SafeSequenceEqual(_listTargetedPopulationIds, other._listTargetedPopulationIds);
            }

            return equal;
        }

        /// <summary>
        /// Builds a random MiniHarLog from the supplied parameters and stores it as compressed
        /// UTF-8 JSON in _miniHarGzip.
        /// </summary>
        public void RandomizeMiniHarGzip(IDictionary<string, RandomizeParameter> parameters)
        {
            // Only a zero _emulatedPlusUserAgentType gets a payload. For any other value,
            // _miniHarGzip keeps whatever it held before, including null.
            if (_emulatedPlusUserAgentType == 0)
            {
                // The parameters dictionary drives how the MiniHarLog fields are randomized.
                var miniHarLog = parameters.RandomizeObject<MiniHarLog>();

                var content = new JsonObject();

                // content is passed by ref, so Write may fill the given JsonObject or replace it.
                // The object left in content afterwards is what gets serialized.
                miniHarLog.Write(ref content);

                // The JSON text is encoded as UTF-8 before Compress runs, so reading the payload
                // back means decompressing and then decoding UTF-8.
                _miniHarGzip = Encoding.UTF8.GetBytes(content.ToString()).Compress();
            }
        }
    }
}
