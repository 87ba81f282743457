/*
 * Decides whether two feeder tests hold the same configuration, and fills a test's compressed mini
 * HAR with generated data. Equality runs in stages, and each stage runs only while every earlier
 * stage has passed: the base comparison, then a long chain of field checks, then a key lookup in
 * the synthetic location dictionary, then six list comparisons, and last the targeted population
 * ids. In the field chain, byte arrays match when both are null or both have identical Base64
 * text, and nullable enums are compared through GetValueOrDefault, so a null matches the default
 * value. The encrypted user name flag is compared only when _versionFull is above 18. The
 * randomizer writes _miniHarGzip, the same bytes that equality compares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Runnable;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Extensions.Enum;
using MivoRia.Common.Core.Extensions.Generic;
using MivoRia.Common.Data.DatabaseIO;
using MivoRia.Hawk.Common.BackEndDataObjects.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Utility.PropertyComparison;
using MivoRia.Hawk.Common.CaptureServer.Library.Thrift;
using MivoRia.Hawk.Common.DataObjectsEF.CaptureServer.Library.Utility;

using static MivoRia.Hawk.Common.BackEndDataObjects.Utility.PropertyComparison.Test.PropertyComparisonTest;
using AvailableApiTransactionScriptType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiTransactionScriptType;
using AvailableApiPostFormatType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiPostFormatType;
using AvailableApplicationVersionType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApplicationVersionType;
using AvailableAuthenticationMethodType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAuthenticationMethodType;
using AvailableDisplayTestType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableDisplayTestType;
using AvailableDisplayTestTypeRequired = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableDisplayTestTypeRequired;
using AvailableRoundRobinMethod = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableRoundRobinType;
using AvailableHttpMethodType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableHttpMethodType;
using AvailableTextFormatType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTextFormatType;
using AvailableTestType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTestType;
using AvailableTestTypeRequired = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTestTypeRequired;
using FlyweightBulkUrlFeeder = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederBulkUrl;
using BulkUrlUtility = MivoRia.Hawk.Common.BackEndDataObjects.Utility.BulkUrlUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest
	{
		#region IEquatable<FeederTest> Members

		/// <summary>
		///     Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		///     true if the current object is equal to the <paramref name="other"></paramref> parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.</param>
		public bool Equals(FeederTest other)
		{
			// check base
			var changed = base.Equals(other)
			              && (_versionFull.Equals(other._versionFull)
			                  && _authenticationMethodTypeId.Equals(other._authenticationMethodTypeId)
			                  && _httpMethodTypeId.Equals(other._httpMethodTypeId)
			                  && _testTypeId.Equals(other._testTypeId)
			                  && _displayTestType.Equals(other._displayTestType)
			                  && _utilizeAdvancedSettingTypeId.Equals(other._utilizeAdvancedSettingTypeId)
			                  && _utilizeRequestSettingTypeId.Equals(other._utilizeRequestSettingTypeId)
			                  && _utilizeScheduleSettingTypeId.Equals(other._utilizeScheduleSettingTypeId)
			                  && _utilizeCustomTestDataSettingTypeId.Equals(other._utilizeCustomTestDataSettingTypeId)
			                  && _testVersion.Equals(other._testVersion)
			                  && _endTime.Equals(other._endTime)
			                  && _startTime.Equals(other._startTime)
			                  && _maintenanceScheduleId.Equals(other._maintenanceScheduleId)
			                  && _testScheduleId.Equals(other._testScheduleId)
			                  && CountCustomTestDataElementIds.Equals(other.CountCustomTestDataElementIds)
			                  && CountRequestHeaders.Equals(other.CountRequestHeaders)
			                  && CountSyntheticLocationGroupIds.Equals(other.CountSyntheticLocationGroupIds)
			                  && CountSyntheticLocationIds.Equals(other.CountSyntheticLocationIds)
			                  && CountBulkUrls.Equals(other.CountBulkUrls)
			                  && CountProxyConfigIds.Equals(other.CountProxyConfigIds)
			                  && DataWebhookPushApiEndpointId.Equals(other.DataWebhookPushApiEndpointId)
			                  && _runMinuteBitFlags.Equals(other._runMinuteBitFlags)
			                  && ObjectUtility.Equals(_authenticationPassword, other._authenticationPassword)
			                  && ObjectUtility.Equals(_authenticationPasswordKey, other._authenticationPasswordKey)
			                  && string.Equals(_authenticationUserName, other._authenticationUserName)
			                  && (_versionFull <= 18 || _hasEncryptedUserName.Equals(other._hasEncryptedUserName))
			                  && string.Equals(_url, other._url)
			                  && string.Equals(_pingOverride, other._pingOverride)
			                  && string.Equals(_realUserUrl, other._realUserUrl)
			                  && string.Equals(_requestPostData, other._requestPostData)
			                  && _requestPostDataFormatType.Equals(other._requestPostDataFormatType)
			                  && string.Equals(_additionalConfigurationData, other._additionalConfigurationData)
			                  && _roundRobinAmount.Equals(other._roundRobinAmount)
			                  && _roundRobinType.Equals(other._roundRobinType)
			                  && _testBitFlags.Equals(other._testBitFlags)
			                  && _crossLevelTestBitFlags.Equals(other._crossLevelTestBitFlags)
			                  && _fileReferenceId.Equals(other._fileReferenceId)
			                  && _ftpTestBitFlags.Equals(other._ftpTestBitFlags)
			                  && _ftpTestUploadFileSize.Equals(other._ftpTestUploadFileSize)
			                  && _captureSnapshotFilmStripFreq.Equals(other._captureSnapshotFilmStripFreq)
			                  && _dnsQueryTypeId.Equals(other._dnsQueryTypeId)
			                  && _emulatedPlusUserAgentType.Equals(other._emulatedPlusUserAgentType)
			                  && _width.Equals(other._width)
			                  && _height.Equals(other._height)
			                  && HttpSettingsId.Equals(other.HttpSettingsId)
			                  && ObjectUtility.Equals(_pingAttempts, other._pingAttempts)
			                  && ObjectUtility.Equals(_pingBufferSize, other._pingBufferSize)
			                  && ObjectUtility.Equals(PlaybackTime, other.PlaybackTime)
			                  && _waitForNoRequestOverride.Equals(other._waitForNoRequestOverride)
			                  && _maxStepRuntimeSecOverride.Equals(other._maxStepRuntimeSecOverride)
			                  && ((_miniHarGzip == null && other._miniHarGzip == null)
			                      || (_miniHarGzip != null && other._miniHarGzip != null
			                          && string.Equals(Convert.ToBase64String(_miniHarGzip),
			                              Convert.ToBase64String(other._miniHarGzip))))
			                  && ((_certificateData == null && other._certificateData == null)
			                      || (_certificateData != null && other._certificateData != null
			                          && string.Equals(Convert.ToBase64String(_certificateData),
			                              Convert.ToBase64String(other._certificateData))))
			                  && CertificateIsActive.Equals(other.CertificateIsActive)
			                  && ObjectUtility.Equals(_certificateThumbprint, other._certificateThumbprint)
			                  && string.Equals(_apiPostUrlRealTime, other._apiPostUrlRealTime)
			                  && _apiPostUrlRealTimeFormatType.Equals(other._apiPostUrlRealTimeFormatType)
			                  && ObjectUtility.Equals(_apiPushTemplateRealTimeId, other._apiPushTemplateRealTimeId)
			                  && _apiPostUrlRealTimeNumOfAttemptsBeforeAlert.Equals(other._apiPostUrlRealTimeNumOfAttemptsBeforeAlert)
			                  && string.Equals(_selfZonePattern, other._selfZonePattern)
			                  && _isSelfZonePatternInRegexFormat.Equals(other._isSelfZonePatternInRegexFormat)
			                  && _selfZoneRegexFlags.GetValueOrDefault().Equals(other._selfZoneRegexFlags.GetValueOrDefault())
			                  && CountAuthenticationIds.Equals(other.CountAuthenticationIds)
			                  && ObjectUtility.Equals(_publicKeyThumbprint, other._publicKeyThumbprint)
			                  && string.Equals(_publishMessage, other._publishMessage)
			                  && string.Equals(_publishTopic, other._publishTopic)
			                  && string.Equals(_subscribeTopic, other._subscribeTopic)
			                  && ObjectUtility.Equals(_applicationVersionId, other._applicationVersionId)
			                  && _applicationVersionType.GetValueOrDefault().Equals(other._applicationVersionType.GetValueOrDefault())
			                  && _apiTransactionScriptType == other._apiTransactionScriptType
			                  && ObjectUtility.Equals(DnsQueryAttempts, other.DnsQueryAttempts)
			                  && ObjectUtility.Equals(DnsQueryTimeout, other.DnsQueryTimeout)
			                  && _dscpValue.Equals(other.DscpValue)
			                  && _ecnValue.Equals(other._ecnValue)
			                  && _lastHopProbeCount == other._lastHopProbeCount
			                  && _pingsPerHop == other._pingsPerHop
			                  && _thresholdForContinuousFailingHops == other._thresholdForContinuousFailingHops
			                  && ContinuousFrequencyMSec.Equals(other.ContinuousFrequencyMSec));

			// Despite its name, changed is true while the two tests still match. This stage runs
			// only when every field check passed and this test has at least one synthetic
			// location. With a count of zero the loop is skipped and the result stays true.
			if (changed && 0 < CountSyntheticLocationIds)
			{
				// Only this instance's keys are walked and looked up in the other instance. The
				// matching of CountSyntheticLocationIds is done earlier, in the field chain.
				foreach (var entry in _dictionarySyntheticLocationIds)
				{
					// TryGetValue overwrites changed on every pass. It becomes the bool stored
					// under that key in the other dictionary, or false when the key is missing.
					// For example, if this test holds keys 5 and 9 and the other stores true for
					// both, the result stays true. If the other stores false for key 9, the result
					// becomes false once key 9 is visited.
					if (!other._dictionarySyntheticLocationIds.TryGetValue(entry.Key, out changed))
					{
						// Leaving at the first missing key keeps changed false. Without the break,
						// a later key that is found would overwrite it with the value stored for
						// that key.
						break;
					}
				}
			}

			// Each call receives this instance's count, which the field chain has already matched
			// against the other's count. So both lists are passed alongside a count the two sides
			// share. The && chain stops at the first list pair that fails.
			if (changed)
			{
				// The six collections are checked in this order: request headers, location group
				// ids, custom test data element ids, authentication ids, proxy config ids and bulk
				// URLs. A mismatch in an earlier collection means the later ones are never
				// compared.
				changed = CompareEqualLengthLists(CountRequestHeaders, _listRequestHeaders, other._listRequestHeaders)
				          && CompareEqualLengthLists(CountSyntheticLocationGroupIds, _listSyntheticLocationGroupIds, other._listSyntheticLocationGroupIds)
				          && CompareEqualLengthLists(CountCustomTestDataElementIds, _listCustomTestDataElementIds, other._listCustomTestDataElementIds)
				          && CompareEqualLengthLists(CountAuthenticationIds, _listAuthenticationIds, other._listAuthenticationIds)
				          && CompareEqualLengthLists(CountProxyConfigIds, _listProxyConfigIds, other._listProxyConfigIds)
				          && CompareEqualLengthLists(CountBulkUrls, _listBulkUrls, other._listBulkUrls);
			}

			// The targeted population ids, held as short values, are compared as sequences only
			// after every other stage has matched. This makes it the final check before the result
			// is returned.
			if (changed)
				changed = ObjectUtility.SafeSequenceEqual<short>(_listTargetedPopulationIds, other._listTargetedPopulationIds);

			// Returns true only if every stage matched. A false result means at least one field,
			// dictionary key or list differed, but not which one.
			return changed;
		}
		
		/// <summary>
		///     Randomizes the mini HAR gzip.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void RandomizeMiniHarGzip(IDictionary<string, RandomizeParameter> parameters)
		{
			// Only a zero _emulatedPlusUserAgentType gets a generated mini HAR. For any other
			// value the method returns without touching _miniHarGzip, so an existing value, or
			// null, is kept as it is.
			if (_emulatedPlusUserAgentType == 0)
			{
				// RandomizeUtility builds a MiniHarLog from the supplied parameters, which are
				// keyed by name and steer the generated values.
				var miniHarLog = RandomizeUtility.RandomizeObject<MiniHarLog>(parameters);
				// The log writes itself into a JsonObject. Its ToString text is what gets encoded
				// and stored next.
				miniHarLog.Write(out JsonObject obj);
				// The JSON text is turned into UTF-8 bytes and compressed, and the result replaces
				// any previous _miniHarGzip. Equals compares these bytes through their Base64
				// text, so a test given new random HAR data will equal another test only if both
				// hold identical compressed bytes.
				_miniHarGzip = CompressionUtility.Compress(Encoding.UTF8.GetBytes(obj.ToString()));
			}
		}

		#endregion IEquatable<FeederTest> Members
	}
}
