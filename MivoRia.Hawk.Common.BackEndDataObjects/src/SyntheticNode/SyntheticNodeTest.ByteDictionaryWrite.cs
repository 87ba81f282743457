/*
 * Flattens a synthetic node test into a dictionary keyed by small byte codes, one code per field,
 * for the byte-dictionary JSON writer. Write wraps the caller's dictionary in a
 * JsonSerializationByteBuilder. It first turns the nested lists and the bandwidth throttle
 * settings into JsonObject values, then adds every scalar, enum, collection and nested object
 * through one fluent AddEntry chain. Two fields depend on state: the DSCP value, which depends on
 * the negotiated Version, and the user name, which goes under one of two keys depending on whether
 * it is encrypted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ICloneable = System.ICloneable;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator,
        IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter,
        IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary,
        IKey, IRandomize
    {
        #region IJsonWriterByteDictionary Methods

        /// <summary>
        /// Implementations should serialize each property associated with this class to a dictionary of byte to JsonObject entries.
        /// The byte is akin to the expected field name in the serialized JSON document, while JsonObject represents various
        /// types of serialized JSON, such as nested objects, lists, or simple types.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            // The builder writes into the caller's dictionary, so each entry added below lands in
            // that dictionary.
            JsonSerializationByteBuilder builder = new(writer);

            // Version is read once into a local, and only the DSCP entry further down uses it.
            byte version = Version;

            // Each nested item list is converted to a list of JsonObject before the chain starts,
            // because the chain below passes these converted lists, cast to ICollection, rather
            // than the raw item lists.
            List<JsonObject> listAlertGroupItems = ListWriteByteDictionaryForSyntheticNodeTest(_listAlertGroupItems);

            // Converts the request headers with the same helper as the alert group items; the
            // result is written under key 39.
            List<JsonObject> listRequestHeaders = ListWriteByteDictionaryForSyntheticNodeTest(_listRequestHeaders);

            // Written under key 38.
            List<JsonObject> listCustomTestDataElements =
                ListWriteByteDictionaryForSyntheticNodeTest(_listCustomTestDataElements);

            // Converts the real-time summary request headers, written under key 36, separately
            // from the plain request headers under key 39.
            List<JsonObject> listApiRealTimeSummaryRequestHeaders =
                ListWriteByteDictionaryForSyntheticNodeTest(_listApiRealTimeSummaryRequestHeaders);

            // Written under key 37.
            List<JsonObject> listApiRealTimeSummaryAlertGroupItems =
                ListWriteByteDictionaryForSyntheticNodeTest(_listApiRealTimeSummaryAlertGroupItems);

            // This is a single nested object rather than a list, so it uses the non-list helper;
            // the result goes in under key 12.
            JsonObject bandwidthThrottleSettings =
                WriteByteDictionaryForSyntheticNodeTest(_bandwidthThrottleSettings);

            // Keys follow no numeric order, and both 79 and 58 carry _testId. Each call pairs a
            // key with a value and a comparison value of the same type. Enums are cast to long, or
            // to long? when nullable, and dictionaries and lists are cast to ICollection to select
            // that overload. _miniHarLog is cast to IJsonWriterByteDictionary to select the
            // nested-writer overload. Key 72 uses AddEntryAsList for the file data dictionary. For
            // key 75, when Version is above JsonSizeV21 _dscpValue is written unchanged; otherwise
            // a stored 255 is written as 0 and any other value, such as 46, stays 46.
            builder
                .AddEntry(1, _actualRuntime, default(DateTime))
                .AddEntry(2, _actualRuntimeSpanOffset, default(TimeSpan))
                .AddEntry(3, _additionalConfigurationData, null)
                .AddEntry(4, _apiPostUrlRealTime, null)
                .AddEntry(5, (long)_apiPostUrlRealTimeFormatType, 0L)
                .AddEntry(6,
                    _apiPostUrlRealTimeNumOfAttemptsBeforeAlert, (byte)0)
                .AddEntry(71,
                    (long?)_apiTransactionScriptType, null)
                .AddEntry(7, _authenticationMethodTypeId, (byte)0)
                .AddEntry(8, _authenticationPassword, null)
                .AddEntry(9, _authenticationPasswordKey, null)
                .AddEntry(12, bandwidthThrottleSettings,
                    null)
                .AddEntry(13, _captureSnapshotFilmStripFreq,
                    DefaultCaptureSnapshotFilmStripFreq)
                .AddEntry(14, CertificateData, null)
                .AddEntry(69, _certificateThumbprint, null)
                .AddEntry(15, _customizedFormatData, null)
                .AddEntry(73,
                    (long)_customizedFormatType, 0L)
                .AddEntry(83, ContinuousFrequencyMSec, (short)0)
                .AddEntry(81, (ICollection)_dictionaryAuthenticationTokens, null)
                .AddEntry(16,
                    (ICollection)_dictionaryAuthenticationUsernamePasswords,
                    null)
                .AddEntry(17, (ICollection)_dictionaryDivisionInsightIndicators,
                    null)
                .AddEntry(18, (ICollection)_dictionaryDivisionInsightTracepoints,
                    null)
                .AddEntry(19, (ICollection)_dictionaryFileReferences, null)
                .AddEntryAsList(72, _dictionaryFileData, null)
                .AddEntry(20, _divisionId, 0)
                .AddEntry(21, _divisionParentId, 0L)
                .AddEntry(22, (long)_divisionParentType, 0L)
                .AddEntry(23, _dnsQueryTypeId, (ushort)0)
                .AddEntry(24, (long)_emulatedPlusUserAgentType, 0L)
                .AddEntry(65, _emulatedPlusUserAgentString, null)
                .AddEntry(25, _expectedRuntime, default(DateTime))
                .AddEntry(26, _ftpTestBitFlags, 0)
                .AddEntry(27, _ftpTestUploadFileSize, 0)
                .AddEntry(28, _groupNumber, (byte)0)
                .AddEntry(29, _height, (short)0)
                .AddEntry(82, HttpSettingsId, (byte)0)
                .AddEntry(30, _httpMethodTypeId, (byte)0)
                .AddEntry(31, _instantaneousId, 0L)
                .AddEntry(33, _isSelfZonePatternInRegexFormat, false)
                .AddEntry(34, _isUsingCloudStorageOverride, false)
                .AddEntry(35, (ICollection)listAlertGroupItems, null)
                .AddEntry(36,
                    (ICollection)listApiRealTimeSummaryRequestHeaders, null)
                .AddEntry(37,
                    (ICollection)listApiRealTimeSummaryAlertGroupItems, null)
                .AddEntry(38, (ICollection)listCustomTestDataElements, null)
                .AddEntry(80, (ICollection)_listNodeToNodeInfo, null)
                .AddEntry(39, (ICollection)listRequestHeaders, null)
                .AddEntry(40, MaxDownloadBytes, 0)
                .AddEntry(41, _maxStepRuntimeSecOverride, (short)0)
                .AddEntry(42, (IJsonWriterByteDictionary)_miniHarLog, null)
                .AddEntry(43, _monitorTypeBitFlags, 0L)
                .AddEntry(66, _monitorVersion, null)
                .AddEntry(68, _monitorVersionId, null)
                .AddEntry(67, (long?)_monitorVersionType, null)
                .AddEntry(44, _pingAttempts, (short)0)
                .AddEntry(45, _pingBufferSize, (short)0)
                .AddEntry(46, _pingOverride, null)
                .AddEntry(70, _publicKeyThumbprint, null)
                .AddEntry(47, _publishMessage, null)
                .AddEntry(48, _publishTopic, null)
                .AddEntry(49, _reportWindowTime, default(DateTime))
                .AddEntry(50, _requestPostData, null)
                .AddEntry(51,
                    (long)_requestPostDataFormatType, 0L)
                .AddEntry(52, _runMinutesFrequency, 0)
                .AddEntry(53, _selfZonePattern, null)
                .AddEntry(54, _selfZoneRegexFlags, 0)
                .AddEntry(55, _subscribeTopic, null)
                .AddEntry(56, _syntheticLocationId, (short)0)
                .AddEntry(57, _testBitFlags, 0L)
                .AddEntry(79, _testId, 0L)
                .AddEntry(58, _testId, 0L)
                .AddEntry(59, _testName, null)
                .AddEntry(60, _testTypeId, (byte)0)
                .AddEntry(61, _testVersion, (byte)1)
                .AddEntry(62, _url, null)
                .AddEntry(63, _waitForNoRequestOverride, (short)0)
                .AddEntry(64, _width, (short)0)
                .AddEntry(74, (ICollection)_listLabels, null)
                .AddEntry(88, (ICollection)_listProxyConfig, null)
                .AddEntry(85, DnsQueryAttempts, null)
                .AddEntry(86, DnsQueryTimeout, null)
                //Added storage of 0 for DscpValue when v22 <, so that we don't store -1 be default in client when version negotiation results in v21 or lower
                .AddEntry(75,
                    version > JsonSizeV21
                    ? _dscpValue
                    : _dscpValue == 255 ? (byte)0 : _dscpValue, (byte)0)
                .AddEntry(84, _ecnValue, null)
                .AddEntry(76, _lastHopProbeCount, (byte)0)
                .AddEntry(77, _pingsPerHop, (byte)0)
                .AddEntry(87, PlaybackTime, (byte)0)
                .AddEntry(78, _thresholdForContinuousFailingHops, (byte)0);

            // The user name is written under exactly one of two keys, chosen by this flag, so keys
            // 10 and 11 never both appear from this method.
            if (this._hasEncryptedUserName)
            {
                // Key 11 holds the result of EncryptUserName rather than the raw
                // _authenticationUserName field.
                builder.AddEntry(11, EncryptUserName(), null);
            }
            else
            {
                // Key 10 holds the stored user name as it is.
                builder.AddEntry(10, _authenticationUserName, null);
            }
        }

        #endregion
    }
}
