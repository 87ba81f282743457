/*
 * Converts a synthetic test definition to and from JSON. Read accepts either a keyed dictionary,
 * which it hands to the base class reader, or a positional array whose first element is the format
 * version. In the array form, each later field is read only when that version is high enough, so
 * positions must stay in the exact order below. Fields that the array version may not carry are
 * reset first. Write emits only the keyed form: it converts the nested lists, lets the base class
 * write its entries, adds this class's entries, and then writes the user name plainly or encrypted
 * depending on the flag and the version.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.NetCore;
using MivoRia.Common.Core.NetCore.Dns;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Database.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Utility.Compression.BZip2.NetCore;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Information about a synthetic test instance
	/// </summary>
	public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, System.IComparable<SyntheticNodeTest>, IDataValidator, System.IEquatable<SyntheticNodeTest>, IInstantTestDefinition
	{
		#region IJsonReaderWriter

		/// <summary>
		/// Reads the data
		/// </summary>
		/// <param name="reader"></param>
		public void Read(JsonObject reader)
		{
			// The keyed form is handled entirely by the base class reader, so everything below
			// applies only to the positional array form.
			if (reader.IsDictionary == true)
			{
				((BaseVersionedData)this).Read(reader.DictionaryObject);
			}
			else
			{
				// The array is checked against JsonSizeV1 before the version is known, then
				// against JsonSize once the version has been read.
				reader.ValidateArray(JsonSizeV1);

				IList<JsonObject> list = reader.ArrayObject;

				int index = 0;

				// Every position is taken with index++, so adding, removing or reordering a read
				// shifts all later fields and breaks older payloads.
				Version = (byte)list[index++].IntegerObject;

				// All version gates below compare against this local copy of the version read from
				// position zero.
				var readerVersion = Version;

				reader.ValidateArray(JsonSize);

				_testId = list[index++].IntegerObject;

				_testVersion = (byte)list[index++].IntegerObject;

				_groupNumber = (byte)list[index++].IntegerObject;

				// This position is skipped without being read but must still be consumed to keep
				// later positions aligned.
				index++;

				_testBitFlags = list[index++].IntegerObject;

				_monitorTypeBitFlags = list[index++].IntegerObject;

				_syntheticLocationId = (short)list[index++].IntegerObject;

				_divisionId = (int)list[index++].IntegerObject;

				_instantaneousId = list[index++].IntegerObject;

				Url = list[index++].StringObject;

				RequestPostData = list[index++].StringObject;

				_reportWindowTime = list[index++].DateTimeObject;

				_httpMethodTypeId = (byte)list[index++].IntegerObject;

				_authenticationMethodTypeId = (byte)list[index++].IntegerObject;

				// The encrypted user name flag occupies a position only in versions above
				// JsonSizeV5; older arrays go straight to the user name string.
				if (readerVersion > JsonSizeV5)
				{
					_hasEncryptedUserName = list[index++].BooleanObject;
				}

				// The user name string is kept here and interpreted only after both password
				// fields are read, because its meaning depends on the flag.
				string userName = list[index++].StringObject;

				string password = list[index++].StringObject;

				// Passwords travel as hex strings; a null or empty string leaves the byte array
				// null rather than empty.
				_authenticationPassword = (!string.IsNullOrEmpty(password) == true) ? StringUtility.ConvertHexStringToByteArray(password) : null;

				// The same local variable is reused for the hex-encoded password key in the next
				// position.
				password = list[index++].StringObject;

				_authenticationPasswordKey = (!string.IsNullOrEmpty(password) == true) ? StringUtility.ConvertHexStringToByteArray(password) : null;

				// When the version carries the flag and it is set, the stored string is hex that
				// is converted to bytes and decrypted; otherwise the string is the user name
				// itself.
				if (readerVersion > JsonSizeV5 && _hasEncryptedUserName == true)
				{
					_authenticationUserName = DecryptBytes((!string.IsNullOrEmpty(userName) == true) ? StringUtility.ConvertHexStringToByteArray(userName) : null, null);
				}
				else
				{
					_authenticationUserName = userName;
				}

				// These four lists are present in every array version and are filled through the
				// ref fields in this fixed order.
				JsonObject.ConvertJsonObjectToList<SyntheticNodeTestTransactionStep>(list[index++], ref _listTransactionSteps);

				JsonObject.ConvertJsonObjectToList<FeederAlertGroupItem>(list[index++], ref _listAlertGroupItems);

				JsonObject.ConvertJsonObjectToList<FeederAssociatedRequestHeaderFlyweight>(list[index++], ref _listRequestHeaders);

				JsonObject.ConvertJsonObjectToList<FeederCustomTestDataElementFlyweight>(list[index++], ref _listCustomTestDataElements);

				// reset the values that are only read from newer versions
				_actualRuntime = DateTime.MinValue;

				_actualRuntimeSpanOffset = TimeSpan.Zero;

				_additionalConfigurationData = null;

				_apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.Unknown;

				_apiPostUrlRealTime = null;

				_apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;

				_captureSnapshotFilmStripFreq = (short)SnapshotFilmStripFreqLimits.DefaultInt;

				CertificateData = null;

				ContinuousFrequencyMSec = 0;

				_customizedFormatData = null;
				_customizedFormatType = AvailableApiPostFormatType.Unknown;

				_dictionaryDivisionInsightIndicators = null;
				_dictionaryDivisionInsightTracepoints = null;
				_dictionaryFileReferences = null;

				_divisionParentId = 0L;
				_divisionParentType = AvailableObjectType.Unknown;

				_dnsQueryTypeId = 0;
				DnsQueryAttempts = null;
				DnsQueryTimeout = null;

				_dscpValue = byte.MaxValue;
				_ecnValue = null;

				_emulatedPlusUserAgentType = AvailableUserAgentType.Unknown;

				_expectedRuntime = DateTime.MinValue;

				_ftpTestBitFlags = 0;
				_ftpTestUploadFileSize = 0;

				_height = 0;

				HttpSettingsId = 0;

				_isSelfZonePatternInRegexFormat = false;

				_isUsingCloudStorageOverride = false;

				_lastHopProbeCount = 0;

				_listApiRealTimeSummaryAlertGroupItems = null;

				_listNodeToNodeInfo = null;
				_listProxyConfig = null;

				_maxStepRuntimeSecOverride = 0;

				_maxDownloadBytes = FeederClientJob.DefaultTestSizePriceThresholdBytes;

				_miniHarLog = null;

				_pingsPerHop = 0;

				_pingAttempts = 0;
				_pingBufferSize = 0;
				_pingOverride = null;

				PlaybackTime = DefaultPlaybackTimeSec;

				_requestPostDataFormatType = AvailableTextFormatType.Text;

				_runMinutesFrequency = 0;

				_selfZonePattern = null;
				_selfZoneRegexFlags = 0;

				_testTypeId = 0;

				_testName = null;

				_thresholdForContinuousFailingHops = 0;

				_waitForNoRequestOverride = 0;

				_width = 0;

				// Each gate adds positions at the end of the previous layout. Some numbers have no
				// gate of their own, so, for example, versions 18, 19 and 20 all use the same
				// layout, because the gates jump from above 17 to above 20.
				if (readerVersion > 1)
				{
					TestTypeId = (byte)list[index++].IntegerObject;
				}

				if (readerVersion > 2)
				{
					_ftpTestBitFlags = (int)list[index++].IntegerObject;
					FtpTestUploadFileSize = (int)list[index++].IntegerObject;
				}

				if (readerVersion > 3)
				{
					CaptureSnapshotFilmStripFreq = (short)list[index++].IntegerObject;
				}

				if (readerVersion > 4)
				{
					PingOverride = list[index++].StringObject;
				}

				if (readerVersion > 5)
				{
					_dnsQueryTypeId = (ushort)list[index++].IntegerObject;
				}

				if (readerVersion > 6)
				{
					_apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)(int)list[index++].IntegerObject;

					ApiPostUrlRealTime = list[index++].StringObject;

					_divisionParentType = (AvailableObjectType)(int)list[index++].IntegerObject;

					_divisionParentId = list[index++].IntegerObject;

					TestName = list[index++].StringObject;

					JsonObject.ConvertJsonObjectToList<FeederAlertGroupItem>(list[index++], ref _listApiRealTimeSummaryAlertGroupItems);
				}

				if (readerVersion > 7)
				{
					_emulatedPlusUserAgentType = (AvailableUserAgentType)(int)list[index++].IntegerObject;

					JsonObject jsonMiniHarLog = list[index++];
					// A null log keeps the reset value of null. If reading the compressed log
					// throws, the partly built log is discarded. The index has already moved past
					// this position, so later fields stay aligned either way.
					if (jsonMiniHarLog.IsNull == false)
					{
						try
						{
							_miniHarLog = new MiniHarLog();
							_miniHarLog.ReadCompressed(jsonMiniHarLog);
						}
						catch (Exception ex)
						{
							if (ex != null)
							{
								_miniHarLog = null;
							}
						}
					}
				}

				// There is no gate for versions above 8, so versions 8 and 9 share a layout.
				if (readerVersion > 9)
				{
					_requestPostDataFormatType = (AvailableTextFormatType)(int)list[index++].IntegerObject;

					AdditionalConfigurationData = list[index++].StringObject;
				}

				if (readerVersion > 10)
				{
					_width = (short)list[index++].IntegerObject;
					_height = (short)list[index++].IntegerObject;
				}

				if (readerVersion > 12)
				{
					_actualRuntime = list[index++].DateTimeObject;
					_actualRuntimeSpanOffset = list[index++].TimeSpanObject;

					_runMinutesFrequency = (int)list[index++].IntegerObject;
				}

				// Both insight dictionaries and the two ping values were added together for
				// versions above 13.
				if (readerVersion > 13)
				{
					JsonObject jsonObject = null;
					IDictionary<string, JsonObject> dictionaryJson = null;
					byte count = 0;

					jsonObject = list[index++];
					dictionaryJson = jsonObject.DictionaryObject;
					// The entry count only decides whether the dictionary is created and sets its
					// initial capacity. For example, 3 entries give a capacity of 1 + 2 × 3 = 7.
					count = (byte)(dictionaryJson?.Count ?? 0);

					if (0 < count)
					{
						_dictionaryDivisionInsightIndicators = new Dictionary<string, int>(1 + (2 * count));

						foreach (KeyValuePair<string, JsonObject> kvp in dictionaryJson)
						{
							// Duplicate keys overwrite earlier ones, and each value is narrowed to
							// int.
							_dictionaryDivisionInsightIndicators[kvp.Key] = (int)kvp.Value.IntegerObject;

							// Copying stops once 255 entries are held, so any further entries in
							// the payload are dropped.
							if (_dictionaryDivisionInsightIndicators.Count >= byte.MaxValue)
							{
								break;
							}
						}
					}

					jsonObject = list[index++];
					dictionaryJson = jsonObject.DictionaryObject;
					count = (byte)(dictionaryJson?.Count ?? 0);

					if (0 < count)
					{
						// This follows the same rules as the indicator dictionary above: the
						// capacity comes from the count, and copying stops at 255 entries.
						_dictionaryDivisionInsightTracepoints = new Dictionary<string, int>(1 + (2 * count));

						foreach (KeyValuePair<string, JsonObject> kvp in dictionaryJson)
						{
							_dictionaryDivisionInsightTracepoints[kvp.Key] = (int)kvp.Value.IntegerObject;

							if (_dictionaryDivisionInsightTracepoints.Count >= byte.MaxValue)
							{
								break;
							}
						}
					}

					_pingAttempts = (short)list[index++].IntegerObject;
					_pingBufferSize = (short)list[index++].IntegerObject;
				}

				// From here on the gates are nested, so a later gate is tested only when all the
				// enclosing ones hold.
				if (readerVersion > 14)
				{
					_expectedRuntime = list[index++].DateTimeObject;

					if (readerVersion > 16)
					{
						_waitForNoRequestOverride = (short)list[index++].IntegerObject;

						if (readerVersion > 17)
						{
							JsonObject certData = list[index++];
							// Certificate bytes are read only when this position holds a string.
							// Text that is not valid Base64 is ignored, which leaves
							// CertificateData at the null it was reset to.
							if (certData.IsString == true)
							{
								try
								{
									CertificateData = Convert.FromBase64String(certData.StringObject);
								}
								catch (Exception)
								{
								}
							}

							if (readerVersion > 20)
							{
								MaxStepRuntimeSecOverride = (short)list[index++].IntegerObject;

								if (readerVersion > 21)
								{
									List<FeederFileReference> listFileReferences = null;

									JsonObject.ConvertJsonObjectToList<FeederFileReference>(list[index++], ref listFileReferences);

									// The list is re-keyed by ReferenceName, so when two
									// references share a name, the later one wins. When the list
									// stays null, the dictionary keeps its reset value of null.
									if (listFileReferences != null)
									{
										byte count = (byte)listFileReferences.Count;

										_dictionaryFileReferences = new Dictionary<string, FeederFileReference>(1 + (2 * count));

										for (byte i = 0; i < count; ++i)
										{
											FeederFileReference fileReference = listFileReferences[i];

											_dictionaryFileReferences[fileReference.ReferenceName] = fileReference;
										}
									}

									// The JsonSizeV2, JsonSizeV4 and JsonSizeV6 gates are reached
									// only for versions above 21, because they are nested inside
									// that gate.
									if (readerVersion > JsonSizeV2)
									{
										ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = (byte)list[index++].IntegerObject;

										if (readerVersion > JsonSizeV4)
										{
											_customizedFormatData = list[index++].StringObject;

											if (readerVersion > JsonSizeV6)
											{
												_isUsingCloudStorageOverride = list[index++].BooleanObject;

												// The self zone pattern, its regex flag and the
												// regex flags were added together, so all three are
												// read or none are.
												if (readerVersion > 29)
												{
													SelfZonePattern = list[index++].StringObject;
													_isSelfZonePatternInRegexFormat = list[index++].BooleanObject;
													_selfZoneRegexFlags = (int)list[index++].IntegerObject;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the keyed form into the given dictionary. Read can load this back through its
		/// dictionary branch, which is handled by the base class reader rather than by the
		/// positional code above.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// The builder wraps the same dictionary that base.Write fills below, so the base
			// entries and this class's entries end up side by side.
			JsonSerializationBuilder jsonObjectBuilder = new(writer);

			// The current Version decides how DSCP and the user name are written. With a version
			// of JsonSizeV21 or lower, a DSCP of 255 is written as 0, while any other value, such
			// as 46, is written unchanged.
			byte versionWriter = Version;

			// The nested collections are converted to JSON before any entries are written.
			List<JsonObject> listJsonAlertGroupItems = ListWriteForSyntheticNodeTest(_listAlertGroupItems);
			List<JsonObject> listJsonRequestHeaders = ListWriteForSyntheticNodeTest(_listRequestHeaders);
			List<JsonObject> listJsonCustomTestDataElements = ListWriteForSyntheticNodeTest(_listCustomTestDataElements);
			List<JsonObject> listJsonApiRealTimeRequestHeaders = ListWriteForSyntheticNodeTest(_listApiRealTimeSummaryRequestHeaders);
			List<JsonObject> listJsonApiRealTimeAlertGroupItems = ListWriteForSyntheticNodeTest(_listApiRealTimeSummaryAlertGroupItems);
			JsonObject bandwidthThrottleJsonSettings = WriteForSyntheticNodeTest(_bandwidthThrottleSettings);

			// The base class entries are written before this class's own entries.
			base.Write(writer);

			// Every entry pairs its key and value with a third argument. For most fields that
			// argument matches the value Read resets the field to, but not for all of them; for
			// example, the test version pairs with 1 and the film strip frequency pairs with
			// DefaultCaptureSnapshotFilmStripFreq.
			_ = jsonObjectBuilder
			.AddEntry(JsonKeyActualRuntime, _actualRuntime, default(DateTime))
			.AddEntry(JsonKeyActualRuntimeSpanOffset, _actualRuntimeSpanOffset, default(TimeSpan))
			.AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData, null)
			.AddEntry(JsonKeyApiPostUrlRealTime, _apiPostUrlRealTime, null)
			.AddEntry(JsonKeyApiPostUrlRealTimeFormatType, (long)_apiPostUrlRealTimeFormatType, 0L)
			.AddEntry(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, _apiPostUrlRealTimeNumOfAttemptsBeforeAlert, (byte)0)
			.AddEntry(JsonKeyApiTransactionScriptType, (long?)_apiTransactionScriptType, default(long?))
			.AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId, (byte)0)
			.AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword, null)
			.AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey, null)
			.AddEntry(JsonKeyBandwidthThrottleSettings, bandwidthThrottleJsonSettings, null)
			.AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq, DefaultCaptureSnapshotFilmStripFreq)
			.AddEntry(JsonKeyCertificateData, CertificateData, null)
			.AddEntry(JsonKeyCertificateThumbprint, _certificateThumbprint, null)
			.AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec, (short)0)
			.AddEntry(JsonKeyCustomizedFormatData, _customizedFormatData, null)
			.AddEntry(JsonKeyCustomizedFormatType, (long)_customizedFormatType, 0L)
			.AddEntry(JsonKeyDictionaryAuthenticationTokens, _dictionaryAuthenticationTokens, null)
			.AddEntry(JsonKeyDictionaryAuthenticationUsernamePasswords, _dictionaryAuthenticationUsernamePasswords, null)
			.AddEntry(JsonKeyDictionaryDivisionInsightIndicators, _dictionaryDivisionInsightIndicators, null)
			.AddEntry(JsonKeyDictionaryDivisionInsightTracepoints, _dictionaryDivisionInsightTracepoints, null)
			.AddEntry(JsonKeyDictionaryFileReferences, _dictionaryFileReferences, null)
			.AddEntryAsList(JsonKeyDictionaryFileData, _dictionaryFileData, null)
			.AddEntry(JsonKeyDivisionId, _divisionId, 0)
			.AddEntry(JsonKeyDivisionParentId, _divisionParentId, 0L)
			.AddEntry(JsonKeyDivisionParentType, (long)_divisionParentType, 0L)
			.AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId, (ushort)0)
			.AddEntry(JsonKeyEmulatedPlusUserAgentType, (long)_emulatedPlusUserAgentType, 0L)
			.AddEntry(JsonKeyEmulatedPlusUserAgentString, _emulatedPlusUserAgentString, null)
			.AddEntry(JsonKeyExpectedRuntime, _expectedRuntime, default(DateTime))
			.AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags, 0)
			.AddEntry(JsonKeyFtpTestUploadFileSize, _ftpTestUploadFileSize, 0)
			.AddEntry(JsonKeyGroupNumber, _groupNumber, (byte)0)
			.AddEntry(JsonKeyHasEncryptedUserName, _hasEncryptedUserName, false)
			.AddEntry("H", _height, (short)0)
			.AddEntry(JsonKeyHttpSettingsId, HttpSettingsId, (byte)0)
			.AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId, (byte)0)
			.AddEntry(JsonKeyInstantaneousId, _instantaneousId, 0L)
			.AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat, false)
			.AddEntry(JsonKeyIsUsingCloudStorageOverride, _isUsingCloudStorageOverride, false)
			.AddEntry(JsonKeyListAlertGroupItems, listJsonAlertGroupItems, null)
			.AddEntry(JsonKeyListApiRealTimeSummaryRequestHeaders, listJsonApiRealTimeRequestHeaders, null)
			.AddEntry(JsonKeyListApiRealTimeSummaryAlertGroupItems, listJsonApiRealTimeAlertGroupItems, null)
			.AddEntry(JsonKeyListCustomTestDataElements, listJsonCustomTestDataElements, null)
			.AddEntry(JsonKeyListNodeToNodeInfo, _listNodeToNodeInfo, null)
			.AddEntry(JsonKeyListRequestHeaders, listJsonRequestHeaders, null)
			.AddEntry(JsonKeyMaxDownloadBytes, MaxDownloadBytes, 0)
			.AddEntry(JsonKeyMaxStepRuntimeSecOverride, _maxStepRuntimeSecOverride, (short)0)
			.AddEntryJson(JsonKeyMiniHarLog, _miniHarLog, null)
			.AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
			.AddEntry(JsonKeyMonitorVersion, _monitorVersion, null)
			.AddEntry(JsonKeyMonitorVersionId, _monitorVersionId, null)
			.AddEntry(JsonKeyMonitorVersionType, (long?)(uint?)_monitorVersionType, default(long?))
			.AddEntry(JsonKeyPingAttempts, _pingAttempts, (short)0)
			.AddEntry(JsonKeyPingBufferSize, _pingBufferSize, (short)0)
			.AddEntry(JsonKeyPingOverride, _pingOverride, null)
			.AddEntry(JsonKeyPublicKeyThumbprint, _publicKeyThumbprint, null)
			.AddEntry(JsonKeyPublishMessage, _publishMessage, null)
			.AddEntry(JsonKeyPublishTopic, _publishTopic, null)
			.AddEntry(JsonKeyReportWindowTime, _reportWindowTime, default(DateTime))
			.AddEntry(JsonKeyRequestPostData, _requestPostData, null)
			.AddEntry(JsonKeyRequestPostDataFormatType, (long)_requestPostDataFormatType, 0L)
			.AddEntry(JsonKeyRunMinutesFrequency, _runMinutesFrequency, 0)
			.AddEntry(JsonKeySelfZonePattern, _selfZonePattern, null)
			.AddEntry(JsonKeySelfZoneRegexFlags, _selfZoneRegexFlags, 0)
			.AddEntry(JsonKeySubscribeTopic, _subscribeTopic, null)
			.AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId, (short)0)
			.AddEntry(JsonKeyTestBitFlags, _testBitFlags, 0L)
			.AddEntry(JsonKeyTestId, _testId, 0L)
			.AddEntry(JsonKeyTestName, _testName, null)
			.AddEntry(JsonKeyTestTypeId, _testTypeId, (byte)0)
			.AddEntry(JsonKeyTestVersion, _testVersion, (byte)1)
			.AddEntry("U", _url, null)
			.AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride, (short)0)
			.AddEntry("W", _width, (short)0)
			.AddEntry(JsonKeyListLabels, _listLabels, null)

			.AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts, default(byte?))
			.AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout, default(short?))
			.AddEntry(JsonKeyDscpValue, (versionWriter <= JsonSizeV21 && _dscpValue == byte.MaxValue) ? (byte)0 : _dscpValue, (byte)0)
			.AddEntry(JsonKeyEcnValue, _ecnValue, default(byte?))
			.AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount, (byte)0)
			.AddEntry(JsonKeyPingsPerHop, _pingsPerHop, (byte)0)
			.AddEntry(JsonKeyPlaybackTime, PlaybackTime, (byte)0)
			.AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops, (byte)0)

			.AddEntry(JsonKeyListProxyConfigs, _listProxyConfig, null)
			;

			// The encrypted form is used only when the flag is set and the writer version is above
			// JsonSizeV5; in every other case the plain user name is written.
			if (_hasEncryptedUserName == true && versionWriter > JsonSizeV5)
			{
				// For versions of 37 or lower, the encrypted value is written under both the plain
				// key and the encrypted key. For example, version 30 fills both keys, while
				// version 40 fills only the encrypted key.
				if (versionWriter <= 37)
				{
					_ = jsonObjectBuilder.AddEntry(JsonKeyAuthenticationUserName, EncryptUserName(), null);
				}

				_ = jsonObjectBuilder.AddEntry(JsonKeyAuthenticationUserNameEncrypted, EncryptUserName(), null);
			}
			else
			{
				// The plain user name goes under the ordinary key, which is the key Write uses
				// whenever the encrypted form is not chosen.
				_ = jsonObjectBuilder.AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName, null);
			}
		}
		#endregion
	}
}
