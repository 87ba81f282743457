/*
 * Rebuilds a SyntheticNodeTest from a dictionary that maps JSON keys to JsonObject values. Read
 * first lets the base class consume its share of the same dictionary. It then copies each field
 * from its key, using a fixed default when the key is absent. Nested lists and the bandwidth
 * settings are first kept as raw JsonObject values and turned into typed objects only at the end,
 * once the data version is known. The authentication user name is taken from one of three sources,
 * chosen by that version and by the encrypted-name flag read earlier.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public partial class SyntheticNodeTest : MivoRia.Common.Core.IO.BaseVersionedData, 
		System.ICloneable, 
		System.IComparable<MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest>, 
		MivoRia.Common.Interfaces.Core.IDataValidator, 
		System.IEquatable<MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest>, 
		MivoRia.Hawk.Common.Interfaces.DataObjects.IInstantTestDefinition, 
		MivoRia.Common.Core.IO.IJsonReaderWriter, 
		MivoRia.Common.Core.IO.IJsonReader, 
		MivoRia.Common.Core.IO.IJsonWriter, 
		MivoRia.Hawk.Common.BackEndDataObjects.Common.IJsonRequestReader, 
		MivoRia.Common.Core.IO.IJsonReaderWriterByteDictionary, 
		MivoRia.Common.Core.IO.IJsonReaderByteDictionary, 
		MivoRia.Common.Core.IO.IJsonWriterByteDictionary, 
		MivoRia.Common.Interfaces.Core.IKey, 
		MivoRia.Common.Core.Randomize.IRandomize
	{
		/// <summary>
		/// Overwrites every field it handles, so reading into an existing instance replaces its
		/// values rather than merging with them. Scalar and enum fields fall back to zero, null or
		/// a named default when their key is missing. The dictionary and list fields further down
		/// are filled through out parameters instead of assignments.
		/// </summary>
		public override void Read(System.Collections.Generic.IDictionary<System.String,MivoRia.Common.Core.IO.JsonObject> reader)
		{
			// One deserializer wraps the whole dictionary, and every lookup below goes through it
			// after a cast to JsonDeserializerGeneric<String>, which exposes the typed getters
			// keyed by string.
			MivoRia.Common.Core.IO.JsonDeserializer deserializer = new MivoRia.Common.Core.IO.JsonDeserializer(reader);
			// The base read runs before any field is set here, on the same dictionary, so the
			// Version value tested further down is whatever the base read left in place.
			base.Read(reader);
			// A missing key yields default(DateTime), which is DateTime.MinValue, rather than
			// null; callers cannot tell "absent" apart from "min value" from this field alone.
			this._actualRuntime = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDateTime(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyActualRuntime, default(System.DateTime));
			this._actualRuntimeSpanOffset = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetTimeSpan(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyActualRuntimeSpanOffset, default(System.TimeSpan));
			this._additionalConfigurationData = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAdditionalConfigurationData, null);
			this._apiPostUrlRealTime = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyApiPostUrlRealTime, null);
			// The stored byte is cast straight to the enum with no range check. Any byte passes
			// through, so a stored 200 becomes (AvailableApiPostFormatType)200 even if no member
			// has that value; a missing key gives member 0.
			this._apiPostUrlRealTimeFormatType = (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiPostFormatType)((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyApiPostUrlRealTimeFormatType, (System.Byte)0);
			this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, (System.Byte)0);
			// Read as a nullable byte so that an absent key stays distinguishable from a stored 0.
			System.Nullable<System.Byte> scriptType = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByteNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyApiTransactionScriptType, default(System.Nullable<System.Byte>));
			// Maps the nullable byte to a nullable enum by hand. An absent key gives null, not
			// enum value 0; a stored 3 gives (AvailableApiTransactionScriptType)3. As above, no
			// range check is made on the number.
			this._apiTransactionScriptType = ((!scriptType.HasValue) ? default(System.Nullable<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiTransactionScriptType>) : new System.Nullable<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiTransactionScriptType>((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiTransactionScriptType)(int)scriptType.GetValueOrDefault()));
			this._authenticationMethodTypeId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationMethodTypeId, (System.Byte)0);
			// The password and its key are kept as raw byte arrays exactly as stored; nothing here
			// decrypts them, unlike the user name handled at the end.
			this._authenticationPassword = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationPassword, null);
			this._authenticationPasswordKey = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationPasswordKey, null);
			// Only the raw JsonObject is fetched now; the typed settings object is built from it
			// at the end of the method, after the nested lists.
			MivoRia.Common.Core.IO.JsonObject bandwidthThrottleSettingsObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyBandwidthThrottleSettings, null);
			// Assigned through the property, so any setter logic runs during the read. When the
			// key is missing, DefaultCaptureSnapshotFilmStripFreq is used instead of 0.
			this.CaptureSnapshotFilmStripFreq = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyCaptureSnapshotFilmStripFreq, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.DefaultCaptureSnapshotFilmStripFreq);
			this.CertificateData = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyCertificateData, null);
			this._certificateThumbprint = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyCertificateThumbprint, null);
			this.ContinuousFrequencyMSec = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyContinuousFrequencyMSec, (System.Int16)0);
			this.CustomizedFormatData = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyCustomizedFormatData, null);
			// Shares the AvailableApiPostFormatType enum with the real-time post format above and
			// is decoded the same way: an unchecked cast from a byte that defaults to 0. The
			// dictionary reads that follow each take their key and fill their field through an out
			// parameter.
			this._customizedFormatType = (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiPostFormatType)((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyCustomizedFormatType, (System.Byte)0);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionaryWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAuthentication>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryAuthenticationTokens, out this._dictionaryAuthenticationTokens, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionaryWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAuthentication>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryAuthenticationUsernamePasswords, out this._dictionaryAuthenticationUsernamePasswords, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionary<System.Int32>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryDivisionInsightIndicators, out this._dictionaryDivisionInsightIndicators, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionary<System.Int32>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryDivisionInsightTracepoints, out this._dictionaryDivisionInsightTracepoints, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionaryWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederFileReference>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryFileReferences, out this._dictionaryFileReferences, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDictionaryWithObjects<FileReferenceData>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDictionaryFileData, out this._dictionaryFileData);
			// Division id is read as an int while the parent id is read as a long; the two are
			// separate keys with separate widths.
			this._divisionId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDivisionId, 0);
			this._divisionParentId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetLong(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDivisionParentId, 0L);
			// The parent type is stored as a byte and cast to AvailableObjectType with no range
			// check.
			this._divisionParentType = (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableObjectType)((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDivisionParentType, (System.Byte)0);
			// Read as an unsigned 16-bit value, so stored values from 0 to 65535 fit without
			// wrapping.
			this._dnsQueryTypeId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetUShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDnsQueryTypeId, (System.UInt16)0);
			// This enum is stored as a signed short, not a byte, so a decoder for this key must
			// read two bytes' worth of range.
			this._emulatedPlusUserAgentType = (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableUserAgentType)((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyEmulatedPlusUserAgentType, (System.Int16)0);
			this._emulatedPlusUserAgentString = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyEmulatedPlusUserAgentString, null);
			this._expectedRuntime = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDateTime(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyExpectedRuntime, default(System.DateTime));
			this._ftpTestBitFlags = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyFtpTestBitFlags, 0);
			this._ftpTestUploadFileSize = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyFtpTestUploadFileSize, 0);
			this._groupNumber = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyGroupNumber, (System.Byte)0);
			// This flag must be read before the user-name branch at the end, because the middle
			// branch there depends on it.
			this._hasEncryptedUserName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBool(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyHasEncryptedUserName, defaultValue: false);
			// Height, width and URL are looked up under literal keys rather than named JsonKey
			// constants, so these literals have to match the keys the serialized data actually
			// uses.
			this._height = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort("H", (System.Int16)0);
			this.HttpSettingsId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyHttpSettingsId, (System.Byte)0);
			this._httpMethodTypeId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyHttpMethodTypeId, (System.Byte)0);
			this._instantaneousId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetLong(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyInstantaneousId, 0L);
			this._isSelfZonePatternInRegexFormat = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBool(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyIsSelfZonePatternInRegexFormat, defaultValue: false);
			this._isUsingCloudStorageOverride = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBool(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyIsUsingCloudStorageOverride, defaultValue: false);
			// The four list objects read here and the request headers read below stay raw until
			// the end of the method, where each is passed through ListReadForSyntheticNodeTest
			// together with the version.
			MivoRia.Common.Core.IO.JsonObject alertGroupItemsObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListAlertGroupItems, null);
			MivoRia.Common.Core.IO.JsonObject realTimeSummaryRequestHeadersObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListApiRealTimeSummaryRequestHeaders, null);
			MivoRia.Common.Core.IO.JsonObject realTimeSummaryAlertGroupItemsObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListApiRealTimeSummaryAlertGroupItems, null);
			MivoRia.Common.Core.IO.JsonObject customTestDataElementsObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListCustomTestDataElements, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetListWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.NodeToNodeInfo>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListNodeToNodeInfo, out this._listNodeToNodeInfo, null, null);
			// Read after the node-to-node list, which, unlike these lists, is materialized at once
			// through GetListWithObjects with no version involved.
			MivoRia.Common.Core.IO.JsonObject requestHeadersObject = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetJsonObject(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListRequestHeaders, null);
			this.MaxDownloadBytes = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMaxDownloadBytes, 0);
			this.MaxStepRuntimeSecOverride = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMaxStepRuntimeSecOverride, (System.Int16)0);
			// Uses the generic Get<T> to deserialize the whole MiniHarLog object in one call; a
			// missing key leaves the field null.
			this._miniHarLog = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).Get<MivoRia.Common.Core.Har.MiniHarLog>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMiniHarLog, null);
			this._monitorTypeBitFlags = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetLong(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMonitorTypeBitFlags, 0L);
			this._monitorVersion = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMonitorVersion, null);
			// A nullable int, so an absent id reads as null rather than 0.
			this._monitorVersionId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetIntNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMonitorVersionId, default(System.Nullable<System.Int32>));
			// Fetched as a nullable byte and mapped to a nullable enum on the next line, by the
			// same pattern as the script type above.
			System.Nullable<System.Byte> monitorVersionType = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByteNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyMonitorVersionType, default(System.Nullable<System.Byte>));
			// Absent gives null; a stored value n gives (AvailableApplicationVersionType)n without
			// a range check.
			this._monitorVersionType = ((!monitorVersionType.HasValue) ? default(System.Nullable<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApplicationVersionType>) : new System.Nullable<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApplicationVersionType>((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApplicationVersionType)(int)monitorVersionType.GetValueOrDefault()));
			this._pingAttempts = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPingAttempts, (System.Int16)0);
			this._pingBufferSize = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPingBufferSize, (System.Int16)0);
			this._pingOverride = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPingOverride, null);
			this._publicKeyThumbprint = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPublicKeyThumbprint, null);
			this.PublishMessage = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPublishMessage, null);
			this.PublishTopic = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPublishTopic, null);
			this._reportWindowTime = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetDateTime(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyReportWindowTime, default(System.DateTime));
			this._requestPostData = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyRequestPostData, null);
			this._requestPostDataFormatType = (MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTextFormatType)((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyRequestPostDataFormatType, (System.Byte)0);
			this._runMinutesFrequency = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyRunMinutesFrequency, 0);
			this._selfZonePattern = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeySelfZonePattern, null);
			this._selfZoneRegexFlags = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetInt(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeySelfZoneRegexFlags, 0);
			this.SubscribeTopic = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeySubscribeTopic, null);
			this._syntheticLocationId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeySyntheticLocationId, (System.Int16)0);
			this._testBitFlags = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetLong(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyTestBitFlags, 0L);
			this._testId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetLong(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyTestId, 0L);
			this._testName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyTestName, null);
			this.TestTypeId = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyTestTypeId, (System.Byte)0);
			// The only scalar here whose fallback is 1 rather than 0, so data without this key
			// reads as test version 1.
			this._testVersion = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyTestVersion, (System.Byte)1);
			// The URL string is also looked up under a literal key; a missing key leaves it null.
			this._url = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString("U", null);
			this._waitForNoRequestOverride = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyWaitForNoRequestOverride, (System.Int16)0);
			// Width pairs with the height read above; both fall back to 0 when absent.
			this._width = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShort("W", (System.Int16)0);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetListWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederLabel>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListLabels, out this._listLabels, null, null);
			((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetListWithObjects<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederProxyConfig>(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyListProxyConfigs, out this._listProxyConfig, null, null);
			// Assigned through properties as nullable values, so a missing attempts or timeout key
			// leaves null instead of 0.
			this.DnsQueryAttempts = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByteNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDnsQueryAttempts, default(System.Nullable<System.Byte>));
			this.DnsQueryTimeout = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetShortNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDnsQueryTimeout, default(System.Nullable<System.Int16>));
			this._dscpValue = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyDscpValue, (System.Byte)0);
			// Unlike the DSCP value just above, which defaults to 0, the ECN value is nullable and
			// stays null when absent.
			this._ecnValue = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByteNullable(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyEcnValue, default(System.Nullable<System.Byte>));
			this._lastHopProbeCount = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyLastHopProbeCount, (System.Byte)0);
			this._pingsPerHop = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPingsPerHop, (System.Byte)0);
			this.PlaybackTime = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyPlaybackTime, (System.Byte)0);
			this._thresholdForContinuousFailingHops = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetByte(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyThresholdForContinuousFailingHops, (System.Byte)0);
			// Version is captured once, after the base read, and is used both for the user-name
			// branch and when the nested lists are materialized.
			System.Byte version = this.Version;
			// Above version 37 the plain-versus-encrypted choice rests only on whether the
			// encrypted key is present; the _hasEncryptedUserName flag is not consulted in this
			// branch.
			if (version > 37)
			{
				// The encrypted form lives under its own key,
				// JsonKeyAuthenticationUserNameEncrypted, separate from the plain user-name key.
				byte[] encryptedUserName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationUserNameEncrypted, null);
				// If the encrypted bytes are absent, the code falls back to a plain string under
				// the ordinary key, so newer data may carry the name either way. For example, at
				// version 40 with no encrypted key, the plain string is used.
				if (encryptedUserName != null)
				{
					// This branch assigns through the AuthenticationUserName property, whereas the
					// two older branches below write the _authenticationUserName field directly.
					AuthenticationUserName = DecryptBytes(encryptedUserName, null);
				}
				else
				{
					// Reached only when the version is above 37 and no encrypted bytes were found.
					AuthenticationUserName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationUserName, null);
				}
			}
			else if (this._hasEncryptedUserName && version > MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonSizeV5)
			{
				// For older data with the flag set and a version above JsonSizeV5, the ordinary
				// user-name key holds binary rather than text, so it is read with GetBinary.
				byte[] legacyEncryptedUserName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetBinary(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationUserName, null);
				// The decrypted result becomes the user name.
				this._authenticationUserName = DecryptBytes(legacyEncryptedUserName, null);
			}
			else
			{
				// Covers every remaining case: the flag is false, or the version is not above
				// JsonSizeV5, and the key is read as a plain string.
				this._authenticationUserName = ((MivoRia.Common.Core.IO.JsonDeserializerGeneric<System.String>)deserializer).GetString(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest.JsonKeyAuthenticationUserName, null);
			}
			// The list and settings fields are cleared first so that, on a reused instance, a
			// missing key leaves null rather than the value from an earlier read.
			this._listAlertGroupItems = null;
			this._listApiRealTimeSummaryRequestHeaders = null;
			this._listApiRealTimeSummaryAlertGroupItems = null;
			this._listCustomTestDataElements = null;
			this._listRequestHeaders = null;
			this._bandwidthThrottleSettings = null;
			// Each nested list is built only when its raw object was present; ArrayObject supplies
			// the array elements, and the version lets the element reader handle older layouts.
			if (alertGroupItemsObject != null)
			{
				// Alert group items and real-time summary alert group items share the
				// FeederAlertGroupItem element type but come from different keys.
				this._listAlertGroupItems = this.ListReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem>(alertGroupItemsObject.ArrayObject, version);
			}
			if (realTimeSummaryRequestHeadersObject != null)
			{
				// Real-time summary request headers use the same flyweight type as the ordinary
				// request headers read below.
				this._listApiRealTimeSummaryRequestHeaders = this.ListReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAssociatedRequestHeaderFlyweight>(realTimeSummaryRequestHeadersObject.ArrayObject, version);
			}
			if (realTimeSummaryAlertGroupItemsObject != null)
			{
				this._listApiRealTimeSummaryAlertGroupItems = this.ListReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAlertGroupItem>(realTimeSummaryAlertGroupItemsObject.ArrayObject, version);
			}
			if (customTestDataElementsObject != null)
			{
				this._listCustomTestDataElements = this.ListReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederCustomTestDataElementFlyweight>(customTestDataElementsObject.ArrayObject, version);
			}
			// Request headers are the last of the version-aware lists.
			if (requestHeadersObject != null)
			{
				this._listRequestHeaders = this.ListReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederAssociatedRequestHeaderFlyweight>(requestHeadersObject.ArrayObject, version);
			}
			// Bandwidth settings are a single object, not a list, so no array is extracted.
			if (bandwidthThrottleSettingsObject != null)
			{
				// ReadForSyntheticNodeTest is called without the version, unlike the list reader
				// used above.
				this._bandwidthThrottleSettings = this.ReadForSyntheticNodeTest<MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederBandwidthThrottleSettings>(bandwidthThrottleSettingsObject);
			}
		}
	}
}
