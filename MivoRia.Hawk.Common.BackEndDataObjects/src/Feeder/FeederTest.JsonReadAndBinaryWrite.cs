/*
 * Rebuilds a feed test's settings from a dictionary of parsed JSON values and writes them out in
 * an older, versioned binary layout. Read fills the base class first, then each private field
 * through a typed deserializer; it then settles the user name, the synthetic location map and the
 * BGP IPv6 state, whose values depend on data read earlier. WriteNoEndOfRecord writes the base
 * record, stops there when Version is above 3, and otherwise writes a format byte followed by
 * fields gated on _versionFull. The fields Read fills are the ones the writer emits, and
 * _versionFull taken from the JSON decides which optional blocks appear.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// This is similar to a <see cref="MonitorTest"/> (V3) but for feeds instead (V4)
    /// </summary>
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        /// <summary>
        /// Updates this instance's members with values from all members of the JSON-parsed structure. If null, then use the default value for the member being worked on.
        /// This is like a DataContractDeserialization routine, but handles the conversion from legacy Binary files where there could be formats that weren't converted using the DC Attributes.
        /// When adding members, please add to both the Read and the Write. Please keep the order inside Read and Write the same to make code review easier. Be aware of critical import and export processes,
        /// like Instance Export and Import, and customer scripted tests, that use different property Ids.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The typed wrapper and base.Read both work on the same raw dictionary, so the base
            // members are filled from the same record before this class reads its own keys.
            var r = new JsonDeserializer(reader);
            base.Read(reader);

            _additionalConfigurationData = r.GetString(JsonKeyAdditionalConfigurationData);
            _apiPostUrlRealTime = r.GetString(JsonKeyApiPostUrlRealTime);
            // The stored byte is cast straight to the enum; C# does not check that the number is a
            // defined member, so unknown values pass through unchanged.
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)r.GetByte(JsonKeyApiPostUrlRealTimeFormatType);
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = r.GetByte(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert);
            _apiPushTemplateRealTimeId = r.GetIntNullable(JsonKeyApiPushTemplateRealTimeId);
            // A null from the nullable byte read stays null through the cast to the nullable enum.
            _apiTransactionScriptType = (AvailableApiTransactionScriptType?)r.GetByteNullable(JsonKeyApiTransactionScriptType);
            _applicationVersionId = r.GetIntNullable(JsonKeyApplicationVersionId);
            _applicationVersionType = (AvailableApplicationVersionType?)r.GetByteNullable(JsonKeyApplicationVersionType);
            _authenticationMethodTypeId = r.GetByte(JsonKeyAuthenticationMethodTypeId);
            _authenticationPassword = r.GetBinary(JsonKeyAuthenticationPassword);
            _authenticationPasswordKey = r.GetBinary(JsonKeyAuthenticationPasswordKey);
            _captureSnapshotFilmStripFreq = r.GetShort(JsonKeyCaptureSnapshotFilmStripFreq);
            // This and the other single-letter keys below ("F", "H", "M", "R", "S", "U", "W") are
            // string literals rather than named key constants, so changing a constant will not
            // rename them.
            _certificateData = r.GetBinary("C");
            // Set through the property rather than a backing field, so any logic in that setter
            // runs during the read.
            CertificateIsActive = r.GetBool(JsonKeyCertificateIsActive);
            _certificateThumbprint = r.GetBinary(JsonKeyCertificateThumbprint);
            _crossLevelTestBitFlags = r.GetInt(JsonKeyCrossLevelTestBitFlags);
            ContinuousFrequencyMSec = r.GetShortNullable(JsonKeyContinuousFrequencyMSec);
            DataWebhookPushApiEndpointId = r.GetInt(JsonKeyDataWebhookPushApiEndpointId);
            _displayTestType = (AvailableDisplayTestType)r.GetByte(JsonKeyDisplayTestType);
            DnsQueryAttempts = r.GetByteNullable(JsonKeyDnsQueryAttempts);
            DnsQueryTimeout = r.GetShortNullable(JsonKeyDnsQueryTimeout);
            _dnsQueryTypeId = r.GetUShort(JsonKeyDnsQueryTypeId);
            _dscpValue = r.GetByteNullable(JsonKeyDscpValue);
            _ecnValue = r.GetByteNullable(JsonKeyEcnValue);
            _emulatedPlusUserAgentType = r.GetShort(JsonKeyEmulatedPlusUserAgentType);
            _endTime = r.GetDateTime(JsonKeyEndTime);
            _fileReferenceId = r.GetIntNullable(JsonKeyFileReferenceId);
            _ftpTestBitFlags = r.GetInt(JsonKeyFtpTestBitFlags);
            _ftpTestUploadFileSize = r.GetInt("F");
            _height = r.GetShort("H");
            _httpMethodTypeId = r.GetByte(JsonKeyHttpMethodTypeId);
            HttpSettingsId = r.GetByte(JsonKeyHttpSettings);
            _isSelfZonePatternInRegexFormat = r.GetBool(JsonKeyIsSelfZonePatternInRegexFormat);
            r.GetList(JsonKeyListAuthenticationIds, out _listAuthenticationIds);
            r.GetList(JsonKeyListCustomTestDataElementIds, out _listCustomTestDataElementIds);
            r.GetListWithObjects<FeederAssociatedRequestHeaderFlyweight>(JsonKeyListRequestHeaders, out _listRequestHeaders);
            r.GetList(JsonKeyListSyntheticLocationGroupIds, out _listSyntheticLocationGroupIds);
            r.GetList(JsonKeyListProxyConfigIds, out _listProxyConfigIds);
            _lastHopProbeCount = r.GetByte(JsonKeyLastHopProbeCount);
            _pingsPerHop = r.GetByte(JsonKeyPingsPerHop);
            _maintenanceScheduleId = r.GetInt(JsonKeyMaintenanceScheduleId);
            _maxStepRuntimeSecOverride = r.GetShort("M");
            _miniHarGzip = r.GetBinary(JsonKeyMiniHarGzip);
            _pingAttempts = r.GetShortNullable(JsonKeyPingAttempts);
            _pingBufferSize = r.GetShortNullable(JsonKeyPingBufferSize);
            _pingOverride = r.GetString(JsonKeyPingOverride);
            PlaybackTime = r.GetByteNullable(JsonKeyPlaybackTime);
            _publicKeyThumbprint = r.GetBinary(JsonKeyPublicKeyThumbprint);
            _publishMessage = r.GetString(JsonKeyPublishMessage);
            _publishTopic = r.GetString(JsonKeyPublishTopic);
            _realUserUrl = r.GetString(JsonKeyRealUserUrl);
            _requestPostData = r.GetString(JsonKeyRequestPostData);
            _requestPostDataFormatType = (AvailableTextFormatType)r.GetByte("R");
            _roundRobinAmount = r.GetByte(JsonKeyRoundRobinAmount);
            _roundRobinType = (AvailableRoundRobinType)r.GetByte(JsonKeyRoundRobinType);
            _runMinuteBitFlags = r.GetLong(JsonKeyRunMinuteBitFlags);
            _selfZonePattern = r.GetString(JsonKeySelfZonePattern);
            _selfZoneRegexFlags = r.GetIntNullable("S");
            _startTime = r.GetDateTime(JsonKeyStartTime);
            _subscribeTopic = r.GetString(JsonKeySubscribeTopic);
            _testBitFlags = r.GetLong(JsonKeyTestBitFlags);
            _testScheduleId = r.GetInt(JsonKeyTestScheduleId);
            _testTypeId = r.GetByte(JsonKeyTestTypeId);
            // Unlike the other byte reads, this one passes 1 as the default, following the
            // summary's rule that a missing value falls back to the member's default.
            _testVersion = r.GetByte(JsonKeyTestVersion, 1);
            _thresholdForContinuousFailingHops = r.GetByte(JsonKeyThresholdForContinuousFailingHops);
            _url = r.GetString("U");
            _utilizeCustomTestDataSettingTypeId = r.GetByte(JsonKeyUtilizeCustomTestDataSettingTypeId);
            _utilizeAdvancedSettingTypeId = r.GetByte(JsonKeyUtilizeAdvancedSettingTypeId);
            _utilizeRequestSettingTypeId = r.GetByte(JsonKeyUtilizeRequestSettingTypeId);
            _utilizeScheduleSettingTypeId = r.GetByte(JsonKeyUtilizeScheduleSettingTypeId);
            // This value later decides which nested blocks WriteNoEndOfRecord emits, so a record
            // read with a low full version is written back in that older layout.
            _versionFull = r.GetByte(JsonKeyVersionFull);
            _waitForNoRequestOverride = r.GetShort(JsonKeyWaitForNoRequestOverride);
            _width = r.GetShort("W");

            r.GetStringList(JsonKeyListBulkUrls, out _listBulkUrls);

            // encrypted name?
            var encryptedUserName = r.GetBinary(JsonKeyAuthenticationEncryptedUserName);
            // Decryption uses the password key filled earlier in this method, so these steps must
            // stay after the main field reads.
            if (encryptedUserName != null)
            {
                _authenticationUserName = DecryptUserName(encryptedUserName, AuthenticationPasswordKey);
                // The flag records the form the name arrived in; the writer uses it to choose
                // between re-encrypting the name and writing it as plain text.
                _hasEncryptedUserName = true;
            }
            else
            {
                // unencrypted name, if it's there.
                _authenticationUserName = r.GetString(JsonKeyAuthenticationUserName);
                // With neither key present, the result depends on what GetString returns for a
                // missing key, and the flag is still false.
                _hasEncryptedUserName = false;
            }

            // Cleared first so that a missing key, a non-array value or a null array leaves no
            // entries from an earlier read of this instance.
            _dictionarySyntheticLocationIds = null;
            // Read from the raw dictionary instead of the typed wrapper because the map is stored
            // as a flat array, not as a typed field.
            if (reader.TryGetValue(JsonKeyDictionarySyntheticLocationIds, out var valueObject))
            {
                if (valueObject.IsArray) // wow, we're expecting an array, etc.
                {
                    var dictionaryArray = valueObject.ArrayObject;
                    if (dictionaryArray != null)
                    {
                        int i, iMax = dictionaryArray.Count;
                        _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
                        // The array alternates key and flag, so the step is 2: [5, true, 9, false]
                        // becomes {5: true, 9: false}. A repeated key keeps the flag from its last
                        // pair, because the indexer overwrites the entry.
                        for (i = 0; i < iMax; i += 2)
                        {
                            _dictionarySyntheticLocationIds[(short)dictionaryArray[i].IntegerObject] = dictionaryArray[i + 1].BooleanObject;
                        }
                    }
                }
            }

            r.GetList(JsonKeyListTargetedPopulationIds, out _listTargetedPopulationIds);

            // Runs last so that it sees every field already loaded from this record.
            UpdateIsBgpIPv6();
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The base record is always written; for Version above 3 nothing from this class
            // follows it.
            base.WriteNoEndOfRecord(writer);
            if (Version > 3)
            {
                return;
            }

            // The field is passed by ref, so the helper can change _versionFull before the version
            // checks below read it. The returned value is the format byte written first.
            var versionFull = BaseVersionedData.ValidateVersionForWriting(ref _versionFull, 41);
            writer.Write(versionFull);

            writer.Write(_testVersion);
            writer.Write(_testTypeId);
            BinaryFileUtility.WriteDateTime(writer, _startTime);
            BinaryFileUtility.WriteDateTime(writer, _endTime);
            BinaryFileUtility.WriteVarString2(writer, _url);
            BinaryFileUtility.WriteVarString2(writer, _realUserUrl);
            writer.Write(_httpMethodTypeId);
            BinaryFileUtility.WriteVarString2(writer, _requestPostData);
            writer.Write(_authenticationMethodTypeId);
            // Format 19 and later put a flag byte before the name, telling a reader whether an
            // encrypted blob or a plain string follows. Earlier formats always store the plain
            // name.
            if (_versionFull > 18)
            {
                writer.Write(_hasEncryptedUserName);
                if (_hasEncryptedUserName)
                {
                    // The name is encrypted again from its decrypted value on each write, using
                    // the same password key that Read used to decrypt it.
                    BinaryFileUtility.WriteVarBinary1(writer, EncryptUserName(AuthenticationUserName, AuthenticationPasswordKey, false, "test", Id));
                }
                else
                {
                    BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
                }
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
            }
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPassword);
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPasswordKey);
            writer.Write(_runMinuteBitFlags);
            writer.Write(_testScheduleId);
            writer.Write(_maintenanceScheduleId);
            writer.Write(_utilizeRequestSettingTypeId);
            writer.Write(_utilizeScheduleSettingTypeId);
            writer.Write(_roundRobinAmount);
            // Before format 11 the flags are written as an int; the cast keeps only the low 32
            // bits, so a flag at bit 40 is lost in those records.
            if (_versionFull > 10)
            {
                writer.Write(_testBitFlags);
            }
            else
            {
                writer.Write((int)_testBitFlags);
            }
            // Each nested block is written only when _versionFull exceeds its threshold, so a
            // record of format n holds every block up to n, in this order. For example,
            // _versionFull 10 writes up to width and height and skips the ping values, which need
            // more than 11.
            if (_versionFull > 1)
            {
                writer.Write(_ftpTestBitFlags);
                writer.Write(_ftpTestUploadFileSize);
                if (_versionFull > 2)
                {
                    writer.Write(_captureSnapshotFilmStripFreq);
                    if (_versionFull > 3)
                    {
                        BinaryFileUtility.WriteVarString1(writer, _pingOverride);
                        if (_versionFull > 4)
                        {
                            writer.Write(_crossLevelTestBitFlags);
                            if (_versionFull > 5)
                            {
                                writer.Write(_dnsQueryTypeId);
                                if (_versionFull > 6)
                                {
                                    writer.Write((byte)_roundRobinType);
                                    if (_versionFull > 7)
                                    {
                                        // The short user agent type is narrowed to one byte here,
                                        // so only its low 8 bits reach the record.
                                        writer.Write((byte)_emulatedPlusUserAgentType);
                                        BinaryFileUtility.WriteVarBinary4(writer, _miniHarGzip);
                                        if (_versionFull > 8)
                                        {
                                            writer.Write((byte)_requestPostDataFormatType);
                                            BinaryFileUtility.WriteVarString1(writer, _additionalConfigurationData);
                                            if (_versionFull > 9)
                                            {
                                                writer.Write(_width);
                                                writer.Write(_height);
                                                if (_versionFull > 11)
                                                {
                                                    // Nullable values go through WriteNullable, which
                                                    // lets the record carry a value that is absent.
                                                    BinaryFileUtility.WriteNullable(writer, _pingAttempts);
                                                    BinaryFileUtility.WriteNullable(writer, _pingBufferSize);
                                                    if (_versionFull > 13)
                                                    {
                                                        writer.Write(_waitForNoRequestOverride);
                                                        if (_versionFull > 14)
                                                        {
                                                            BinaryFileUtility.WriteVarBinary4(writer, _certificateData);
                                                            if (_versionFull > 15)
                                                            {
                                                                writer.Write(_maxStepRuntimeSecOverride);
                                                                if (_versionFull > 16)
                                                                {
                                                                    writer.Write((byte)_displayTestType);
                                                                    if (_versionFull > 17)
                                                                    {
                                                                        // The real-time post URL, template id, format and
                                                                        // attempt count appear together only in format 18
                                                                        // and later.
                                                                        BinaryFileUtility.WriteVarString2(writer, _apiPostUrlRealTime);
                                                                        BinaryFileUtility.WriteNullable(writer, _apiPushTemplateRealTimeId);
                                                                        writer.Write((byte)_apiPostUrlRealTimeFormatType);
                                                                        writer.Write(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert);
                                                                        if (_versionFull > 19)
                                                                        {
                                                                            BinaryFileUtility.WriteVarString2(writer, _selfZonePattern);
                                                                            writer.Write(_isSelfZonePatternInRegexFormat);
                                                                            BinaryFileUtility.WriteNullable(writer, _selfZoneRegexFlags);
                                                                            if (_versionFull > 20)
                                                                            {
                                                                                // Format 21 and later hold a single zero byte in
                                                                                // this position; no field is written into it.
                                                                                writer.Write((byte)0);
                                                                                if (_versionFull > 21)
                                                                                {
                                                                                    // The subscribe and publish topics and the publish
                                                                                    // message appear only from format 22.
                                                                                    BinaryFileUtility.WriteVarString1(writer, _subscribeTopic);
                                                                                    BinaryFileUtility.WriteVarString1(writer, _publishTopic);
                                                                                    BinaryFileUtility.WriteVarString2(writer, _publishMessage);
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
            // From here on the fields are written for every format, after whichever nested blocks
            // were included.
            BinaryFileUtility.WriteCollection1(writer, _listRequestHeaders);
            // Formats below 13 carry one extra zero byte at this point, so readers of those
            // formats stay aligned.
            if (_versionFull < 13)
            {
                writer.Write((byte)0);
            }
            // The local copy holds the full version, which selects the width of the location count
            // below.
            var versionFullLoc = _versionFull;
            int i = 0, wasCount;
            // The group count must fit in one byte, so it is capped at 255; with 300 group ids,
            // only the first 255 are written.
            int iMax = Math.Min(byte.MaxValue, CountSyntheticLocationGroupIds);
            writer.Write((byte)iMax);
            // The do-while runs only behind this check, so an empty list writes just the zero
            // count.
            if (i < iMax)
            {
                do
                {
                    writer.Write(_listSyntheticLocationGroupIds[i]);
                } while (++i < iMax);
            }
            // Format 13 and later write the location count as a short capped at 32767; earlier
            // formats use a byte capped at 255.
            if (versionFullLoc > 12)
            {
                wasCount = Math.Min(Int16.MaxValue, CountSyntheticLocationIds);
                writer.Write((short)wasCount);
            }
            else
            {
                wasCount = Math.Min(byte.MaxValue, CountSyntheticLocationIds);
                writer.Write((byte)wasCount);
            }
            var j = 0;
            // When the capped count is zero, only the count is written. Otherwise the keys go out
            // in ascending order, because the map is a SortedDictionary.
            if (j < wasCount)
            {
                // This loop runs over the dictionary and stops at wasCount, so no more than the
                // capped count of keys is written. Only the keys are written, and the
                // per-location flags are dropped from the binary record.
                foreach (var kvp in _dictionarySyntheticLocationIds)
                {
                    writer.Write(kvp.Key);
                    if (++j >= wasCount)
                    {
                        break;
                    }
                }
            }
            // The custom test data setting type is followed by the element ids, which use the same
            // byte-capped count and loop as the group ids.
            writer.Write(_utilizeCustomTestDataSettingTypeId);
            iMax = Math.Min(byte.MaxValue, CountCustomTestDataElementIds);
            writer.Write((byte)iMax);
            if (0 < iMax)
            {
                // i still holds the group count from the earlier loop, so it is reset before
                // indexing the element list.
                i = 0;
                do
                {
                    writer.Write(_listCustomTestDataElementIds[i]);
                } while (++i < iMax);
            }
        }
    }
}
