/*
 * Rebuilds a FeederTest from its binary record format. ReadNoEndOfRecord lets the base class read
 * its part first, then, when the record's Version is 3 or less, reads a per-record _versionFull
 * byte that decides which fields follow. Fields added in later formats sit in nested blocks, one
 * level per version step, and keep preset defaults when the record predates them. Request headers,
 * synthetic location ids and custom test data elements follow the nested blocks. The read ends by
 * recomputing IsBgpTestIPv6 from the display test type and URL just read.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
    {
        /// <summary>
        /// Read the data file
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base fields must be consumed first, because the reads below continue from where
            // the base class leaves the stream.
            base.ReadNoEndOfRecord(reader);

            // For a Version above 3, this override reads nothing past the base record.
            if (Version <= 3)
            {
                // _versionFull is read before everything else because every later "_versionFull >
                // n" branch depends on it; _testVersion is a separate field and does not steer
                // parsing.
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

                // Holds the encrypted user name bytes until the password key has been read further
                // down, since decryption needs that key.
                byte[] aTempBytes = null;
                // Only records with _versionFull of 19 or more carry the encrypted-name flag;
                // older records always store the user name as plain text.
                if (_versionFull > 18)
                {
                    _hasEncryptedUserName = reader.ReadBoolean();

                    if (_hasEncryptedUserName)
                        BinaryFileUtility.ReadVarBinary1(reader, ref aTempBytes, true);
                    else
                        BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
                }
                else
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
                    _hasEncryptedUserName = false;
                }

                // Password and key come after the user name in the stream, so a user name
                // encrypted in a version 19+ record can only be decrypted after these two reads.
                BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPassword, true);
                BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPasswordKey, true);
                // Decryption runs only when the flag was set and bytes were read, which leaves the
                // plain-text name untouched in every other case.
                if (_hasEncryptedUserName && aTempBytes != null)
                    _authenticationUserName = DecryptUserName(aTempBytes, AuthenticationPasswordKey);
                // The reads from here to the bit flags follow the writer's fixed order, and a
                // single mismatched width shifts every later field.
                _runMinuteBitFlags = reader.ReadInt64();
                _testScheduleId = reader.ReadInt32();
                _maintenanceScheduleId = reader.ReadInt32();
                _utilizeRequestSettingTypeId = reader.ReadByte();
                _utilizeScheduleSettingTypeId = reader.ReadByte();
                _roundRobinAmount = reader.ReadByte();
                // Records at _versionFull 11 or higher store the flags as 64 bits; older ones
                // store 32 bits, which are widened to 64 bits without changing the value.
                if (_versionFull > 10)
                    _testBitFlags = reader.ReadInt64();
                else
                    _testBitFlags = reader.ReadInt32();

                //Set values to default case like in FeederTestFlyweightPlus
                _ftpTestBitFlags = 0;
                // Every field a shorter record omits is reset here before the version branches
                // run. Without this, an object reused for several reads would keep values from the
                // previous record; for example, a _versionFull 5 record would otherwise inherit an
                // old _miniHarGzip.
                _ftpTestUploadFileSize = 0;
                _captureSnapshotFilmStripFreq = 0;
                _pingOverride = null;
                _crossLevelTestBitFlags = 0;
                _dnsQueryTypeId = 0;
                _roundRobinType = AvailableRoundRobinType.BasicOnStartTime;
                _emulatedPlusUserAgentType = 0;
                _miniHarGzip = null;
                _requestPostDataFormatType = AvailableTextFormatType.Text;
                _additionalConfigurationData = null;
                _width = 0;
                _height = 0;
                _pingAttempts = null;
                _pingBufferSize = null;
                _waitForNoRequestOverride = 0;
                _certificateData = null;
                // The certificate flag is set through its property rather than a backing field.
                CertificateIsActive = false;
                _maxStepRuntimeSecOverride = 0;
                _displayTestType = AvailableDisplayTestType.HttpSingle;
                _apiPostUrlRealTime = null;
                _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.KeyValuePair;
                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;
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

                //Defined in FeederTest ONLY
                DataWebhookPushApiEndpointId = 0;

                // FeederTestFlyweightPlus
                if (_versionFull > 1)
                {
                    // Each nesting level reads only the fields added at that version step, so a
                    // record with _versionFull 9 stops after _additionalConfigurationData and
                    // keeps the defaults above for width, height and everything later.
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
                                        // The byte is cast straight to the enum without any range
                                        // check, so an unknown byte value becomes an unnamed enum
                                        // value.
                                        _roundRobinType = (AvailableRoundRobinType)reader.ReadByte();

                                        if (_versionFull > 7)
                                        {
                                            _emulatedPlusUserAgentType = reader.ReadByte();
                                            // The mini HAR blob uses the 4-size variant of the
                                            // binary helper, unlike the 1-size variant used for
                                            // the password fields, and each call has to match the
                                            // variant used when the record was written.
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
                                                        // Nullable reads restore null as well as a value, so
                                                        // a missing ping override stays distinct from zero.
                                                        BinaryFileUtility.ReadNullable(reader, out _pingAttempts);
                                                        BinaryFileUtility.ReadNullable(reader, out _pingBufferSize);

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
                                                                            // Version 18
                                                                            BinaryFileUtility.ReadVarString2(reader, ref _apiPostUrlRealTime);
                                                                            // The push template id is nullable, whereas the two
                                                                            // byte-sized settings after it always take a value.
                                                                            BinaryFileUtility.ReadNullable(reader, out _apiPushTemplateRealTimeId);
                                                                            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)reader.ReadByte();
                                                                            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = reader.ReadByte();

                                                                            if (_versionFull > 19)
                                                                            {
                                                                                //------------------------------
                                                                                // Version 20 stuff

                                                                                //----------------------------
                                                                                // self zone pattern info
                                                                                string selfZonePattern = null;
                                                                                BinaryFileUtility.ReadVarString2(reader, ref selfZonePattern);
                                                                                // The pattern is read into a local and then assigned
                                                                                // through the SelfZonePattern property rather than
                                                                                // the _selfZonePattern field.
                                                                                SelfZonePattern = selfZonePattern;
                                                                                _isSelfZonePatternInRegexFormat = reader.ReadBoolean();
                                                                                BinaryFileUtility.ReadNullable(reader, out _selfZoneRegexFlags);

                                                                                if (_versionFull > 20)
                                                                                {
                                                                                    //----------------------------
                                                                                    // move to FeederTest for authentications
                                                                                    List<FeederAuthentication> listAuthentications = null;
                                                                                    BinaryFileUtility.ReadList1(reader, ref listAuthentications);

                                                                                    if (_versionFull > 21)
                                                                                    {
                                                                                        //----------------------------
                                                                                        //MOVE to FeederTest for MQTT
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

                // Request headers are read for every _versionFull, after all of the
                // version-specific fields.
                BinaryFileUtility.ReadList1(reader, ref _listRequestHeaders);
                if (_versionFull < 13)
                {
                    // No longer used but just needed to read past these
                    reader.ReadByte();
                }

                // Synthetic Location Group Ids
                int numIds = reader.ReadByte();
                // The group id list is reused when it already exists: it is cleared rather than
                // replaced, so after a zero count it is empty if it existed before and stays null
                // if it did not.
                int i;
                if (_listSyntheticLocationGroupIds != null)
                    _listSyntheticLocationGroupIds.Clear();
                // The count is a single byte, so at most 255 group ids follow, each read as a
                // 32-bit integer.
                if (0 < numIds)
                {
                    if (_listSyntheticLocationGroupIds == null)
                        _listSyntheticLocationGroupIds = new List<int>(numIds);
                    for (i = 0; i < numIds; i++)
                        _listSyntheticLocationGroupIds.Add(reader.ReadInt32());
                }

                // Synthetic Location Ids
                if (_versionFull > 12)
                    numIds = reader.ReadInt16();
                else
                    numIds = reader.ReadByte();
                // Location ids use a 16-bit count from _versionFull 13 onwards and a byte count
                // before that.
                if (_dictionarySyntheticLocationIds != null)
                    _dictionarySyntheticLocationIds.Clear();
                // A negative 16-bit count fails this test, so no ids are read; for example, a
                // stored count of -1 yields an empty or null dictionary.
                if (0 < numIds)
                {
                    if (_dictionarySyntheticLocationIds == null)
                        _dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
                    // Ids are stored as dictionary keys mapped to true, so a repeated id collapses
                    // into one entry, and the keys come back in ascending order whatever order the
                    // stream holds them in.
                    for (i = 0; i < numIds; i++)
                        _dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
                }

                // Custom Test Data
                if (_listCustomTestDataElementIds != null)
                    _listCustomTestDataElementIds.Clear();
                // The custom data list is cleared before the setting byte and count are read. Like
                // the group id list, it stays null when the count is zero and no list existed.
                _utilizeCustomTestDataSettingTypeId = reader.ReadByte();
                numIds = reader.ReadByte();
                if (0 < numIds)
                {
                    if (_listCustomTestDataElementIds == null)
                        _listCustomTestDataElementIds = new List<int>(numIds);
                    for (i = 0; i < numIds; i++)
                        _listCustomTestDataElementIds.Add(reader.ReadInt32());
                }
                // This runs last because it needs both _displayTestType and _url; for records
                // older than _versionFull 17 the display type is the HttpSingle default, so the
                // flag ends up false.
                UpdateIsBgpIPv6();
            }

        }

        /// <summary>
        /// Derives IsBgpTestIPv6 from the current _url and _displayTestType, and only reads those
        /// fields, so it can be called again after either of them changes.
        /// </summary>
        public void UpdateIsBgpIPv6()
        {
             // Resetting first means any path that does not reach a successful parse leaves the
             // flag false.
             IsBgpTestIPv6 = false;
             // Only BGP hijack detection tests are examined, and only when a URL is present.
             if (_displayTestType == AvailableDisplayTestType.BgpHijackDetection && !string.IsNullOrEmpty(_url))
            {
                // The URL may hold a prefix in CIDR form, and only the text before the first '/'
                // is the address.
                int prefixIndex = _url.IndexOf('/');
                string ip = prefixIndex > 0 ? _url.Substring(0, prefixIndex) : _url;
                if (IPAddressStruct.TryParse(ip, out var ipAddressStruct))
                    IsBgpTestIPv6 = !ipAddressStruct.IsIPv4;
            }
         }
    }
}
