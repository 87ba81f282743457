/*
 * Converts a FeederTest between a dictionary of parsed JSON values and a versioned binary record.
 * Read lets the base class load its part first, then fills each field from its key. Along the way
 * it turns stored bytes back into enums, decrypts the user name when an encrypted form is present,
 * and rebuilds the synthetic location dictionary from a flat array before refreshing the BGP IPv6
 * state. WriteNoEndOfRecord appends this class's fields after the base class output in a fixed
 * order, and _versionFull decides which fields appear and how wide some of them are. Anything that
 * reads the binary record back has to follow the same order and the same version gates.
 */
using MivoRia.Common.Core.Environment;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IP;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.AddOns;
using MivoRia.Hawk.Common.Interfaces.DataObjects.CustomProperties;
using MivoRia.Hawk.Common.Interfaces.DataTables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest
    {
        /// <summary>
        /// Loads every field of this test from the parsed JSON members keyed by name, overwriting
        /// whatever the instance held before.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The deserializer wraps the same dictionary the base class receives, so both read
            // from one set of members.
            var jsonDeserializer = new JsonDeserializer(reader);

            // The base class fields are loaded before this class's own fields and before the
            // derived state computed at the end of the method.
            base.Read(reader);

            _additionalConfigurationData = jsonDeserializer.GetString(JsonKeyAdditionalConfigurationData);
            _apiPostUrlRealTime = jsonDeserializer.GetString(JsonKeyApiPostUrlRealTime);
            // Enum fields are stored as plain bytes and cast back directly, so any byte value
            // becomes an enum value, including one that matches no defined member.
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)jsonDeserializer.GetByte(JsonKeyApiPostUrlRealTimeFormatType);
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = jsonDeserializer.GetByte(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert);
            // Nullable getters keep an absent value distinct from zero for optional settings such
            // as this template id.
            _apiPushTemplateRealTimeId = jsonDeserializer.GetIntNullable(JsonKeyApiPushTemplateRealTimeId);
            _apiTransactionScriptType = (AvailableApiTransactionScriptType?)jsonDeserializer.GetByteNullable(JsonKeyApiTransactionScriptType);
            _applicationVersionId = jsonDeserializer.GetIntNullable(JsonKeyApplicationVersionId);
            _applicationVersionType = (AvailableApplicationVersionType?)jsonDeserializer.GetByteNullable(JsonKeyApplicationVersionType);
            _authenticationMethodTypeId = jsonDeserializer.GetByte(JsonKeyAuthenticationMethodTypeId);
            _authenticationPassword = jsonDeserializer.GetBinary(JsonKeyAuthenticationPassword);
            _authenticationPasswordKey = jsonDeserializer.GetBinary(JsonKeyAuthenticationPasswordKey);
            _captureSnapshotFilmStripFreq = jsonDeserializer.GetShort(JsonKeyCaptureSnapshotFilmStripFreq);
            // Some fields use short literal keys instead of named constants, and these keys must
            // match what the writer side of the JSON uses.
            _certificateData = jsonDeserializer.GetBinary("C");
            CertificateIsActive = jsonDeserializer.GetBool(JsonKeyCertificateIsActive);
            _certificateThumbprint = jsonDeserializer.GetBinary(JsonKeyCertificateThumbprint);
            _crossLevelTestBitFlags = jsonDeserializer.GetInt(JsonKeyCrossLevelTestBitFlags);
            ContinuousFrequencyMSec = jsonDeserializer.GetShortNullable(JsonKeyContinuousFrequencyMSec);
            DataWebhookPushApiEndpointId = jsonDeserializer.GetInt(JsonKeyDataWebhookPushApiEndpointId);
            _displayTestType = (AvailableDisplayTestType)jsonDeserializer.GetByte(JsonKeyDisplayTestType);
            DnsQueryAttempts = jsonDeserializer.GetByteNullable(JsonKeyDnsQueryAttempts);
            DnsQueryTimeout = jsonDeserializer.GetShortNullable(JsonKeyDnsQueryTimeout);
            _dnsQueryTypeId = jsonDeserializer.GetUShort(JsonKeyDnsQueryTypeId);
            _dscpValue = jsonDeserializer.GetByteNullable(JsonKeyDscpValue);
            _ecnValue = jsonDeserializer.GetByteNullable(JsonKeyEcnValue);
            _emulatedPlusUserAgentType = jsonDeserializer.GetShort(JsonKeyEmulatedPlusUserAgentType);
            _endTime = jsonDeserializer.GetDateTime(JsonKeyEndTime);
            _fileReferenceId = jsonDeserializer.GetIntNullable(JsonKeyFileReferenceId);
            _ftpTestBitFlags = jsonDeserializer.GetInt(JsonKeyFtpTestBitFlags);
            _ftpTestUploadFileSize = jsonDeserializer.GetInt("F");
            _height = jsonDeserializer.GetShort("H");
            _httpMethodTypeId = jsonDeserializer.GetByte(JsonKeyHttpMethodTypeId);
            HttpSettingsId = jsonDeserializer.GetByte(JsonKeyHttpSettings);
            _isSelfZonePatternInRegexFormat = jsonDeserializer.GetBool(JsonKeyIsSelfZonePatternInRegexFormat);
            // List fields are filled through out parameters, so each list field is replaced by
            // whatever the deserializer produces for its key.
            jsonDeserializer.GetList(JsonKeyListAuthenticationIds, out _listAuthenticationIds);
            jsonDeserializer.GetList(JsonKeyListCustomTestDataElementIds, out _listCustomTestDataElementIds);
            // Request headers are objects rather than plain values, so they go through the
            // object-aware list reader.
            jsonDeserializer.GetListWithObjects(JsonKeyListRequestHeaders, out _listRequestHeaders);
            jsonDeserializer.GetList(JsonKeyListSyntheticLocationGroupIds, out _listSyntheticLocationGroupIds);
            jsonDeserializer.GetList(JsonKeyListProxyConfigIds, out _listProxyConfigIds);
            _lastHopProbeCount = jsonDeserializer.GetByte(JsonKeyLastHopProbeCount);
            _pingsPerHop = jsonDeserializer.GetByte(JsonKeyPingsPerHop);
            _maintenanceScheduleId = jsonDeserializer.GetInt(JsonKeyMaintenanceScheduleId);
            _maxStepRuntimeSecOverride = jsonDeserializer.GetShort("M");
            _miniHarGzip = jsonDeserializer.GetBinary(JsonKeyMiniHarGzip);
            _pingAttempts = jsonDeserializer.GetShortNullable(JsonKeyPingAttempts);
            _pingBufferSize = jsonDeserializer.GetShortNullable(JsonKeyPingBufferSize);
            _pingOverride = jsonDeserializer.GetString(JsonKeyPingOverride);
            PlaybackTime = jsonDeserializer.GetByteNullable(JsonKeyPlaybackTime);
            _publicKeyThumbprint = jsonDeserializer.GetBinary(JsonKeyPublicKeyThumbprint);
            _publishMessage = jsonDeserializer.GetString(JsonKeyPublishMessage);
            _publishTopic = jsonDeserializer.GetString(JsonKeyPublishTopic);
            _realUserUrl = jsonDeserializer.GetString(JsonKeyRealUserUrl);
            _requestPostData = jsonDeserializer.GetString(JsonKeyRequestPostData);
            _requestPostDataFormatType = (AvailableTextFormatType)jsonDeserializer.GetByte("R");
            _roundRobinAmount = jsonDeserializer.GetByte(JsonKeyRoundRobinAmount);
            _roundRobinType = (AvailableRoundRobinType)jsonDeserializer.GetByte(JsonKeyRoundRobinType);
            _runMinuteBitFlags = jsonDeserializer.GetLong(JsonKeyRunMinuteBitFlags);
            _selfZonePattern = jsonDeserializer.GetString(JsonKeySelfZonePattern);
            _selfZoneRegexFlags = jsonDeserializer.GetIntNullable("S");
            _startTime = jsonDeserializer.GetDateTime(JsonKeyStartTime);
            _subscribeTopic = jsonDeserializer.GetString(JsonKeySubscribeTopic);
            _testBitFlags = jsonDeserializer.GetLong(JsonKeyTestBitFlags);
            _testScheduleId = jsonDeserializer.GetInt(JsonKeyTestScheduleId);
            _testTypeId = jsonDeserializer.GetByte(JsonKeyTestTypeId);
            // When the test version key is missing, the version defaults to 1 rather than 0.
            _testVersion = jsonDeserializer.GetByte(JsonKeyTestVersion, (byte)1);
            _thresholdForContinuousFailingHops = jsonDeserializer.GetByte(JsonKeyThresholdForContinuousFailingHops);
            _url = jsonDeserializer.GetString("U");
            _utilizeCustomTestDataSettingTypeId = jsonDeserializer.GetByte(JsonKeyUtilizeCustomTestDataSettingTypeId);
            _utilizeAdvancedSettingTypeId = jsonDeserializer.GetByte(JsonKeyUtilizeAdvancedSettingTypeId);
            _utilizeRequestSettingTypeId = jsonDeserializer.GetByte(JsonKeyUtilizeRequestSettingTypeId);
            _utilizeScheduleSettingTypeId = jsonDeserializer.GetByte(JsonKeyUtilizeScheduleSettingTypeId);
            _versionFull = jsonDeserializer.GetByte(JsonKeyVersionFull);
            _waitForNoRequestOverride = jsonDeserializer.GetShort(JsonKeyWaitForNoRequestOverride);
            _width = jsonDeserializer.GetShort("W");

            // Bulk URLs are read as a list of strings, unlike the id lists above.
            jsonDeserializer.GetStringList(JsonKeyListBulkUrls, out _listBulkUrls);

            // An encrypted user name takes precedence, and the plain-text key is read only when no
            // encrypted form is present.
            var encryptedUserName = jsonDeserializer.GetBinary(JsonKeyAuthenticationEncryptedUserName);
            if (encryptedUserName != null)
            {
                // The password key used here has already been deserialized earlier in this method.
                // The flag records which form was loaded, so the binary writer can later choose
                // between the encrypted and the plain layout.
                _authenticationUserName = DecryptUserName(encryptedUserName, AuthenticationPasswordKey);
                _hasEncryptedUserName = true;
            }
            else
            {
                // Without an encrypted form, the user name is taken as plain text and the flag is
                // cleared.
                _authenticationUserName = jsonDeserializer.GetString(JsonKeyAuthenticationUserName);
                _hasEncryptedUserName = false;
            }

            // The dictionary is reset first, so a missing key or a non-array value leaves it null
            // instead of keeping entries from an earlier load.
            _dictionarySyntheticLocationIds = null;
            if (reader.TryGetValue(JsonKeyDictionarySyntheticLocationIds, out var syntheticLocationIdsJson)
                && syntheticLocationIdsJson.IsArray)
            {
                var jsonArray = syntheticLocationIdsJson.ArrayObject;

                if (jsonArray is not null)
                {
                    var count = jsonArray.Count;

                    _dictionarySyntheticLocationIds = [];
                    // The array holds alternating key and value items. For example, [5, true, 9,
                    // false] becomes {5: true, 9: false}, with i stepping by two over the key
                    // positions.
                    for (int i = 0; i < count; i += 2)
                    {
                        // Keys are narrowed to short and set through the indexer, so a repeated
                        // key keeps the value of its last occurrence.
                        _dictionarySyntheticLocationIds[(short)jsonArray[i].IntegerObject] = jsonArray[i + 1].BooleanObject;
                    }
                }
            }
            jsonDeserializer.GetList(JsonKeyListTargetedPopulationIds, out _listTargetedPopulationIds);
            // Runs after all fields are set, so the derived BGP IPv6 state reflects the data just
            // loaded.
            UpdateIsBgpIPv6();
        }

        /// <summary>
        /// Appends this class's binary layout after the base record without writing an
        /// end-of-record marker. Every later field's position depends on the exact order below.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The base class data comes first, so a reader consumes it before reaching these
            // fields.
            base.WriteNoEndOfRecord(writer);
            // When Version is above 3, nothing of this class's own data follows the base output.
            if (Version is > 3) return;

            // _versionFull is passed by reference together with 41, so this call may adjust it
            // before the gates below read it. Its return value is the first byte written for this
            // class.
            writer.Write(ValidateVersionForWriting(ref _versionFull, 41));
            writer.Write(_testVersion);
            writer.Write(_testTypeId);
            BinaryFileUtility.WriteDateTime(writer, _startTime);
            BinaryFileUtility.WriteDateTime(writer, _endTime);
            BinaryFileUtility.WriteVarString2(writer, _url);
            BinaryFileUtility.WriteVarString2(writer, _realUserUrl);
            writer.Write(_httpMethodTypeId);
            BinaryFileUtility.WriteVarString2(writer, _requestPostData);
            writer.Write(_authenticationMethodTypeId);
            // From version 19 on, a bool flag tells the reader whether the user name that follows
            // is an encrypted binary or a one-byte-length string. Earlier versions always write
            // the plain string.
            if (_versionFull > 18)
            {
                writer.Write(_hasEncryptedUserName);
                // The encrypted form is produced again here from the current user name and
                // password key, together with the literal "test" and this test's Id.
                if (_hasEncryptedUserName)
                    BinaryFileUtility.WriteVarBinary1(writer, EncryptUserName(AuthenticationUserName, AuthenticationPasswordKey, false, "test", Id));
                else
                    BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
            }
            // Password and key are written as stored binary blobs, with no conversion applied.
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPassword);
            BinaryFileUtility.WriteVarBinary1(writer, _authenticationPasswordKey);
            writer.Write(_runMinuteBitFlags);
            writer.Write(_testScheduleId);
            writer.Write(_maintenanceScheduleId);
            writer.Write(_utilizeRequestSettingTypeId);
            writer.Write(_utilizeScheduleSettingTypeId);
            writer.Write(_roundRobinAmount);
            // Below version 11 the long test bit flags are written as an int, which drops the
            // upper 32 bits. For example, a flag in bit 40 is not kept in such a record.
            if (_versionFull > 10)
                writer.Write(_testBitFlags);
            else
                writer.Write((int)_testBitFlags);
            // Each nested level adds fields only when _versionFull exceeds its threshold, so a
            // record of version n contains exactly the fields of every level below n, in this
            // order.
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
                                        writer.Write((byte)_emulatedPlusUserAgentType);
                                        // The gzipped data uses a four-byte length prefix, while
                                        // most strings above use one- or two-byte prefixes.
                                        BinaryFileUtility.WriteVarBinary4(writer, _miniHarGzip);
                                        if (_versionFull > 8)
                                        {
                                            writer.Write((byte)_requestPostDataFormatType);
                                            BinaryFileUtility.WriteVarString1(writer, _additionalConfigurationData);
                                            if (_versionFull > 9)
                                            {
                                                writer.Write(_width);
                                                writer.Write(_height);
                                                // The chain jumps from 9 to 11 because version 11 is
                                                // used only for the width of the test bit flags
                                                // above.
                                                if (_versionFull > 11)
                                                {
                                                    // Nullable values go through WriteNullable, so the
                                                    // reader has to decode the matching nullable layout
                                                    // for these fields.
                                                    BinaryFileUtility.WriteNullable(writer, _pingAttempts);
                                                    BinaryFileUtility.WriteNullable(writer, _pingBufferSize);
                                                    // The chain skips 12 because version 13 changes only
                                                    // the synthetic location count and the trailing byte
                                                    // handled after this block.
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
                                                                        BinaryFileUtility.WriteVarString2(writer, _apiPostUrlRealTime);
                                                                        BinaryFileUtility.WriteNullable(writer, _apiPushTemplateRealTimeId);
                                                                        writer.Write((byte)_apiPostUrlRealTimeFormatType);
                                                                        writer.Write(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert);
                                                                        // The chain skips 18 because version 19 changes only
                                                                        // the user name layout written earlier.
                                                                        if (_versionFull > 19)
                                                                        {
                                                                            BinaryFileUtility.WriteVarString2(writer, _selfZonePattern);
                                                                            writer.Write(_isSelfZonePatternInRegexFormat);
                                                                            BinaryFileUtility.WriteNullable(writer, _selfZoneRegexFlags);
                                                                            if (_versionFull > 20)
                                                                            {
                                                                                // Version 21 and above carry a constant zero byte at
                                                                                // this position, and readers must skip it to stay
                                                                                // aligned.
                                                                                writer.Write((byte)0);
                                                                                if (_versionFull > 21)
                                                                                {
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
            // Request headers are written for every version, outside the version chain.
            BinaryFileUtility.WriteCollection1(writer, _listRequestHeaders);
            // Records below version 13 carry one extra zero byte after the headers.
            if (_versionFull < 13)
            {
                writer.Write((byte)0);
            }
            // At most 255 group ids are written because the count is a single byte. With 300 ids,
            // the count is 255 and only the first 255 entries follow it.
            int count = Math.Min(255, CountSyntheticLocationGroupIds);
            // i is declared here so the later loop over custom test data element ids can reuse it.
            int i = 0;
            writer.Write((byte)count);
            if (0 < count)
                for (; i < count; i++)
                {
                    writer.Write(_listSyntheticLocationGroupIds[i]);
                }
            // From version 13 the synthetic location count is a short, capped at 32767. Older
            // versions use a byte capped at 255.
            if (_versionFull > 12)
            {
                count = Math.Min(Math.Min(32767, CountSyntheticLocationIds), CountSyntheticLocationIds);
                writer.Write((short)count);
            }
            else
            {
                count = Math.Min(255, CountSyntheticLocationIds);
                writer.Write((byte)count);
            }
            if (0 < count)
            {
                // Only the dictionary keys are written. The bool values loaded from JSON are not
                // part of this binary layout.
                foreach (var kvp in _dictionarySyntheticLocationIds)
                {
                    writer.Write(kvp.Key);
                    // Writing stops once count keys are out. For example, with 300 entries and a
                    // version below 13, exactly 255 keys are written so that they match the byte
                    // count.
                    if (0 == --count)
                    {
                        break;
                    }
                }
            }
            // The setting type id precedes the custom test data element ids, and those ids are
            // capped at 255 and counted in one byte, in the same way as the group ids.
            writer.Write(_utilizeCustomTestDataSettingTypeId);
            count = Math.Min(255, CountCustomTestDataElementIds);
            writer.Write((byte)count);
            if (0 < count)
                for (i = 0; i < count; i++)
                {
                    writer.Write(_listCustomTestDataElementIds[i]);
                }
        }
    }
}
