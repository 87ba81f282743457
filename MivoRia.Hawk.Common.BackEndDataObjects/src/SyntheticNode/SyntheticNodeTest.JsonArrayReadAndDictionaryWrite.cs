/*
 * Converts a synthetic node test between its stored JSON forms. Read accepts either a keyed
 * object, which it hands to the dictionary overload, or a positional array whose first element is
 * the format version. Array elements are consumed strictly in order through one running index, so
 * each field's position depends on every read before it and on the version gates. Fields added
 * after the first array layout are reset to defaults, then filled block by block until the stored
 * version stops the read. Write always emits the keyed form, and the base class adds its entries
 * to the same dictionary before this class's own keys are added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Text.Json;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
{
    /// <summary>
    /// Fills this instance from either stored shape. In the array path each element's index is
    /// implied by the number of earlier reads, so inserting or removing a read anywhere shifts
    /// every later field.
    /// </summary>
    public void Read(JsonObject reader)
    {
        // version 0: 'U' is for JsonKeyUrl
        // version 1: new json format since V0 is a dictionary/object.  Starting at 1 for new items
        if ( reader.IsDictionary )
        {
            // Keyed input is handled entirely by the dictionary overload, and none of the array
            // path below runs for it.
            Read( reader.DictionaryObject );
            // prior version doesn't contain any of the below, so we can leave him
            return;
        }

        // The array is validated against JsonSizeV1 before any element is indexed, and again
        // against JsonSize once the version has been taken from element 0.
        reader.ValidateArray(JsonSizeV1);

        IList<JsonObject>? v = reader.ArrayObject;

        int index = 0;
        // Element 0 is the format version. It is stored on the instance and copied to a local that
        // every later gate compares against.
        Version = (byte)v[index++].IntegerObject;
        byte version = Version;
        reader.ValidateArray(JsonSize);
        _testId = v[index++].IntegerObject;
        _testVersion = (byte)v[index++].IntegerObject;
        _groupNumber = (byte)v[index++].IntegerObject;
        // One element between the group number and the test bit flags is stepped over without
        // being read. Removing this skip would shift every later field by one.
        index++;
        _testBitFlags = v[index++].IntegerObject;
        _monitorTypeBitFlags = v[index++].IntegerObject;
        _syntheticLocationId = (short)v[index++].IntegerObject;
        _divisionId = (int)v[index++].IntegerObject;
        _instantaneousId = v[index++].IntegerObject;
        Url = v[index++].StringObject;
        RequestPostData = v[index++].StringObject;
        _reportWindowTime = v[index++].DateTimeObject;
        _httpMethodTypeId = (byte)v[index++].IntegerObject;
        _authenticationMethodTypeId = (byte)v[index++].IntegerObject;
        // The encrypted-user-name flag exists only in layouts newer than JsonSizeV5; older arrays
        // go straight to the user name. The decryption step repeats the version test, so a flag
        // left from earlier cannot trigger decryption on an old layout.
        if ( version > JsonSizeV5 )
        {
            _hasEncryptedUserName = v[index++].BooleanObject;
        }
        // The stored user name is held raw until the password and key elements have been consumed;
        // it is then either decrypted or used as it stands.
        string? shortAuthUserName = v[index++].StringObject;
        string? tempString = v[index++].StringObject;
        // Password and key are converted with StringUtility.ConvertHexStringToByteArray; a null or
        // empty string yields a null array rather than an empty one.
        _authenticationPassword = !String.IsNullOrEmpty(tempString) ? StringUtility.ConvertHexStringToByteArray(tempString) : null;
        tempString = v[index++].StringObject;
        _authenticationPasswordKey = !String.IsNullOrEmpty(tempString) ? StringUtility.ConvertHexStringToByteArray(tempString) : null;

        if ( version > JsonSizeV5 && _hasEncryptedUserName )
        {
            // An encrypted name is converted to bytes and passed to DecryptBytes; an empty stored
            // name passes null instead.
            _authenticationUserName = DecryptBytes(!String.IsNullOrEmpty(shortAuthUserName) ? StringUtility.ConvertHexStringToByteArray(shortAuthUserName) : null);
        }
        else
        {
            // Otherwise, including every layout up to JsonSizeV5, the stored string is used
            // unchanged.
            _authenticationUserName = shortAuthUserName;
        }

        // Four nested lists follow in fixed order, and each element is converted into the
        // referenced list field.
        JsonObject.ConvertJsonObjectToList(v[index++], ref _listTransactionSteps);
        JsonObject.ConvertJsonObjectToList(v[index++], ref _listAlertGroupItems);
        JsonObject.ConvertJsonObjectToList(v[index++], ref _listRequestHeaders);
        JsonObject.ConvertJsonObjectToList(v[index++], ref _listCustomTestDataElements);

        // new fields going forward
        _actualRuntime = DateTime.MinValue;
        // Every field introduced in later layouts is reset here, before the version gates, so an
        // early return leaves defaults rather than values from an earlier read into this instance.
        // _dscpValue starts at 255, which Write treats specially for older versions.
        _actualRuntimeSpanOffset = TimeSpan.Zero;
        _additionalConfigurationData = null;
        _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.Message;
        _apiPostUrlRealTime = null;
        _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;
        _captureSnapshotFilmStripFreq = (short)SnapshotFilmStripFreqLimits.DefaultInt;
        CertificateData = null;
        ContinuousFrequencyMSec = 0;
        _customizedFormatData = null;
        _customizedFormatType = AvailableApiPostFormatType.Message;
        _dictionaryDivisionInsightIndicators = null;
        _dictionaryDivisionInsightTracepoints = null;
        _dictionaryFileReferences = null;
        _divisionParentId = 0;
        _divisionParentType = AvailableObjectType.NotInSessionOrInvalid;
        _dnsQueryTypeId = 0;
        DnsQueryAttempts = null;
        DnsQueryTimeout = null;
        _dscpValue = 255;
        _ecnValue = null;
        _emulatedPlusUserAgentType = AvailableUserAgentType.NotInSessionOrInvalid;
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

        // Each gate below returns once the stored version has no further elements. Gaps between
        // thresholds mean some versions share a layout; for example, versions 8 and 9 both stop
        // after the HAR log element.
        if ( version <= 1 )
        {
            return;
        }
        // Set through the TestTypeId property, whereas the reset above assigned the field.
        TestTypeId = (byte)v[index++].IntegerObject;

        if ( version <= 2 )
        {
            return;
        }
        _ftpTestBitFlags = (int)v[index++].IntegerObject;
        FtpTestUploadFileSize = (int)v[index++].IntegerObject;

        if ( version <= 3 )
        {
            return;
        }
        CaptureSnapshotFilmStripFreq = (short)v[index++].IntegerObject;

        if ( version <= 4 )
        {
            return;
        }
        PingOverride = v[index++].StringObject;

        if ( version <= 5 )
        {
            return;
        }
        _dnsQueryTypeId = (ushort)v[index++].IntegerObject;

        if ( version <= 6 )
        {
            return;
        }
        // Enum values are stored as integers and cast back; a C# enum cast does not check the
        // range, so an unknown number becomes an unnamed enum value.
        _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)(int)v[index++].IntegerObject;
        ApiPostUrlRealTime = v[index++].StringObject;
        _divisionParentType = (AvailableObjectType)(int)v[index++].IntegerObject;
        _divisionParentId = v[index++].IntegerObject;
        TestName = v[index++].StringObject;
        JsonObject.ConvertJsonObjectToList(v[index++], ref _listApiRealTimeSummaryAlertGroupItems);

        if ( version <= 7 )
        {
            return;
        }
        _emulatedPlusUserAgentType = (AvailableUserAgentType)(int)v[index++].IntegerObject;
        // A null element means no HAR log was stored; otherwise the element is passed to
        // MiniHarLog.ReadCompressed.
        JsonObject fileReference = v[index++];
        if ( !fileReference.IsNull )
        {
            try
            {
                _miniHarLog = new MiniHarLog();
                _miniHarLog.ReadCompressed(fileReference);
            }
            catch ( Exception e )
            {
                if ( e != null )
                {
                    // A log that fails to load is dropped rather than kept half-filled, and
                    // reading of the later elements continues.
                    _miniHarLog = null;
                }
            }
        }

        if ( version <= 9 )
        {
            return;
        }
        _requestPostDataFormatType = (AvailableTextFormatType)(int)v[index++].IntegerObject;

        AdditionalConfigurationData = v[index++].StringObject;

        if ( version <= 10 )
        {
            return;
        }
        // Width and height are present only for versions 11 and 12 and above.
        _width = (short)v[index++].IntegerObject;
        _height = (short)v[index++].IntegerObject;

        if ( version <= 12 )
        {
            return;
        }
        // Versions above 12 add the actual runtime, its offset and the run frequency.
        _actualRuntime = v[index++].DateTimeObject;
        _actualRuntimeSpanOffset = v[index++].TimeSpanObject;
        _runMinutesFrequency = (int)v[index++].IntegerObject;
        if ( version <= 13 )
        {
            return;
        }
        fileReference = v[index++];
        // The insight indicators arrive as a JSON object mapping names to integers. A null or
        // empty object leaves the field null from the reset.
        IDictionary<string, JsonObject>? dictionaryDivisionInsightIndicators = fileReference.DictionaryObject;
        byte length;
        // The count is narrowed to a byte, which decides whether to build the dictionary and sets
        // its capacity at 1 + 2 × count; for example, 3 entries give capacity 7. Copying stops
        // once 255 entries are stored.
        if ( 0 < (length = (byte)(dictionaryDivisionInsightIndicators?.Count ?? 0)) )
        {
            _dictionaryDivisionInsightIndicators = new Dictionary<string, int>(1 + length * 2);
            foreach ( KeyValuePair<string, JsonObject> pair in dictionaryDivisionInsightIndicators )
            {
                // Keys are copied unchanged, and values are narrowed from the JSON integer to int.
                _dictionaryDivisionInsightIndicators[pair.Key] = (int)pair.Value.IntegerObject;
                if ( _dictionaryDivisionInsightIndicators.Count >= 255 )
                {
                    break;
                }
            }
        }

        fileReference = v[index++];
        IDictionary<string, JsonObject>? dictionaryDivisionInsightTracepoints = fileReference.DictionaryObject;
        // Tracepoints follow the same rules as the indicators: a null or empty object stays null,
        // capacity is 1 + 2 × count, and at most 255 entries are copied.
        if ( 0 < (length = (byte)(dictionaryDivisionInsightTracepoints?.Count ?? 0)) )
        {
            _dictionaryDivisionInsightTracepoints = new Dictionary<string, int>(1 + length * 2);
            foreach ( KeyValuePair<string, JsonObject> pair in dictionaryDivisionInsightTracepoints )
            {
                _dictionaryDivisionInsightTracepoints[pair.Key] = (int)pair.Value.IntegerObject;
                if ( _dictionaryDivisionInsightTracepoints.Count >= 255 )
                {
                    break;
                }
            }
        }
        // Ping attempts and buffer size belong to the same version-14 block as the two
        // dictionaries, so they are read after them.
        _pingAttempts = (short)v[index++].IntegerObject;
        _pingBufferSize = (short)v[index++].IntegerObject;

        if ( version <= 14 )
        {
            return;
        }
        // Expected runtime is present from version 15 onward; versions 15 and 16 share this
        // layout.
        _expectedRuntime = v[index++].DateTimeObject;
        if ( version <= 16 )
        {
            return;
        }
        _waitForNoRequestOverride = (short)v[index++].IntegerObject;
        if ( version <= 17 )
        {
            return;
        }
        fileReference = v[index++];
        // Certificate bytes are stored as Base64 text. Any other element type, or text that fails
        // to decode, leaves CertificateData null as set above, while the element is still
        // consumed.
        if ( fileReference.IsString )
        {
            try
            {
                CertificateData = Convert.FromBase64String(fileReference.StringObject);
            }
            catch ( Exception )
            {
            }
        }
        if ( version <= 20 )
        {
            return;
        }
        // Present from version 21 onward.
        MaxStepRuntimeSecOverride = (short)v[index++].IntegerObject;

        if ( version <= 21 )
        {
            return;
        }
        // File references arrive as a list and are re-keyed by ReferenceName; a later entry with
        // the same name replaces an earlier one.
        List<FeederFileReference>? list = null;
        JsonObject.ConvertJsonObjectToList(v[index++], ref list);
        if ( list is not null )
        {
            length = (byte)list.Count;
            _dictionaryFileReferences = new Dictionary<string, FeederFileReference>(1 + length * 2);
            for ( byte i = 0; i < length; ++i )
            {
                FeederFileReference r = list[i];
                _dictionaryFileReferences[r.ReferenceName] = r;
            }
        }

        // Later blocks are gated by the JsonSizeV2, JsonSizeV4 and JsonSizeV6 constants, and
        // finally by 29, in that order.
        if ( version <= JsonSizeV2 )
        {
            return;
        }
        ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = (byte)v[index++].IntegerObject;

        if ( version <= JsonSizeV4 )
        {
            return;
        }
        _customizedFormatData = v[index++].StringObject;

        if ( version <= JsonSizeV6 )
        {
            return;
        }
        _isUsingCloudStorageOverride = v[index++].BooleanObject;

        if ( version <= 29 )
        {
            return;
        }
        // The self-zone block, read only for versions above 29, is the last one in the array. The
        // pattern is set through its property.
        SelfZonePattern = v[index++].StringObject;
        _isSelfZonePatternInRegexFormat = v[index++].BooleanObject;
        _selfZoneRegexFlags = (int)v[index++].IntegerObject;
    }

    /// <summary>
    /// Writes every field under its key into the supplied dictionary. Version affects only the DSCP
    /// value and which user-name keys are written.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        var builder = new JsonSerializationBuilder(writer);

        byte version = Version;
        // Nested lists and the bandwidth settings are converted to JSON objects before any entry
        // is added.
        List<JsonObject> listAlertGroupItems = this.ListWriteForSyntheticNodeTest(_listAlertGroupItems);
        List<JsonObject> listRequestHeaders = this.ListWriteForSyntheticNodeTest(_listRequestHeaders);
        List<JsonObject> listCustomTestDataElements = this.ListWriteForSyntheticNodeTest(_listCustomTestDataElements);
        List<JsonObject> listApiRealTimeSummaryRequestHeaders = this.ListWriteForSyntheticNodeTest(_listApiRealTimeSummaryRequestHeaders);
        List<JsonObject> listApiRealTimeSummaryAlertGroupItems = this.ListWriteForSyntheticNodeTest(_listApiRealTimeSummaryAlertGroupItems);
        JsonObject bwthrottleobj = WriteForSyntheticNodeTest(_bandwidthThrottleSettings);
        // The base class writes its own entries into the same dictionary that the builder above
        // wraps, so both sets of entries end up together.
        base.Write(writer);

        // Entries use the JsonKey constants, except height, URL and width, which use the literal
        // keys "H", "U" and "W". Some calls pass a third argument as a default for that entry.
        // DSCP writes the stored value when the version is above JsonSizeV21 or the value is not
        // 255, and 0 otherwise; for example, an older-version record holding the reset value 255
        // writes 0, while one holding 10 writes 10.
        builder.AddEntry(JsonKeyActualRuntime, _actualRuntime)
            .AddEntry(JsonKeyActualRuntimeSpanOffset, _actualRuntimeSpanOffset)
            .AddEntry(JsonKeyAdditionalConfigurationData, _additionalConfigurationData)
            .AddEntry(JsonKeyApiPostUrlRealTime, _apiPostUrlRealTime)
            .AddEntry(JsonKeyApiPostUrlRealTimeFormatType, (long)_apiPostUrlRealTimeFormatType)
            .AddEntry(JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert, _apiPostUrlRealTimeNumOfAttemptsBeforeAlert)
            .AddEntry(JsonKeyApiTransactionScriptType, (long?)_apiTransactionScriptType)
            .AddEntry(JsonKeyAuthenticationMethodTypeId, _authenticationMethodTypeId)
            .AddEntry(JsonKeyAuthenticationPassword, _authenticationPassword)
            .AddEntry(JsonKeyAuthenticationPasswordKey, _authenticationPasswordKey)
            .AddEntry(JsonKeyBandwidthThrottleSettings, bwthrottleobj)
            .AddEntry(JsonKeyCaptureSnapshotFilmStripFreq, _captureSnapshotFilmStripFreq, DefaultCaptureSnapshotFilmStripFreq)
            .AddEntry(JsonKeyCertificateData, CertificateData)
            .AddEntry(JsonKeyCertificateThumbprint, _certificateThumbprint)
            .AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec)
            .AddEntry(JsonKeyCustomizedFormatData, _customizedFormatData)
            .AddEntry(JsonKeyCustomizedFormatType, (long)_customizedFormatType)
            .AddEntry(JsonKeyDictionaryAuthenticationTokens, _dictionaryAuthenticationTokens)
            .AddEntry(JsonKeyDictionaryAuthenticationUsernamePasswords, _dictionaryAuthenticationUsernamePasswords)
            .AddEntry(JsonKeyDictionaryDivisionInsightIndicators, _dictionaryDivisionInsightIndicators)
            .AddEntry(JsonKeyDictionaryDivisionInsightTracepoints, _dictionaryDivisionInsightTracepoints)
            .AddEntry(JsonKeyDictionaryFileReferences, _dictionaryFileReferences)
            .AddEntryAsList(JsonKeyDictionaryFileData, _dictionaryFileData)
            .AddEntry(JsonKeyDivisionId, _divisionId)
            .AddEntry(JsonKeyDivisionParentId, _divisionParentId)
            .AddEntry(JsonKeyDivisionParentType, (long)_divisionParentType)
            .AddEntry(JsonKeyDnsQueryTypeId, _dnsQueryTypeId)
            .AddEntry(JsonKeyEmulatedPlusUserAgentType, (long)_emulatedPlusUserAgentType)
            .AddEntry(JsonKeyEmulatedPlusUserAgentString, _emulatedPlusUserAgentString)
            .AddEntry(JsonKeyExpectedRuntime, _expectedRuntime)
            .AddEntry(JsonKeyFtpTestBitFlags, _ftpTestBitFlags)
            .AddEntry(JsonKeyFtpTestUploadFileSize, _ftpTestUploadFileSize)
            .AddEntry(JsonKeyGroupNumber, _groupNumber)
            .AddEntry(JsonKeyHasEncryptedUserName, _hasEncryptedUserName, false)
            .AddEntry("H", _height)
            .AddEntry(JsonKeyHttpSettingsId, HttpSettingsId)
            .AddEntry(JsonKeyHttpMethodTypeId, _httpMethodTypeId)
            .AddEntry(JsonKeyInstantaneousId, _instantaneousId)
            .AddEntry(JsonKeyIsSelfZonePatternInRegexFormat, _isSelfZonePatternInRegexFormat)
            .AddEntry(JsonKeyIsUsingCloudStorageOverride, _isUsingCloudStorageOverride, false)
            .AddEntry(JsonKeyListAlertGroupItems, listAlertGroupItems)
            .AddEntry(JsonKeyListApiRealTimeSummaryRequestHeaders, listApiRealTimeSummaryRequestHeaders)
            .AddEntry(JsonKeyListApiRealTimeSummaryAlertGroupItems, listApiRealTimeSummaryAlertGroupItems)
            .AddEntry(JsonKeyListCustomTestDataElements, listCustomTestDataElements)
            .AddEntry(JsonKeyListNodeToNodeInfo, _listNodeToNodeInfo)
            .AddEntry(JsonKeyListRequestHeaders, listRequestHeaders)
            .AddEntry(JsonKeyMaxDownloadBytes, MaxDownloadBytes)
            .AddEntry(JsonKeyMaxStepRuntimeSecOverride, _maxStepRuntimeSecOverride)
            .AddEntryJson(JsonKeyMiniHarLog, _miniHarLog)
            .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
            .AddEntry(JsonKeyMonitorVersion, _monitorVersion)
            .AddEntry(JsonKeyMonitorVersionId, _monitorVersionId)
            .AddEntry(JsonKeyMonitorVersionType, (long?)_monitorVersionType)
            .AddEntry(JsonKeyPingAttempts, _pingAttempts)
            .AddEntry(JsonKeyPingBufferSize, _pingBufferSize)
            .AddEntry(JsonKeyPingOverride, _pingOverride)
            .AddEntry(JsonKeyPublicKeyThumbprint, _publicKeyThumbprint)
            .AddEntry(JsonKeyPublishMessage, _publishMessage)
            .AddEntry(JsonKeyPublishTopic, _publishTopic)
            .AddEntry(JsonKeyReportWindowTime, _reportWindowTime)
            .AddEntry(JsonKeyRequestPostData, _requestPostData)
            .AddEntry(JsonKeyRequestPostDataFormatType, (long)_requestPostDataFormatType)
            .AddEntry(JsonKeyRunMinutesFrequency, _runMinutesFrequency)
            .AddEntry(JsonKeySelfZonePattern, _selfZonePattern)
            .AddEntry(JsonKeySelfZoneRegexFlags, _selfZoneRegexFlags)
            .AddEntry(JsonKeySubscribeTopic, _subscribeTopic)
            .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId)
            .AddEntry(JsonKeyTestBitFlags, _testBitFlags)
            .AddEntry(JsonKeyTestId, _testId)
            .AddEntry(JsonKeyTestName, _testName)
            .AddEntry(JsonKeyTestTypeId, _testTypeId)
            .AddEntry(JsonKeyTestVersion, _testVersion, (byte)1)
            .AddEntry("U", _url)
            .AddEntry(JsonKeyWaitForNoRequestOverride, _waitForNoRequestOverride)
            .AddEntry("W", _width)
            .AddEntry(JsonKeyListLabels, _listLabels)
            .AddEntry(JsonKeyDnsQueryAttempts, DnsQueryAttempts)
            .AddEntry(JsonKeyDnsQueryTimeout, DnsQueryTimeout)
            .AddEntry(JsonKeyDscpValue, version > JsonSizeV21 || _dscpValue != 255 ? _dscpValue : (byte)0)
            .AddEntry(JsonKeyEcnValue, _ecnValue)
            .AddEntry(JsonKeyLastHopProbeCount, _lastHopProbeCount)
            .AddEntry(JsonKeyPingsPerHop, _pingsPerHop)
            .AddEntry(JsonKeyPlaybackTime, PlaybackTime)
            .AddEntry(JsonKeyThresholdForContinuousFailingHops, _thresholdForContinuousFailingHops)
            .AddEntry(JsonKeyListProxyConfigs, _listProxyConfig);

        // An encrypted name is written only when the flag is set and the version is above
        // JsonSizeV5, the same condition Read uses to decrypt.
        if ( _hasEncryptedUserName && version > JsonSizeV5 )
        {
            // Versions up to 37 also get the encrypted value under the plain user-name key, so
            // both keys hold it, while newer versions write only the encrypted key.
            // EncryptUserName is called once for each key written.
            if ( version <= 37 )
            {
                builder.AddEntry(JsonKeyAuthenticationUserName, EncryptUserName());
            }
            builder.AddEntry(JsonKeyAuthenticationUserNameEncrypted, EncryptUserName());
        }
        else
        {
            // Otherwise the plain name goes under the plain key, and no encrypted key is written.
            builder.AddEntry(JsonKeyAuthenticationUserName, _authenticationUserName);
        }
    }
}
