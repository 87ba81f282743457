/*
 * Rebuilds a synthetic node test's state from a dictionary that maps byte field keys to JsonObject
 * values. The Read method wraps that dictionary in a JsonByteDeserializer and copies scalar,
 * string, binary, dictionary and some list fields straight into backing fields or properties. Five
 * nested arrays and the bandwidth throttle settings are first held as raw JsonObjects. After every
 * direct read is done, the six typed collections behind them are cleared and then rebuilt from
 * those held objects, with the array readers given the current Version value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.DataTypes;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Reflection;
using MivoRia.Common.Core.Utilities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Enumerations;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.Enumerations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A synthetic node test
    /// </summary>
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>,
        IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary
    {
        /// <summary>
        /// Each field is fetched by its byte key, and the keys are not read in numeric order. Some
        /// keys are literals and others are named constants such as JsonSizeV1. Both kinds must
        /// match the keys used when the dictionary was written, or the field reads the wrong entry.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            // These locals keep nested JSON unconverted until the end of the method, where it is
            // turned into typed objects.
            JsonObject arrayAlerts = null, arrayApiRealTimeSummaryRequestHeaders = null, arrayApiRealTimeSummaryAlerts = null, arrayCustom = null, arrayRequestHeaders = null, bandwidthThrottleSettings = null;
            
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
            
            // Where a second argument is passed, as here, at key 13 and at key 61, it is the
            // default value handed to the deserializer for that key.
            _actualRuntime = deserializer.GetDateTime(1, default);
            _actualRuntimeSpanOffset = deserializer.GetTimeSpan(2, default);
            _additionalConfigurationData = deserializer.GetString(3);
            _apiPostUrlRealTime = deserializer.GetString(4);

            // A cast from byte to enum does no range check, so any stored byte becomes an enum
            // value, even one with no defined name.
            _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)deserializer.GetByte(5);
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = deserializer.GetByte(6);

            // Casting the nullable byte to a nullable enum keeps an absent value as null rather
            // than turning it into zero.
            _apiTransactionScriptType = (AvailableApiTransactionScriptType?) deserializer.GetByteNullable(71);
            _authenticationMethodTypeId = deserializer.GetByte(7);
            // The password and its key are stored as raw bytes. Unlike the user name at the end of
            // the method, they are not decrypted here.
            _authenticationPassword = deserializer.GetBinary(8);
            _authenticationPasswordKey = deserializer.GetBinary(9);
            
            bandwidthThrottleSettings = deserializer.GetJsonObject(12);
            
            // This field is set through its property, not its backing field, and
            // DefaultCaptureSnapshotFilmStripFreq is passed as the default for key 13.
            CaptureSnapshotFilmStripFreq = deserializer.GetShort(13, DefaultCaptureSnapshotFilmStripFreq);
            
            CertificateData = deserializer.GetBinary(14);
            _certificateThumbprint = deserializer.GetBinary(69);
            
            ContinuousFrequencyMSec = deserializer.GetShort(83);
            
            CustomizedFormatData = deserializer.GetString(15);
            _customizedFormatType = (AvailableApiPostFormatType)deserializer.GetByte(73);

            // The out arguments write straight into the backing dictionaries. The WithObjects
            // variant is used for four of these and the plain variant for the two division insight
            // dictionaries.
            deserializer.GetDictionaryWithObjects(81, out _dictionaryAuthenticationTokens);
            deserializer.GetDictionaryWithObjects(16, out _dictionaryAuthenticationUsernamePasswords);
            deserializer.GetDictionary(17, out _dictionaryDivisionInsightIndicators);
            deserializer.GetDictionary(18, out _dictionaryDivisionInsightTracepoints);
            deserializer.GetDictionaryWithObjects(19, out _dictionaryFileReferences);
            deserializer.GetDictionaryWithObjects(72, out _dictionaryFileData);

            _divisionId = deserializer.GetInt(20);
            _divisionParentId = deserializer.GetLong(21);
            // From here on, several keys are named constants instead of literals. Any change to
            // those constants changes which stored entry each field reads.
            _divisionParentType = (AvailableObjectType)deserializer.GetByte(JsonSizeV1);
            _dnsQueryTypeId = deserializer.GetUShort(JsonSizeV2);
            _emulatedPlusUserAgentType = (AvailableUserAgentType)deserializer.GetShort(24);
            _emulatedPlusUserAgentString = deserializer.GetString(65);
            _expectedRuntime = deserializer.GetDateTime(JsonSizeV3);
            _ftpTestBitFlags = deserializer.GetInt(JsonSizeV4);
            _ftpTestUploadFileSize = deserializer.GetInt(JsonSizeV5);
            _groupNumber = deserializer.GetByte(JsonSizeV6);
            _height = deserializer.GetShort(29);
            HttpSettingsId = deserializer.GetByte(82);
            _httpMethodTypeId = deserializer.GetByte(30);
            _instantaneousId = deserializer.GetLong(31);
            _isSelfZonePatternInRegexFormat = deserializer.GetBool(33);
            _isUsingCloudStorageOverride = deserializer.GetBool(JsonSizeV7);
            
            // The four array objects read here are converted only at the end. The node-to-node
            // list at key 80 is instead read directly into its field.
            arrayAlerts = deserializer.GetJsonObject(35);
            arrayApiRealTimeSummaryRequestHeaders = deserializer.GetJsonObject(36);
            arrayApiRealTimeSummaryAlerts = deserializer.GetJsonObject(37);
            arrayCustom = deserializer.GetJsonObject(JsonSizeV10);
            // This list is filled in place through an out argument and is not rebuilt later.
            deserializer.GetListWithObjects(80, out _listNodeToNodeInfo);
            arrayRequestHeaders = deserializer.GetJsonObject(39);
            
            MaxDownloadBytes = deserializer.GetInt(40);
            MaxStepRuntimeSecOverride = deserializer.GetShort(41);
            
            _miniHarLog = deserializer.Get<MiniHarLog>(42);
            _monitorTypeBitFlags = deserializer.GetLong(JsonSizeV13);
            _monitorVersion = deserializer.GetString(66);
            _monitorVersionId = deserializer.GetIntNullable(68);
            _monitorVersionType = (AvailableApplicationVersionType?) deserializer.GetByteNullable(67);
            _pingAttempts = deserializer.GetShort(44);
            _pingBufferSize = deserializer.GetShort(45);
            _pingOverride = deserializer.GetString(46);
            _publicKeyThumbprint = deserializer.GetBinary(70);
            PublishMessage = deserializer.GetString(JsonSizeV14);
            PublishTopic = deserializer.GetString(JsonSizeV15);
            _reportWindowTime = deserializer.GetDateTime(JsonSizeV17);
            _requestPostData = deserializer.GetString(JsonSizeV18);
            _requestPostDataFormatType = (AvailableTextFormatType)deserializer.GetByte(JsonSizeV21);
            _runMinutesFrequency = deserializer.GetInt(JsonSizeV22);
            _selfZonePattern = deserializer.GetString(JsonSizeV28);
            _selfZoneRegexFlags = deserializer.GetInt(JsonSizeV29);
            SubscribeTopic = deserializer.GetString(55);
            _syntheticLocationId = deserializer.GetShort(56);
            _testBitFlags = deserializer.GetLong(JsonSizeV30);
            _testId = deserializer.GetLong(79);
            _testName = deserializer.GetString(59);
            TestTypeId = deserializer.GetByte(JsonSizeV31);
            // A default of 1 is passed for the test version.
            _testVersion = deserializer.GetByte(61, 1);
            _url = deserializer.GetString(62);
            _waitForNoRequestOverride = deserializer.GetShort(63);
            _width = deserializer.GetShort(64);

            // The DNS query settings and the ECN value are read as nullable, while the other hop
            // and probe settings here are plain bytes.
            DnsQueryAttempts = deserializer.GetByteNullable(85);
            DnsQueryTimeout = deserializer.GetShortNullable(86);
            _dscpValue = deserializer.GetByte(75);
            _ecnValue = deserializer.GetByteNullable(84);
            _lastHopProbeCount = deserializer.GetByte(76);
            _pingsPerHop = deserializer.GetByte(77);
            PlaybackTime = deserializer.GetByte(87);
            _thresholdForContinuousFailingHops = deserializer.GetByte(78);
            // Labels and proxy configuration are filled directly through out arguments, the same
            // way as the node-to-node list.
            deserializer.GetListWithObjects(74, out _listLabels);
            deserializer.GetListWithObjects(88, out _listProxyConfig);

            // The encrypted form at key 11 takes precedence: when it is present, it is decrypted
            // with a null second argument. The plain string at key 10 is read only when key 11
            // yields null.
            byte[] inBuf = deserializer.GetBinary(11);
            if (inBuf != null)
                AuthenticationUserName = DecryptBytes(inBuf, null);
            else
                AuthenticationUserName = deserializer.GetString(10);


            // All six derived collections are reset first. Without this, a second Read on the same
            // object could keep lists from the earlier read whenever a key is now absent.
            _listAlertGroupItems = null;
            _listApiRealTimeSummaryRequestHeaders = null;
            _listApiRealTimeSummaryAlertGroupItems = null;
            _listCustomTestDataElements = null;
            _listRequestHeaders = null;
            _bandwidthThrottleSettings = null;

            // Version is read once and passed to each array conversion below.
            byte version = Version;

            // Each held array's ArrayObject becomes a typed list. Both alert lists use
            // FeederAlertGroupItem, and both request-header lists use
            // FeederAssociatedRequestHeaderFlyweight.
            if (arrayAlerts != null)
                _listAlertGroupItems = ListReadByteDictionaryForSyntheticNodeTest<FeederAlertGroupItem>(arrayAlerts.ArrayObject, version);
            if (arrayApiRealTimeSummaryRequestHeaders != null)
                _listApiRealTimeSummaryRequestHeaders = ListReadByteDictionaryForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(arrayApiRealTimeSummaryRequestHeaders.ArrayObject, version);
            if (arrayApiRealTimeSummaryAlerts != null)
                _listApiRealTimeSummaryAlertGroupItems = ListReadByteDictionaryForSyntheticNodeTest<FeederAlertGroupItem>(arrayApiRealTimeSummaryAlerts.ArrayObject, version);
            if (arrayCustom != null)
                _listCustomTestDataElements = ListReadByteDictionaryForSyntheticNodeTest<FeederCustomTestDataElementFlyweight>(arrayCustom.ArrayObject, version);
            if (arrayRequestHeaders != null)
                _listRequestHeaders = ListReadByteDictionaryForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(arrayRequestHeaders.ArrayObject, version);
            // The throttle settings are converted as a single object, and unlike the lists they
            // are not given the version.
            if (bandwidthThrottleSettings != null)
                _bandwidthThrottleSettings = ReadByteDictionaryForSyntheticNodeTest<FeederBandwidthThrottleSettings>(bandwidthThrottleSettings);
        }
    }
}
