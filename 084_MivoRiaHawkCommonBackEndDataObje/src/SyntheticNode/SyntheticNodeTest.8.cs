/*
 * Fills a SyntheticNodeTest from a dictionary of JSON entries whose short keys come from
 * Constants. Read wraps the dictionary in a JsonDeserializer, lets the base class read first, then
 * copies scalar values, byte arrays, dictionaries and lists into this object's fields and
 * properties. The authentication user name is read in one of three shapes chosen by Version and
 * the has-encrypted flag. Nested lists and the bandwidth throttle settings are kept as raw
 * JsonObject values during the main pass and converted only at the end, each with Version passed
 * along.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Assert;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.CSharpExtensions;
using MivoRia.Common.Core.IO.ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Represents an synthetic node test
	/// </summary>
	[Serializable()]
	[CPDataContract(9)]
	[DataContract]
	public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
	{
	    /// <summary>
	    /// Overwrites this instance's state from the given entries; a missing key yields whatever
	    /// the deserializer's getter returns for it, except where a default argument is passed.
	    /// </summary>
	    public override void Read(IDictionary<string, JsonObject> reader)
	    {
	        var deserializer = new JsonDeserializer(reader);
	        // The base class reads the same dictionary before any field of this class is set.
	        base.Read(reader);
	        _actualRuntime = deserializer.GetDateTime(JsonKeyActualRuntime);
	        _actualRuntimeSpanOffset = deserializer.GetTimeSpan(JsonKeyActualRuntimeSpanOffset);
	        _additionalConfigurationData = deserializer.GetString(JsonKeyAdditionalConfigurationData);
	        _apiPostUrlRealTime = deserializer.GetString(JsonKeyApiPostUrlRealTime);
	        // A C# cast from byte to an enum does no range check, so a stored number with no
	        // matching member is kept as an unnamed enum value.
	        _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)deserializer.GetByte(JsonKeyApiPostUrlRealTimeFormatType);
	        _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = deserializer.GetByte(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert);
	        // The nullable byte is cast to a nullable enum, so a null from GetByteNullable stays
	        // null instead of becoming member zero.
	        _apiTransactionScriptType = (AvailableApiTransactionScriptType?)deserializer.GetByteNullable(JsonKeyApiTransactionScriptType);
	        _authenticationMethodTypeId = deserializer.GetByte(JsonKeyAuthenticationMethodTypeId);
	        _authenticationPassword = deserializer.GetBinary(JsonKeyAuthenticationPassword);
	        _authenticationPasswordKey = deserializer.GetBinary(JsonKeyAuthenticationPasswordKey);
	        // Only the raw object is taken here; it is turned into a
	        // FeederBandwidthThrottleSettings after the user name has been read.
	        JsonObject? jsonBandwidthThrottleSettings = deserializer.GetJsonObject(JsonKeyBandwidthThrottleSettings);
	        // DefaultCaptureSnapshotFilmStripFreq (5) is passed as the fallback, and the value
	        // goes through the property setter rather than straight into a field.
	        CaptureSnapshotFilmStripFreq = deserializer.GetShort(JsonKeyCaptureSnapshotFilmStripFreq, DefaultCaptureSnapshotFilmStripFreq);
	        CertificateData = deserializer.GetBinary(JsonKeyCertificateData);
	        _certificateThumbprint = deserializer.GetBinary(JsonKeyCertificateThumbprint);
	        ContinuousFrequencyMSec = deserializer.GetShort(JsonKeyContinuousFrequencyMSec);
	        CustomizedFormatData = deserializer.GetString(JsonKeyCustomizedFormatData);
	        _customizedFormatType = (AvailableApiPostFormatType)deserializer.GetByte(JsonKeyCustomizedFormatType);
	        // The four-argument overloads hand each dictionary back through an out parameter, so
	        // every call replaces the field outright.
	        deserializer.GetDictionaryWithObjects(JsonKeyDictionaryAuthenticationTokens, out _dictionaryAuthenticationTokens, null, true);
	        deserializer.GetDictionaryWithObjects(JsonKeyDictionaryAuthenticationUsernamePasswords, out _dictionaryAuthenticationUsernamePasswords, null, true);
	        deserializer.GetDictionary(JsonKeyDictionaryDivisionInsightIndicators, out _dictionaryDivisionInsightIndicators, null, true);
	        deserializer.GetDictionary(JsonKeyDictionaryDivisionInsightTracepoints, out _dictionaryDivisionInsightTracepoints, null, true);
	        deserializer.GetDictionaryWithObjects(JsonKeyDictionaryFileReferences, out _dictionaryFileReferences, null, true);
	        // File data is read with a shorter overload than the file references above it.
	        deserializer.GetDictionaryWithObjects(JsonKeyDictionaryFileData, out _dictionaryFileData, true);
	        // Division and parent division ids pass an explicit fallback of 0.
	        _divisionId = deserializer.GetInt(JsonKeyDivisionId, 0);
	        _divisionParentId = deserializer.GetLong(JsonKeyDivisionParentId, 0);
	        _divisionParentType = (AvailableObjectType)deserializer.GetByte(JsonKeyDivisionParentType);
	        _dnsQueryTypeId = deserializer.GetUShort(JsonKeyDnsQueryTypeId);
	        _emulatedPlusUserAgentType = (AvailableUserAgentType)deserializer.GetShort(JsonKeyEmulatedPlusUserAgentType);
	        _emulatedPlusUserAgentString = deserializer.GetString(JsonKeyEmulatedPlusUserAgentString);
	        _expectedRuntime = deserializer.GetDateTime(JsonKeyExpectedRuntime);
	        _ftpTestBitFlags = deserializer.GetInt(JsonKeyFtpTestBitFlags);
	        _ftpTestUploadFileSize = deserializer.GetInt(JsonKeyFtpTestUploadFileSize);
	        _groupNumber = deserializer.GetByte(JsonKeyGroupNumber);
	        // This flag must be read before the user name block below, which checks it.
	        _hasEncryptedUserName = deserializer.GetBool(JsonKeyHasEncryptedUserName);
	        // The literal "H" matches JsonKeyHeight; "U" and "W" below match JsonKeyUrl and
	        // JsonKeyWidth, so these must change together with those constants.
	        _height = deserializer.GetShort("H");
	        HttpSettingsId = deserializer.GetByte(JsonKeyHttpSettingsId);
	        _httpMethodTypeId = deserializer.GetByte(JsonKeyHttpMethodTypeId);
	        _instantaneousId = deserializer.GetLong(JsonKeyInstantaneousId);
	        _isSelfZonePatternInRegexFormat = deserializer.GetBool(JsonKeyIsSelfZonePatternInRegexFormat);
	        _isUsingCloudStorageOverride = deserializer.GetBool(JsonKeyIsUsingCloudStorageOverride);
	        // These list sections are parked as raw JsonObject values and converted together once
	        // the scalar fields are done.
	        JsonObject? jsonListAlertGroupItems = deserializer.GetJsonObject(JsonKeyListAlertGroupItems);
	        JsonObject? jsonListApiRealTimeSummaryRequestHeaders = deserializer.GetJsonObject(JsonKeyListApiRealTimeSummaryRequestHeaders);
	        JsonObject? jsonListApiRealTimeSummaryAlertGroupItems = deserializer.GetJsonObject(JsonKeyListApiRealTimeSummaryAlertGroupItems);
	        JsonObject? jsonListCustomTestDataElements = deserializer.GetJsonObject(JsonKeyListCustomTestDataElements);
	        // Node-to-node info, labels and proxy configs are read as lists in place, unlike the
	        // parked lists.
	        deserializer.GetListWithObjects(JsonKeyListNodeToNodeInfo, out _listNodeToNodeInfo, null, null, true);
	        JsonObject? jsonListRequestHeaders = deserializer.GetJsonObject(JsonKeyListRequestHeaders);
	        MaxDownloadBytes = deserializer.GetInt(JsonKeyMaxDownloadBytes);
	        MaxStepRuntimeSecOverride = deserializer.GetShort(JsonKeyMaxStepRuntimeSecOverride);
	        // The mini HAR log is read as a whole typed object through the generic getter.
	        _miniHarLog = deserializer.Get<MiniHarLog>(JsonKeyMiniHarLog);
	        _monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags);
	        _monitorVersion = deserializer.GetString(JsonKeyMonitorVersion);
	        _monitorVersionId = deserializer.GetIntNullable(JsonKeyMonitorVersionId);
	        _monitorVersionType = (AvailableApplicationVersionType?)deserializer.GetByteNullable(JsonKeyMonitorVersionType);
	        _pingAttempts = deserializer.GetShort(JsonKeyPingAttempts);
	        _pingBufferSize = deserializer.GetShort(JsonKeyPingBufferSize);
	        _pingOverride = deserializer.GetString(JsonKeyPingOverride);
	        _publicKeyThumbprint = deserializer.GetBinary(JsonKeyPublicKeyThumbprint);
	        PublishMessage = deserializer.GetString(JsonKeyPublishMessage);
	        PublishTopic = deserializer.GetString(JsonKeyPublishTopic);
	        _reportWindowTime = deserializer.GetDateTime(JsonKeyReportWindowTime);
	        _requestPostData = deserializer.GetString(JsonKeyRequestPostData);
	        _requestPostDataFormatType = (AvailableTextFormatType)deserializer.GetByte(JsonKeyRequestPostDataFormatType);
	        _runMinutesFrequency = deserializer.GetInt(JsonKeyRunMinutesFrequency);
	        _selfZonePattern = deserializer.GetString(JsonKeySelfZonePattern);
	        _selfZoneRegexFlags = deserializer.GetInt(JsonKeySelfZoneRegexFlags);
	        SubscribeTopic = deserializer.GetString(JsonKeySubscribeTopic);
	        _syntheticLocationId = deserializer.GetShort(JsonKeySyntheticLocationId);
	        _testBitFlags = deserializer.GetLong(JsonKeyTestBitFlags);
	        _testId = deserializer.GetLong(JsonKeyTestId);
	        _testName = deserializer.GetString(JsonKeyTestName);
	        TestTypeId = deserializer.GetByte(JsonKeyTestTypeId);
	        // A missing test version falls back to 1.
	        _testVersion = deserializer.GetByte(JsonKeyTestVersion, 1);
	        _url = deserializer.GetString("U");
	        _waitForNoRequestOverride = deserializer.GetShort(JsonKeyWaitForNoRequestOverride);
	        _width = deserializer.GetShort("W");
	        deserializer.GetListWithObjects(JsonKeyListLabels, out _listLabels, null, null, true);
	        deserializer.GetListWithObjects(JsonKeyListProxyConfigs, out _listProxyConfig, null, null, true);
	        DnsQueryAttempts = deserializer.GetByteNullable(JsonKeyDnsQueryAttempts);
	        DnsQueryTimeout = deserializer.GetShortNullable(JsonKeyDnsQueryTimeout);
	        _dscpValue = deserializer.GetByte(JsonKeyDscpValue);
	        _ecnValue = deserializer.GetByteNullable(JsonKeyEcnValue);
	        _lastHopProbeCount = deserializer.GetByte(JsonKeyLastHopProbeCount);
	        _pingsPerHop = deserializer.GetByte(JsonKeyPingsPerHop);
	        PlaybackTime = deserializer.GetByte(JsonKeyPlaybackTime);
	        _thresholdForContinuousFailingHops = deserializer.GetByte(JsonKeyThresholdForContinuousFailingHops);

            // Above version 37 the encrypted entry is tried first and decrypted with DecryptBytes;
            // if it is absent the plain string under the ordinary user name key is used, and both
            // cases go through the property setter.
            if (Version > 37)
			{
				byte[]? unencryptedUserNameCombo = deserializer.GetBinary(JsonKeyAuthenticationUserNameEncrypted);
				if (unencryptedUserNameCombo != null)
					AuthenticationUserName =  DecryptBytes(unencryptedUserNameCombo);
				else AuthenticationUserName = deserializer.GetString(JsonKeyAuthenticationUserName);
			}
			else if (_hasEncryptedUserName && Version > JsonSizeV5)
			{
				// In this branch the ordinary user name key holds binary data rather than text,
				// and the result goes directly into the field.
				byte[]? bytes = deserializer.GetBinary(JsonKeyAuthenticationUserName);
				_authenticationUserName = DecryptBytes(bytes);
			}
			else
			{
				// Covers version 5 and older, and any later version whose encrypted flag is false.
				_authenticationUserName = deserializer.GetString(JsonKeyAuthenticationUserName);
			}

			// Clearing first makes a section absent from this JSON end up null instead of keeping
			// what this instance held before the call.
			_listAlertGroupItems = null;
			_listApiRealTimeSummaryRequestHeaders = null;
			_listApiRealTimeSummaryAlertGroupItems = null;
			_listCustomTestDataElements = null;
			_listRequestHeaders = null;
			_bandwidthThrottleSettings = null;

			// Each present section is converted from its array with Version passed in, so the item
			// reader can apply version-specific rules.
			if (jsonListAlertGroupItems != null) _listAlertGroupItems = ListReadForSyntheticNodeTest<FeederAlertGroupItem>(jsonListAlertGroupItems.ArrayObject, Version);
			if (jsonListApiRealTimeSummaryRequestHeaders != null) _listApiRealTimeSummaryRequestHeaders = ListReadForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(jsonListApiRealTimeSummaryRequestHeaders.ArrayObject, Version);
			if (jsonListApiRealTimeSummaryAlertGroupItems != null) _listApiRealTimeSummaryAlertGroupItems = ListReadForSyntheticNodeTest<FeederAlertGroupItem>(jsonListApiRealTimeSummaryAlertGroupItems.ArrayObject, Version);
			if (jsonListCustomTestDataElements != null) _listCustomTestDataElements = ListReadForSyntheticNodeTest<FeederCustomTestDataElementFlyweight>(jsonListCustomTestDataElements.ArrayObject, Version);
			if (jsonListRequestHeaders != null) _listRequestHeaders = ListReadForSyntheticNodeTest<FeederAssociatedRequestHeaderFlyweight>(jsonListRequestHeaders.ArrayObject, Version);
			// The throttle settings are a single object, so the whole JsonObject is passed rather
			// than an array.
			if (jsonBandwidthThrottleSettings != null) _bandwidthThrottleSettings = ReadForSyntheticNodeTest<FeederBandwidthThrottleSettings>(jsonBandwidthThrottleSettings);
		}
	}
}
