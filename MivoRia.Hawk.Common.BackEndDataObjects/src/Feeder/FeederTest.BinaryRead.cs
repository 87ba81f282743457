/*
 * Reads a FeederTest record from a binary stream, adding its own fields after those the base class
 * reads. The base read sets Version, and records above 3 stop right after it. Inside the record, a
 * second version byte (_versionFull) decides which optional fields are present. Fields sit in a
 * fixed order, and each newer field exists only when every older one does. Fields a short record
 * lacks are reset to defaults first, so an instance reused across reads carries nothing over, and
 * the BGP IPv6 flag is recomputed last from the freshly read display type and URL.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Security;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
	public partial class FeederTest : FeederTestFlyweight,
			IEquatable<FeederTest>, IFeederTest,
			IAssociatedAdvancedSettingsLight, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip,
			IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, ITestRunSettings,
			IIsActive, IAssociatedAdvancedSettings {

		#region Deserialization


		/// <summary>
		/// Each read consumes bytes in a fixed sequence, so adding, removing or reordering any read
		/// shifts every later field and corrupts the rest of the record.
		/// </summary>
		public override void ReadNoEndOfRecord(BinaryReader reader) {
			base.ReadNoEndOfRecord(reader);
			if (Version > 3) { // Only supporting reads of up to version 3
				return;
			}

			// _versionFull must be read before anything else in this record because every later
			// branch tests it; _testVersion is a separate byte.
			this._versionFull = reader.ReadByte();
			this._testVersion = reader.ReadByte();
			this._testTypeId = reader.ReadByte();

			BinaryFileUtility.ReadDateTime(reader, ref this._startTime);
			BinaryFileUtility.ReadDateTime(reader, ref this._endTime);
			BinaryFileUtility.ReadVarString2(reader, ref this._url);
			BinaryFileUtility.ReadVarString2(reader, ref this._realUserUrl);
			this._httpMethodTypeId = reader.ReadByte();
			BinaryFileUtility.ReadVarString2(reader, ref this._requestPostData);
			this._authenticationMethodTypeId = reader.ReadByte();

			// The encrypted user name is held here because its key is read only later in the
			// stream, after the password.
			byte[] encodedValue = null;
			// From _versionFull 19 on, a boolean says whether the user name follows as
			// length-prefixed encrypted bytes or as a plain string.
			if (this._versionFull > 18) {
				this._hasEncryptedUserName = reader.ReadBoolean();
				if (this._hasEncryptedUserName) {
					BinaryFileUtility.ReadVarBinary1(reader, ref encodedValue, true);
				} else {
					// Read & Store AuthenticationUserName_Unencrypted
					BinaryFileUtility.ReadVarString1(reader, ref this._authenticationUserName);
				}
			} else {
				// Read & Store AuthenticationUserName_Unencrypted
				BinaryFileUtility.ReadVarString1(reader, ref this._authenticationUserName);
				this._hasEncryptedUserName = false;
			}
			// Password and key are read in both cases, so the stream position is the same
			// whichever user name form came before.
			BinaryFileUtility.ReadVarBinary1(reader, ref this._authenticationPassword, true);
			BinaryFileUtility.ReadVarBinary1(reader, ref this._authenticationPasswordKey, true);
			// Decryption waits until the key has been read; it goes through the
			// AuthenticationPasswordKey property rather than the raw field.
			if (this._hasEncryptedUserName && encodedValue != null) {
				this._authenticationUserName = DecryptUserName(encodedValue, this.AuthenticationPasswordKey);
			}

			this._runMinuteBitFlags = reader.ReadInt64();
			this._testScheduleId = reader.ReadInt32();
			this._maintenanceScheduleId = reader.ReadInt32();
			this._utilizeRequestSettingTypeId = reader.ReadByte();
			this._utilizeScheduleSettingTypeId = reader.ReadByte();
			this._roundRobinAmount = reader.ReadByte();
			// Test bit flags became 64-bit at _versionFull 11; older records hold a 32-bit value
			// that is widened on assignment.
			if (this._versionFull > 10) {
				this._testBitFlags = reader.ReadInt64();
			} else {
				this._testBitFlags = reader.ReadInt32();
			}

			// Defaults for every gated field. For example, a record with _versionFull 5 reads up
			// to _crossLevelTestBitFlags and keeps these defaults for _dnsQueryTypeId and
			// everything after it.
			this._ftpTestBitFlags = 0;
			this._ftpTestUploadFileSize = 0;
			this._captureSnapshotFilmStripFreq = 0;
			this._pingOverride = null;
			this._crossLevelTestBitFlags = 0;
			this._dnsQueryTypeId = 0;
			this._roundRobinType = AvailableRoundRobinType.Unknown;
			this._emulatedPlusUserAgentType = 0;
			this._miniHarGzip = null;
			this._requestPostDataFormatType = AvailableTextFormatType.Unknown;
			this._additionalConfigurationData = null;
			this._width = 0;
			this._height = 0;
			this._pingAttempts = null;
			this._pingBufferSize = null;
			this._waitForNoRequestOverride = 0;
			this._certificateData = null;
			this.CertificateIsActive = false;
			this._maxStepRuntimeSecOverride = 0;
			this._displayTestType = AvailableDisplayTestType.Unknown;
			this._apiPostUrlRealTime = null;
			this._apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.Unknown;
			this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;
			this._apiPushTemplateRealTimeId = null;
			this._selfZonePattern = null;
			this._isSelfZonePatternInRegexFormat = false;
			this._selfZoneRegexFlags = null;
			this._subscribeTopic = null;
			this._publishTopic = null;
			this._publishMessage = null;
			this._listAuthenticationIds = null;
			this._listProxyConfigIds = null;
			this._listBulkUrls = null;
			this._applicationVersionId = null;
			this._applicationVersionType = null;

			this.DataWebhookPushApiEndpointId = 0;

			// Versions 11, 13 and 19 add nothing inside this chain; their changes are the wider
			// test bit flags, the header-area byte with the location count, and the encrypted user
			// name.
			if (this._versionFull > 1) {
				this._ftpTestBitFlags = reader.ReadInt32();
				this._ftpTestUploadFileSize = reader.ReadInt32();
				if (this._versionFull > 2) {
					this._captureSnapshotFilmStripFreq = reader.ReadInt16();
					if (this._versionFull > 3) {
						BinaryFileUtility.ReadVarString1(reader, ref this._pingOverride);
						if (this._versionFull > 4) {
							this._crossLevelTestBitFlags = reader.ReadInt32();
							if (this._versionFull > 5) {
								this._dnsQueryTypeId = reader.ReadUInt16();
								if (this._versionFull > 6) {
									// The byte is cast straight to the enum with no range check,
									// so unknown values pass through as undefined enum members.
									this._roundRobinType = (AvailableRoundRobinType)reader.ReadByte();
									if (this._versionFull > 7) {
										this._emulatedPlusUserAgentType = reader.ReadByte();
										BinaryFileUtility.ReadVarBinary4(reader, ref this._miniHarGzip, true);
										if (this._versionFull > 8) {
											this._requestPostDataFormatType = (AvailableTextFormatType)reader.ReadByte();
											BinaryFileUtility.ReadVarString1(reader, ref this._additionalConfigurationData);
											if (this._versionFull > 9) {
												this._width = reader.ReadInt16();
												this._height = reader.ReadInt16();
												if (this._versionFull > 11) {
													BinaryFileUtility.ReadNullable(reader, out this._pingAttempts);
													BinaryFileUtility.ReadNullable(reader, out this._pingBufferSize);
													if (this._versionFull > 13) {
														this._waitForNoRequestOverride = reader.ReadInt16();
														if (this._versionFull > 14) {
															BinaryFileUtility.ReadVarBinary4(reader, ref this._certificateData, true);
															if (this._versionFull > 15) {
																this._maxStepRuntimeSecOverride = reader.ReadInt16();
																if (this._versionFull > 16) {
																	this._displayTestType = (AvailableDisplayTestType)reader.ReadByte();
																	if (this._versionFull > 17) {
																		BinaryFileUtility.ReadVarString2(reader, ref this._apiPostUrlRealTime);
																		BinaryFileUtility.ReadNullable(reader, out this._apiPushTemplateRealTimeId);
																		this._apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)reader.ReadByte(); ;
																		this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert = reader.ReadByte();
																		if (this._versionFull > 19) {
																			// A local is needed because a property cannot be
																			// passed by ref, and the value must go through the
																			// SelfZonePattern setter.
																			string selfZonePattern = null;
																			BinaryFileUtility.ReadVarString2(reader, ref selfZonePattern);
																			this.SelfZonePattern = selfZonePattern;
																			this._isSelfZonePatternInRegexFormat = reader.ReadBoolean();
																			BinaryFileUtility.ReadNullable(reader, out this._selfZoneRegexFlags);
																			if (this._versionFull > 20) {
																				// The list is read into a local and not stored,
																				// which still moves the reader past it.
																				List<FeederAuthentication> authentications = null;
																				BinaryFileUtility.ReadList1<FeederAuthentication>(reader, ref authentications);
																				if (this._versionFull > 21) {
																					BinaryFileUtility.ReadVarString1(reader, ref this._subscribeTopic);
																					BinaryFileUtility.ReadVarString1(reader, ref this._publishTopic);
																					BinaryFileUtility.ReadVarString2(reader, ref this._publishMessage);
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
			} // if (this._versionFull > 1)


			// Request headers are present at every _versionFull, after all gated fields.
			BinaryFileUtility.ReadList1(reader, ref this._listRequestHeaders);
			// Records before 13 carry one extra byte here, which is read and discarded to keep
			// alignment.
			if (this._versionFull < 13) {
				reader.ReadByte();
			}

			// The group count is a single byte, so at most 255 Int32 ids follow. An existing list
			// is cleared and reused, and with a count of 0 it stays empty or null.
			int count = reader.ReadByte();
			int index = 0;

			if (this._listSyntheticLocationGroupIds != null) {
				this._listSyntheticLocationGroupIds.Clear();
			}

			if (count > 0) {

				if (this._listSyntheticLocationGroupIds == null) {
					this._listSyntheticLocationGroupIds = new List<int>(count);
				}

				while (index < count) {
					this._listSyntheticLocationGroupIds.Add(reader.ReadInt32());
					index++;
				}
			}

			// From _versionFull 13 the location count is an Int16, so a negative value skips the
			// loop.
			if (this._versionFull > 12) {
				count = reader.ReadInt16();
			} else {
				count = reader.ReadByte();
			}

			if (this._dictionarySyntheticLocationIds != null) {
				this._dictionarySyntheticLocationIds.Clear();
			}

			if (count > 0) {

				if (this._dictionarySyntheticLocationIds == null) {
					this._dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
				}

				index = 0;
				while (index < count) {
					// Ids become keys mapped to true, so duplicates collapse; ids 5, 5, 7 give two
					// entries, sorted by id.
					this._dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
					index++;
				}
			}

			// The list is cleared before the setting type byte is read; the count byte and its
			// Int32 ids follow that byte.
			if (this._listCustomTestDataElementIds != null) {
				this._listCustomTestDataElementIds.Clear();
			}

			this._utilizeCustomTestDataSettingTypeId = reader.ReadByte();
			count = reader.ReadByte();

			if (count > 0) {

				if (this._listCustomTestDataElementIds == null) {
					this._listCustomTestDataElementIds = new List<int>(count);
				}

				index = 0;
				while (index < count) {
					this._listCustomTestDataElementIds.Add(reader.ReadInt32());
					index++;
				}
			}

			// Must run last, because it depends on _displayTestType and _url having been read.
			UpdateIsBgpIPv6();
		}

		public void UpdateIsBgpIPv6() {
			// Reset first so both early exit and parse failure leave the flag false.
			IsBgpTestIPv6 = false;
			if (_displayTestType != AvailableDisplayTestType.Bgp || string.IsNullOrEmpty(_url)) {
				// not a bgp test or no url. leave IsBgpTestIPv6 false
				return;
			}
			var sepIndex = _url.IndexOf('/');
			var ip = sepIndex > 0 ? _url.Substring(0, sepIndex) : _url;
			IPAddressStruct address;
			IsBgpTestIPv6 = IPAddressStruct.TryParse(ip, out address) && !address.IsIPv4;
		}
		#endregion Deserialization
	}
}
