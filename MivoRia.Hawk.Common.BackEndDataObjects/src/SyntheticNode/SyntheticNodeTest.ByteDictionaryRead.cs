/*
 * Fills a SyntheticNodeTest from a dictionary keyed by small byte numbers, one key per serialized
 * field. Read wraps the dictionary in a JsonByteDeserializer and assigns scalar, enum, binary,
 * dictionary and list fields directly by key. Nested arrays and the bandwidth throttle object are
 * first kept as raw JsonObject values. After the scalar fields, their target fields are cleared
 * and then rebuilt into feeder types using Version as the structure version. Near the end, the
 * authentication user name is taken from either a binary key or a plain string key.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>
        , IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition
        , IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader
        , IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary
        , IKey, IRandomize
    {

        /// <summary>
        /// Overwrites this instance's fields in place from the given key-to-value dictionary. Wire
        /// keys are fixed numbers, so each field must keep using the same key that the matching
        /// writer uses.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // All key lookups go through this deserializer, which converts each stored JsonObject
            // into the requested primitive type.
            JsonByteDeserializer jsonReader = new JsonByteDeserializer(reader);

            _actualRuntime = jsonReader.GetDateTime(1);
            _actualRuntimeSpanOffset = jsonReader.GetTimeSpan(2);
            _additionalConfigurationData = jsonReader.GetString(3);
            _apiPostUrlRealTime = jsonReader.GetString(4);
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)jsonReader.GetByte(5);
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = jsonReader.GetByte(6);
            // Key 71 is read twice. The nullable read decides whether the key holds a value, and
            // only then is the plain byte read and cast to the nullable enum; otherwise the field
            // stays null.
            _apiTransactionScriptType = jsonReader.GetByteNullable(71).HasValue
                    ? (AvailableApiTransactionScriptType?)jsonReader.GetByte(71)
                    : null;
            _authenticationMethodTypeId = jsonReader.GetByte(7);
            _authenticationPassword = jsonReader.GetBinary(8);
            _authenticationPasswordKey = jsonReader.GetBinary(9);
            // Kept as a raw object here and converted only at the end, once the structure version
            // is known.
            JsonObject bandwidthThrottleSettings = jsonReader.GetJsonObject(12);
            // The second argument supplies the fallback used for this key, here the class's
            // default film strip frequency.
            CaptureSnapshotFilmStripFreq = jsonReader.GetShort(13, DefaultCaptureSnapshotFilmStripFreq);
            CertificateData = jsonReader.GetBinary(14);
            _certificateThumbprint = jsonReader.GetBinary(69);
            ContinuousFrequencyMSec = jsonReader.GetShort(83);
            CustomizedFormatData = jsonReader.GetString(15);
            _customizedFormatType = (AvailableApiPostFormatType)jsonReader.GetByte(73);
            // These helpers assign their result through an out parameter rather than a return
            // value. Key 72 below uses a shorter overload without the null argument.
            jsonReader.GetDictionaryWithObjects(81, out _dictionaryAuthenticationTokens, null, true);
            jsonReader.GetDictionaryWithObjects(16, out _dictionaryAuthenticationUsernamePasswords, null, true);
            jsonReader.GetDictionary(17, out _dictionaryDivisionInsightIndicators, null, true);
            jsonReader.GetDictionary(18, out _dictionaryDivisionInsightTracepoints, null, true);
            jsonReader.GetDictionaryWithObjects(19, out _dictionaryFileReferences, null, true);
            jsonReader.GetDictionaryWithObjects(72, out _dictionaryFileData, true);
            _divisionId = jsonReader.GetInt(20);
            _divisionParentId = jsonReader.GetLong(21);
            _divisionParentType = (AvailableObjectType)jsonReader.GetByte(22);
            _dnsQueryTypeId = jsonReader.GetUShort(23);
            _emulatedPlusUserAgentType = (AvailableUserAgentType)jsonReader.GetShort(24);
            _emulatedPlusUserAgentString = jsonReader.GetString(65);
            _expectedRuntime = jsonReader.GetDateTime(25);
            _ftpTestBitFlags = jsonReader.GetInt(26);
            _ftpTestUploadFileSize = jsonReader.GetInt(27);
            _groupNumber = jsonReader.GetByte(28);
            _height = jsonReader.GetShort(29);
            HttpSettingsId = jsonReader.GetByte(82);
            _httpMethodTypeId = jsonReader.GetByte(30);
            _instantaneousId = jsonReader.GetLong(31);
            _isSelfZonePatternInRegexFormat = jsonReader.GetBool(33);
            _isUsingCloudStorageOverride = jsonReader.GetBool(34);
            // These four raw arrays, together with key 39, are converted into feeder lists after
            // all flat fields have been read.
            JsonObject alertGroupListArray = jsonReader.GetJsonObject(35);
            JsonObject listRequestHeadersForAPIPostResultsRealTime = jsonReader.GetJsonObject(36);
            JsonObject listAlertsForAPIPostResultsRealTime = jsonReader.GetJsonObject(37);
            JsonObject customTestDataElementArrayObject = jsonReader.GetJsonObject(38);
            jsonReader.GetListWithObjects(80, out _listNodeToNodeInfo, null, null, true);
            JsonObject listHeadersArray = jsonReader.GetJsonObject(39);
            MaxDownloadBytes = jsonReader.GetInt(40);
            MaxStepRuntimeSecOverride = jsonReader.GetShort(41);
            _miniHarLog = jsonReader.Get<MiniHarLog>(42);
            _monitorTypeBitFlags = jsonReader.GetLong(43);
            _monitorVersion = jsonReader.GetString(66);
            _monitorVersionId = jsonReader.GetIntNullable(68);
            // The same two-step nullable pattern as key 71: key 67 yields a version type only when
            // a value is present.
            _monitorVersionType = jsonReader.GetByteNullable(67).HasValue
                    ? (AvailableApplicationVersionType?)jsonReader.GetByte(67)
                    : null;
            _pingAttempts = jsonReader.GetShort(44);
            _pingBufferSize = jsonReader.GetShort(45);
            _pingOverride = jsonReader.GetString(46);
            _publicKeyThumbprint = jsonReader.GetBinary(70);
            PublishMessage = jsonReader.GetString(47);
            PublishTopic = jsonReader.GetString(48);
            _reportWindowTime = jsonReader.GetDateTime(49);
            _requestPostData = jsonReader.GetString(50);
            _requestPostDataFormatType = (AvailableTextFormatType)jsonReader.GetByte(51);
            _runMinutesFrequency = jsonReader.GetInt(52);
            _selfZonePattern = jsonReader.GetString(53);
            _selfZoneRegexFlags = jsonReader.GetInt(54);
            SubscribeTopic = jsonReader.GetString(55);
            _syntheticLocationId = jsonReader.GetShort(56);
            _testBitFlags = jsonReader.GetLong(57);
            _testId = jsonReader.GetLong(79);
            _testName = jsonReader.GetString(59);
            TestTypeId = jsonReader.GetByte(60);
            // Passes 1 as the fallback, so the test version is 1 when no other value is read for
            // key 61.
            _testVersion = jsonReader.GetByte(61, 1);
            _url = jsonReader.GetString(62);
            _waitForNoRequestOverride = jsonReader.GetShort(63);
            _width = jsonReader.GetShort(64);
            DnsQueryAttempts = jsonReader.GetByteNullable(85);
            DnsQueryTimeout = jsonReader.GetShortNullable(86);
            _dscpValue = jsonReader.GetByte(75);
            _ecnValue = jsonReader.GetByteNullable(84);
            _lastHopProbeCount = jsonReader.GetByte(76);
            _pingsPerHop = jsonReader.GetByte(77);
            PlaybackTime = jsonReader.GetByte(87);
            _thresholdForContinuousFailingHops = jsonReader.GetByte(78);
            jsonReader.GetListWithObjects(74, out _listLabels, null, null, true);
            jsonReader.GetListWithObjects(88, out _listProxyConfig, null, null, true);

            // Key 11 takes precedence over key 10. If both are stored, the binary value is passed
            // through DecryptBytes and the plain string at key 10 is ignored; if key 11 yields
            // null, the string at key 10 is used as is.
            byte[] authenticationUserNameBinary = jsonReader.GetBinary(11);
            if (authenticationUserNameBinary != null)
            {
                AuthenticationUserName = DecryptBytes(authenticationUserNameBinary);
            }
            else
            {
                AuthenticationUserName = jsonReader.GetString(10);
            }

            // Clearing these first means that on a reused instance, an absent array key leaves the
            // field null rather than keeping a list from an earlier read.
            _listAlertGroupItems = null;
            _listApiRealTimeSummaryRequestHeaders = null;
            _listApiRealTimeSummaryAlertGroupItems = null;
            _listCustomTestDataElements = null;
            _listRequestHeaders = null;
            _bandwidthThrottleSettings = null;

            // Captured once and passed to every list conversion below, so all nested items are
            // read against the same structure version.
            byte structureVersion = Version;

            if (alertGroupListArray != null)
            {
                // Each conversion runs only when its raw array was found, and it reads from the
                // object's ArrayObject. The two alert lists share FeederAlertGroupItem, and the
                // two header lists share FeederAssociatedRequestHeaderFlyweight.
                _listAlertGroupItems = ListReadByteDictionaryForSyntheticNodeTest<FeederAlertGroupItem>(alertGroupListArray.ArrayObject, structureVersion);
            }

            if (listRequestHeadersForAPIPostResultsRealTime != null)
            {
                _listApiRealTimeSummaryRequestHeaders = ListReadByteDictionaryForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(listRequestHeadersForAPIPostResultsRealTime.ArrayObject, structureVersion);
            }

            if (listAlertsForAPIPostResultsRealTime != null)
            {
                _listApiRealTimeSummaryAlertGroupItems = ListReadByteDictionaryForSyntheticNodeTest<FeederAlertGroupItem>(listAlertsForAPIPostResultsRealTime.ArrayObject, structureVersion);
            }

            if (customTestDataElementArrayObject != null)
            {
                _listCustomTestDataElements = ListReadByteDictionaryForSyntheticNodeTest<FeederCustomTestDataElementFlyweight>(customTestDataElementArrayObject.ArrayObject, structureVersion);
            }

            if (listHeadersArray != null)
            {
                _listRequestHeaders = ListReadByteDictionaryForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(listHeadersArray.ArrayObject, structureVersion);
            }

            if (bandwidthThrottleSettings != null)
            {
                // Unlike the lists, this key holds a single object, so it is converted with the
                // non-list reader and without the structure version.
                _bandwidthThrottleSettings = ReadByteDictionaryForSyntheticNodeTest<FeederBandwidthThrottleSettings>(bandwidthThrottleSettings);
            }
        }

    } // class SyntheticNodeTest
} // namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
