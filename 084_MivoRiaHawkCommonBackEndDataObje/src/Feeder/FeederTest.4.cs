/*
 * Restores a feeder test's state from a binary record by adding a version-gated sequence of test
 * settings to the common fields the base class reads. ReadNoEndOfRecord reads further only when
 * Version is 3 or lower. It then reads a full-version byte that decides which optional fields
 * follow. Fields absent in older versions are first reset to defaults, so a reused instance keeps
 * no stale values from them. After the collection sections it calls UpdateIsBgpIPv6, which derives
 * the IPv6 flag from the display test type and the url read earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
	{
		/// <summary>
		/// Fields are read in a fixed order that must match the writer; every read advances the
		/// stream, so reordering or dropping one misaligns everything after it.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// Records with Version above 3 carry none of the fields below, so returning here
			// leaves them as they were.
			if (Version > 3)
			{
				return;
			}

			// _versionFull is kept separately from Version and gates each optional section below.
			_versionFull = reader.ReadByte();
			_testVersion = reader.ReadByte();
			_testTypeId = reader.ReadByte();
			BinaryFileUtility.ReadDateTime(reader, ref _startTime);
			BinaryFileUtility.ReadDateTime(reader, ref _endTime);
			BinaryFileUtility.ReadVarString2(reader, ref _url);
			BinaryFileUtility.ReadVarString2(reader, ref _realUserUrl);
			_httpMethodTypeId = reader.ReadByte();
			BinaryFileUtility.ReadVarString2(reader, ref _requestPostData);
			_authenticationMethodTypeId = reader.ReadByte();

			// The bytes are held in a local because decrypting them needs the password key, which
			// is read only after the user name.
			byte[] encryptedUsername = null;

			// From full version 19, a boolean tells whether the user name is stored as encrypted
			// bytes or as a plain string.
			if (_versionFull > 18)
			{
				_hasEncryptedUserName = reader.ReadBoolean();

				if (_hasEncryptedUserName)
				{
					BinaryFileUtility.ReadVarBinary1(reader, ref encryptedUsername, true);
				}
				else
				{
					BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
				}
			}
			else
			{
				BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
				_hasEncryptedUserName = false;
			}

			BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPassword, true);
			BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPasswordKey, true);

			// Decryption waits until the key has been read; if the flag is set but no bytes were
			// read, the user name keeps its previous value.
			if (_hasEncryptedUserName && encryptedUsername != null)
			{
				_authenticationUserName = DecryptUserName(encryptedUsername, AuthenticationPasswordKey);
			}

			_runMinuteBitFlags = reader.ReadInt64();
			_testScheduleId = reader.ReadInt32();
			_maintenanceScheduleId = reader.ReadInt32();
			_utilizeRequestSettingTypeId = reader.ReadByte();
			_utilizeScheduleSettingTypeId = reader.ReadByte();
			_roundRobinAmount = reader.ReadByte();

			// Full versions 11 and above store the bit flags as 64 bits; older records store 32
			// bits, which are widened into the same field.
			if (_versionFull > 10)
			{
				_testBitFlags = reader.ReadInt64();
			}
			else
			{
				_testBitFlags = reader.ReadInt32();
			}

			// Defaults for every field that a lower full version does not store, set before the
			// nested reads so that skipped levels leave no values from a prior record.
			_ftpTestBitFlags = 0;
			_ftpTestUploadFileSize = 0;
			_captureSnapshotFilmStripFreq = 0;
			_pingOverride = null;
			_crossLevelTestBitFlags = 0;
			_dnsQueryTypeId = 0;
			_roundRobinType = AvailableRoundRobinType.None;
			_emulatedPlusUserAgentType = 0x00;
			_miniHarGzip = null;
			_requestPostDataFormatType = AvailableTextFormatType.None;
			_additionalConfigurationData = null;
			_width = 0;
			_height = 0;
			_pingAttempts = null;
			_pingBufferSize = null;
			_waitForNoRequestOverride = 0;
			_certificateData = null;
			CertificateIsActive = false;
			_maxStepRuntimeSecOverride = 0;
			_displayTestType = AvailableDisplayTestType.None;

			_apiPostUrlRealTime = null;
			_apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.None;
			_apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0x00;
			_apiPushTemplateRealTimeId = null;
			_selfZonePattern = null;
			_isSelfZonePatternInRegexFormat = false;
			_selfZoneRegexFlags = null;

			_subscribeTopic = null;
			_publishTopic = null;
			_publishMessage = null;

			_listAuthenticationIds = null;
			_listProxyConfigIds = null;

			_listBulkUrls = null;

			_applicationVersionId = null;
			_applicationVersionType = null;

			DataWebhookPushApiEndpointId = 0;

			// Each nesting level adds the fields of one more full version. For example, version 9
			// reads down to the post data format and additional configuration, then stops before
			// width and height, which need 10.
			if (_versionFull > 1)
			{
				_ftpTestBitFlags = reader.ReadInt32();
				_ftpTestUploadFileSize = reader.ReadInt32();

				if (_versionFull > 2)
				{
					_captureSnapshotFilmStripFreq = reader.ReadInt16();

					if (_versionFull > 3)
					{
						BinaryFileUtility.ReadVarString1(reader, ref _pingOverride);

						if (_versionFull > 4)
						{
							_crossLevelTestBitFlags = reader.ReadInt32();

							if (_versionFull > 5)
							{
								_dnsQueryTypeId = reader.ReadUInt16();

								if (_versionFull > 6)
								{
									_roundRobinType = (AvailableRoundRobinType)reader.ReadByte();

									if (_versionFull > 7)
									{
										_emulatedPlusUserAgentType = reader.ReadByte();
										BinaryFileUtility.ReadVarBinary4(reader, ref _miniHarGzip, true);

										if (_versionFull > 8)
										{
											_requestPostDataFormatType = (AvailableTextFormatType)reader.ReadByte();
											BinaryFileUtility.ReadVarString1(reader, ref _additionalConfigurationData);

											if (_versionFull > 9)
											{
												_width = reader.ReadInt16();
												_height = reader.ReadInt16();

												if (_versionFull > 11)
												{
													BinaryFileUtility.ReadNullable(reader, ref _pingAttempts);
													BinaryFileUtility.ReadNullable(reader, ref _pingBufferSize);

													if (_versionFull > 13)
													{
														_waitForNoRequestOverride = reader.ReadInt16();

														if (_versionFull > 14)
														{
															BinaryFileUtility.ReadVarBinary4(reader, ref _certificateData, true);

															if (_versionFull > 15)
															{
																_maxStepRuntimeSecOverride = reader.ReadInt16();

																if (_versionFull > 16)
																{
																	_displayTestType = (AvailableDisplayTestType)reader.ReadByte();

																	if (_versionFull > 17)
																	{
																		BinaryFileUtility.ReadVarString2(reader, ref _apiPostUrlRealTime);
																		BinaryFileUtility.ReadNullable(reader, out _apiPushTemplateRealTimeId);
																		_apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)reader.ReadByte();
																		_apiPostUrlRealTimeNumOfAttemptsBeforeAlert = reader.ReadByte();

																		if (_versionFull > 19)
																		{
																			string selfZonePattern = null;

																			BinaryFileUtility.ReadVarString2(reader, ref selfZonePattern);
																			// Set through the SelfZonePattern property rather
																			// than the backing field.
																			SelfZonePattern = selfZonePattern;
																			_isSelfZonePatternInRegexFormat = reader.ReadBoolean();
																			BinaryFileUtility.ReadNullable(reader, out _selfZoneRegexFlags);

																			if (_versionFull > 20)
																			{
																				List<FeederAuthentication> listFeederAuthentication = null;

																				BinaryFileUtility.ReadList1(reader, ref listFeederAuthentication);

																				// Full versions above 21 add the subscribe and
																				// publish topics and the publish message.
																				if (_versionFull > 21)
																				{
																					BinaryFileUtility.ReadVarString1(reader, ref _subscribeTopic);
																					BinaryFileUtility.ReadVarString1(reader, ref _publishTopic);
																					BinaryFileUtility.ReadVarString2(reader, ref _publishMessage);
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
									}
								}
							}
						}
					}
				}
			}

			// Request headers follow the version-gated block in every version.
			BinaryFileUtility.ReadList1(reader, ref _listRequestHeaders);

			// Records below full version 13 carry one extra byte here, which is read and discarded
			// to keep the later reads aligned.
			if (_versionFull < 13)
			{
				reader.ReadByte();
			}

			// The group id count is a single byte, so at most 255 ids.
			int count = reader.ReadByte();
			int i = 0;

			// The existing list is cleared rather than replaced; it stays null if none existed and
			// the count is zero.
			if (_listSyntheticLocationGroupIds != null)
			{
				_listSyntheticLocationGroupIds.Clear();
			}

			if (0 < count)
			{
				if (_listSyntheticLocationGroupIds == null)
				{
					_listSyntheticLocationGroupIds = new List<int>(count);
				}

				for (; i < count; i++)
				{
					_listSyntheticLocationGroupIds.Add(reader.ReadInt32());
				}
			}

			// From full version 13 the location id count is an Int16 instead of a byte.
			if (_versionFull > 12)
			{
				count = reader.ReadInt16();
			}
			else
			{
				count = reader.ReadByte();
			}

			if (_dictionarySyntheticLocationIds != null)
			{
				_dictionarySyntheticLocationIds.Clear();
			}

			if (0 < count)
			{
				if (_dictionarySyntheticLocationIds == null)
				{
					_dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
				}

				i = 0;

				for (; i < count; i++)
				{
					// The dictionary serves as a sorted set, so duplicate ids in the stream
					// collapse into one key.
					_dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
				}
			}

			if (_listCustomTestDataElementIds != null)
			{
				_listCustomTestDataElementIds.Clear();
			}

			// The setting type byte comes before the element count in the stream.
			_utilizeCustomTestDataSettingTypeId = reader.ReadByte();
			count = reader.ReadByte();

			if (0 < count)
			{
				if (_listCustomTestDataElementIds == null)
				{
					_listCustomTestDataElementIds = new List<int>(count);
				}

				i = 0;

				for (; i < count; i++)
				{
					_listCustomTestDataElementIds.Add(reader.ReadInt32());
				}
			}

			// Runs last because it depends on _displayTestType and _url, both set above.
			UpdateIsBgpIPv6();
		}

		/// <summary>
		/// IsBgpTestIPv6 is cleared first, so any test that is not a BGP display type, or that has
		/// an empty url, ends up with false.
		/// </summary>
		public void UpdateIsBgpIPv6()
		{
			IsBgpTestIPv6 = false;

			if (_displayTestType == AvailableDisplayTestType.BGPTestType && !string.IsNullOrEmpty(_url))
			{
				// Only the text before the first slash is parsed. For example, "2001:db8::/32"
				// gives "2001:db8::", which parses as a non-IPv4 address and sets the flag. A
				// slash at index 0 gives j = 0, so the whole url is used.
				var j = _url.IndexOf('/');
				var dnsName = 0 < j ? _url.Substring(0, j) : _url;
				IPAddressStruct ipAddress = default;
				// A url that does not parse as an address leaves the flag false.
				IsBgpTestIPv6 = IPAddressStruct.TryParse(dnsName, ref ipAddress) && !ipAddress.IsIPv4;
			}
		}
	}
}
