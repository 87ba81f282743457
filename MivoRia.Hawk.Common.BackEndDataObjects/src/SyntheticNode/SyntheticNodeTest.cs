/*
 * Lays out the constants and instance fields of SyntheticNodeTest, a serializable, versioned data
 * object describing one synthetic test. Its declaration also adds JSON and byte-dictionary reading
 * and writing, comparison, equality, cloning, validation, keying and randomization. The constants
 * form separate tables: version milestones, randomization key strings, short JSON property names,
 * one-byte keys numbered 1 to 88, HTTP header text with emulated User-Agent lines, and named
 * configuration parameters with descriptions and defaults. Instance fields hold the test's
 * identity, schedule, authentication material, network probe settings, header and label lists, and
 * regex and DNS override structures. Every key is a literal, so renaming a member never changes
 * the text or byte that stands for it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(9)]
    [DataContract]
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// A byte, so versions top out at 255. Every named milestone here (52, 53, 54, 56, 57, 61)
        /// and MonitorTypeBitFlags64BitVersion (20) is below 62, so data stamped with
        /// CurrentVersionValue satisfies version &gt;= milestone for each of them. A new milestone
        /// above 62 would not hold for such data until this value is raised past it.
        /// </summary>
        public const byte CurrentVersionValue = 62;
        /// <summary>
        /// Private, unlike the other milestones, so only this class can compare against it. It
        /// pairs by name with _monitorTypeBitFlags, which is declared long: that gives 64 flag
        /// positions, and bits 32 to 63 have no room in a 32-bit int.
        /// </summary>
        private const byte MonitorTypeBitFlags64BitVersion = 20;
        /// <summary>
        /// The named milestones are public, so other types can compare a stored version with them;
        /// they are listed in ascending order: 52, 53, 54, 56, 57, 61.
        /// </summary>
        public const byte NeedletailVersion = 52;
        public const byte SwiftVersion = 53;
        /// <summary>
        /// Named as an upper limit rather than a starting version, unlike its neighbours. Whether
        /// 54 itself counts depends on whether it is compared with &lt;= or &lt;, so check that
        /// operator before moving the value.
        /// </summary>
        public const byte MaxVersionToPopulateTracingId = 54;
        public const byte CheetahVersion = 56;
        public const byte ProtocolBufferExplicitNullsVersion = 57;
        public const byte EuropaVersion = 61;
        /// <summary>Handshake (structure) versions that added fields; HANDSHAKE_VERSION_n is version n.</summary>
        private const byte HANDSHAKE_VERSION_9 = 9, HANDSHAKE_VERSION_10 = 10, HANDSHAKE_VERSION_12 = 12, HANDSHAKE_VERSION_13 = 13,
            HANDSHAKE_VERSION_14 = 14, HANDSHAKE_VERSION_16 = 16, HANDSHAKE_VERSION_17 = 17, HANDSHAKE_VERSION_20 = 20,
            HANDSHAKE_VERSION_21 = 21, HANDSHAKE_VERSION_29 = 29, HANDSHAKE_VERSION_42 = 42;
        /// <summary>Byte lengths of the encrypted password, its key and the certificate thumbprint.</summary>
        private const int MaxAuthenticationPassword = 64, MaxAuthenticationPasswordKey = 64, MaxCertificateThumbprint = 255;
        /// <summary>
        /// Text equal to the class name, fixed at compile time; it stays the same if the type is
        /// renamed.
        /// </summary>
        public const string ClassName = "SyntheticNodeTest";
        /// <summary>
        /// Each Randomize…Key literal begins with the same text as ClassName plus a dot, yet none
        /// is built from ClassName, so editing ClassName leaves every key here as it is. The
        /// string, not the constant's name, is the key, and several differ from their names:
        /// RandomizeCountFileDataKey holds "SyntheticNodeTest.CountFileReferenceData", and
        /// RandomizeHttpSettingsIdKey ends in "HttpSettings".
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeTest.Version";
        public const string RandomizeActualRuntimeKey = "SyntheticNodeTest.ActualRuntime";
        public const string RandomizeActualRuntimeSpanOffsetKey = "SyntheticNodeTest.ActualRuntimeSpanOffset";
        public const string RandomizeAdditionalConfigurationDataKey = "SyntheticNodeTest.AdditionalConfigurationData";
        public const string RandomizeApiPostUrlRealTimeKey = "SyntheticNodeTest.ApiPostUrlRealTime";
        public const string RandomizeApiPostUrlRealTimeFormatTypeKey = "SyntheticNodeTest.ApiPostUrlRealTimeFormatType";
        public const string RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlertKey = "SyntheticNodeTest.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert";
        public const string RandomizeApiTransactionScriptTypeKey = "SyntheticNodeTest.ApiTransactionScriptType";
        public const string RandomizeAuthenticationMethodTypeIdKey = "SyntheticNodeTest.AuthenticationMethodTypeId";
        public const string RandomizeAuthenticationPasswordKey = "SyntheticNodeTest.AuthenticationPassword";
        public const string RandomizeAuthenticationUserNameKey = "SyntheticNodeTest.AuthenticationUserName";
        public const string RandomizeCaptureSnapshotFilmStripFreqKey = "SyntheticNodeTest.CaptureSnapshotFilmStripFreq";
        public const string RandomizeCertificateDataKey = "SyntheticNodeTest.CertificateData";
        public const string RandomizeCertificateThumbprintKey = "SyntheticNodeTest.CertificateThumbprint";
        public const string RandomizeContinuousFrequencyMSecKey = "SyntheticNodeTest.ContinuousFrequencyMSec";
        public const string RandomizeCountAlertGroupItemsKey = "SyntheticNodeTest.CountAlertGroupItems";
        public const string RandomizeCountApiRealTimeSummaryRequestHeadersKey = "SyntheticNodeTest.CountApiRealTimeSummaryRequestHeaders";
        public const string RandomizeCountApiRealTimeSummaryAlertGroupItemsKey = "SyntheticNodeTest.CountApiRealTimeSummaryAlertGroupItems";
        public const string RandomizeCountAuthenticationTokensKey = "SyntheticNodeTest.CountAuthenticationTokens";
        public const string RandomizeCountAuthenticationUsernamePasswordsKey = "SyntheticNodeTest.CountAuthenticationUsernamePasswords";
        public const string RandomizeCountCustomTestDataElementsKey = "SyntheticNodeTest.CountCustomTestDataElements";
        public const string RandomizeCountDivisionInsightIndicatorsKey = "SyntheticNodeTest.CountDivisionInsightIndicators";
        public const string RandomizeCountDivisionInsightTracepointsKey = "SyntheticNodeTest.CountDivisionInsightTracepoints";
        public const string RandomizeCountFileDataKey = "SyntheticNodeTest.CountFileReferenceData";
        public const string RandomizeCountFileReferencesKey = "SyntheticNodeTest.CountFileReferences";
        public const string RandomizeCountNodeToNodeInfoKey = "SyntheticNodeTest.CountNodeToNodeInfo";
        public const string RandomizeCountRequestHeadersKey = "SyntheticNodeTest.CountRequestHeaders";
        public const string RandomizeCustomizedFormatDataKey = "SyntheticNodeTest.CustomizedFormatData";
        public const string RandomizeCustomizedFormatTypeKey = "SyntheticNodeTest.CustomizedFormatType";
        public const string RandomizeDisplayTestTypeKey = "SyntheticNodeTest.DisplayTestType";
        public const string RandomizeDivisionIdModuloKey = "SyntheticNodeTest.DivisionIdModulo";
        public const string RandomizeDivisionParentIdKey = "SyntheticNodeTest.DivisionParentId";
        public const string RandomizeDivisionParentTypeKey = "SyntheticNodeTest.DivisionParentType";
        public const string RandomizeDnsQueryAttemptsKey = "SyntheticNodeTest.DnsQueryAttempts";
        public const string RandomizeDnsQueryTimeoutKey = "SyntheticNodeTest.DnsQueryTimeout";
        public const string RandomizeDnsQueryTypeIdKey = "SyntheticNodeTest.DnsQueryTypeId";
        public const string RandomizeDscpValueKey = "SyntheticNodeTest.DscpValue";
        public const string RandomizeEcnValueKey = "SyntheticNodeTest.EcnValue";
        public const string RandomizeEmulatedPlusUserAgentTypeIdKey = "SyntheticNodeTest.EmulatedPlusUserAgentTypeId";
        public const string RandomizeEmulatedPlusUserAgentStringKey = "SyntheticNodeTest.EmulatedPlusUserAgentStringId";
        public const string RandomizeExpectedRuntimeKey = "SyntheticNodeTest.ExpectedRuntime";
        public const string RandomizeFtpTestBitFlagsKey = "SyntheticNodeTest.FtpTestBitFlags";
        public const string RandomizeFtpTestUploadFileSizeKey = "SyntheticNodeTest.FtpTestUploadFileSize";
        /// <summary>
        /// Has…Key entries are separate strings from their value keys (RandomizeHasDscpValueKey
        /// next to RandomizeDscpValueKey), so presence and content are keyed independently.
        /// </summary>
        public const string RandomizeHasBandwidthThrottleSettingsKey = "SyntheticNodeTest.HasBandwidthThrottleSettings";
        public const string RandomizeHasDisplayTestTypeKey = "SyntheticNodeTest.HasDisplayTestType";
        public const string RandomizeHasDnsQueryAttemptsKey = "SyntheticNodeTest.HasDnsQueryAttempts";
        public const string RandomizeHasDnsQueryTimeoutKey = "SyntheticNodeTest.HasDnsQueryTimeout";
        public const string RandomizeHasDscpValueKey = "SyntheticNodeTest.HasDscpValue";
        public const string RandomizeHasEcnValueKey = "SyntheticNodeTest.HasEcnValue";
        public const string RandomizeHasMiniHarLogKey = "SyntheticNodeTest.HasMiniHarLog";
        public const string RandomizeHasPingOverrideKey = "SyntheticNodeTest.HasPingOverride";
        public const string RandomizeHasTestDataWebhookUrlKey = "SyntheticNodeTest.HasTestDataWebhookUrl";
        public const string RandomizeHasRequestPostDataKey = "SyntheticNodeTest.HasRequestPostData";
        public const string RandomizeHasCertificateDataKey = "SyntheticNodeTest.HasCertificateData";
        public const string RandomizeHasCertificateThumbprintKey = "SyntheticNodeTest.HasCertificateThumbprint";
        public const string RandomizeHasPublicKeyThumbprintKey = "SyntheticNodeTest.HasPublicKeyThumbprint";
        public const string RandomizeHeightKey = "SyntheticNodeTest.Height";
        public const string RandomizeHttpSettingsIdKey = "SyntheticNodeTest.HttpSettings";
        public const string RandomizeIdKey = "SyntheticNodeTest.Id";
        public const string RandomizeInsightIdKey = "SyntheticNodeTest.InsightId";
        public const string RandomizeInsightTokenKey = "SyntheticNodeTest.InsightToken";
        public const string RandomizeInstantaneousIdModuloKey = "SyntheticNodeTest.InstataneousIdModulo";
        public const string RandomizeIsSelfZonePatternInRegexFormatKey = "SyntheticNodeTest.IsSelfZonePatternInRegexFormat";
        public const string RandomizeIsUsingCloudStorageKey = "SyntheticNodeTest.IsUsingCloudStorageOverride";
        public const string RandomizeLastHopProbeCountKey = "SyntheticNodeTest.LastHopProbeCount";
        public const string RandomizeMaxDownloadBytesKey = "SyntheticNodeTest.MaxDownloadBytes";
        public const string RandomizeMaxStepRuntimeSecOverrideKey = "SyntheticNodeTest.MaxStepRuntimeSecOverride";
        public const string RandomizeMonitorTypeIdKey = "SyntheticNodeTest.MonitorTypeId";
        public const string RandomizeMonitorVersionKey = "SyntheticNodeTest.MonitorVersion";
        public const string RandomizeMonitorVersionIdKey = "SyntheticNodeTest.MonitorVersionId";
        public const string RandomizeMonitorVersionTypeIdKey = "SyntheticNodeTest.MonitorVersionType";
        public const string RandomizePingsPerHopKey = "SyntheticNodeTest.PingsPerHop";
        public const string RandomizePingAttemptsKey = "SyntheticNodeTest.PingAttempts";
        public const string RandomizePingBufferSizeKey = "SyntheticNodeTest.PingBufferSize";
        public const string RandomizePingOverrideKey = "SyntheticNodeTest.PingOverride";
        public const string RandomizePlaybackTimeKey = "SyntheticNodeTest.PlaybackTime";
        public const string RandomizePublicKeyThumbprintKey = "SyntheticNodeTest.PublicKeyThumbprint";
        /// <summary>
        /// Unlike most keys, the text of this one and of RandomizePublishTopicKey,
        /// RandomizeSubscribeTopicKey and RandomizeTestDataWebhookUrlKey ends in "Key". A key built
        /// by appending a property name to the prefix would not equal these four.
        /// </summary>
        public const string RandomizePublishMessageKey = "SyntheticNodeTest.PublishMessageKey";
        public const string RandomizePublishTopicKey = "SyntheticNodeTest.PublishTopicKey";
        public const string RandomizeReportWindowTime5MinuteIntervalAgoKey = "SyntheticNodeTest.ReportWindowTime5MinuteIntervalAgo";
        public const string RandomizeRequestPostDataKey = "SyntheticNodeTest.RequestPostData";
        public const string RandomizeRequestPostDataFormatTypeKey = "SyntheticNodeTest.RequestPostDataFormatType";
        public const string RandomizeRunMinutesFrequencyKey = "SyntheticNodeTest.RunMinutesFrequency";
        public const string RandomizeSelfZonePatternKey = "SyntheticNodeTest.SelfZonePattern";
        public const string RandomizeSelfZoneRegexFlagKey = "SyntheticNodeTest.SelfZoneRegexFlag";
        public const string RandomizeSubscribeTopicKey = "SyntheticNodeTest.SubscribeTopicKey";
        public const string RandomizeSyntheticLocationIdKey = "SyntheticNodeTest.SyntheticLocationId";
        public const string RandomizeTestBitFlagsKey = "SyntheticNodeTest.TestBitFlags";
        public const string RandomizeTestDataWebhookFormatTypeKey = "SyntheticNodeTest.TestDataWebhookFormatType";
        public const string RandomizeTestDataWebhookTemplateKey = "SyntheticNodeTest.TestDataWebhookTemplate";
        public const string RandomizeTestDataWebhookUrlKey = "SyntheticNodeTest.TestDataWebhookUrlKey";
        public const string RandomizeTestNameKey = "SyntheticNodeTest.TestName";
        public const string RandomizeTestTypeIdKey = "SyntheticNodeTest.TestTypeId";
        public const string RandomizeThresholdForContinuousFailingHopsKey = "SyntheticNodeTest.ThresholdForContinuousFailingHops";
        public const string RandomizeUrlKey = "SyntheticNodeTest.Url";
        public const string RandomizeWaitForNoRequestOverrideKey = "SyntheticNodeTest.WaitForNoRequestOverride";
        public const string RandomizeWidthKey = "SyntheticNodeTest.Width";
        public const string RandomizeHasLabelsKey = "SyntheticNodeTest.HasLabels";
        public const string RandomizeHasProxyConfigsKey = "SyntheticNodeTest.HasProxyConfigs";
        /// <summary>
        /// A complete header line, terminated by CRLF as HTTP/1.1 requires, so lines of this shape
        /// can be concatenated directly into a header block. The UserAgent* constants below carry
        /// no CRLF, so appending one after this line needs its own terminator.
        /// </summary>
        public const string RequestHeaderConnectionClose = "Connection: close\r\n";
        /// <summary>
        /// Header keys are lowercase. The …WithColon variants repeat the bare key plus ':' as
        /// separate literals, so editing one of a pair without the other makes them disagree.
        /// </summary>
        public const string HeaderKeyHostRequest = "host-request";
        public const string HeaderKeyHostRequestWithColon = "host-request:";
        public const string HeaderKeyRequestOverride = "request-override";
        public const string HeaderKeyRequestOverrideWithColon = "request-override:";
        /// <summary>
        /// Unsigned. Comparing it with a signed int depth makes C# widen both operands to long
        /// before the comparison.
        /// </summary>
        public const uint MaximumGetRequestHeadersStringAndUrlRecursionDepth = 3u;
        public const string SelfZoneMatchPattern = "(\\w+\\.)?{0}\\.[a-z]{{2,3}}(\\.[a-z]{{2}})?$";
        /// <summary>
        /// Header names are lowercase with an x- prefix. HTTP treats header names
        /// case-insensitively on the wire, but C# string equality is ordinal and case-sensitive by
        /// default, so comparing received names against these takes a case-insensitive comparer.
        /// </summary>
        public const string MivoriaTraceId = "x-mivoria-trace-id";
        public const string MivoriaTraceTestId = "x-mivoria-test-id";
        /// <summary>
        /// Per-version sizes rise from 22 (V1) to 60 (V31) and never decrease. Some neighbours
        /// share a value (V8 and V9 are both 36, V11 and V12 both 40), and the numbering skips 16,
        /// 19, 20 and 23 to 27.
        /// </summary>
        private const int JsonSizeV1 = 22;
        private const int JsonSizeV2 = 23;
        private const int JsonSizeV3 = 25;
        private const int JsonSizeV4 = 26;
        private const int JsonSizeV5 = 27;
        private const int JsonSizeV6 = 28;
        private const int JsonSizeV7 = 34;
        private const int JsonSizeV8 = 36;
        private const int JsonSizeV9 = 36;
        private const int JsonSizeV10 = 38;
        private const int JsonSizeV11 = 40;
        private const int JsonSizeV12 = 40;
        private const int JsonSizeV13 = 43;
        private const int JsonSizeV14 = 47;
        private const int JsonSizeV15 = 48;
        private const int JsonSizeV17 = 49;
        private const int JsonSizeV18 = 50;
        private const int JsonSizeV21 = 51;
        private const int JsonSizeV22 = 52;
        private const int JsonSizeV28 = 53;
        private const int JsonSizeV29 = 54;
        private const int JsonSizeV30 = 57;
        private const int JsonSizeV31 = 60;
        /// <summary>
        /// "User-Agent: " is 12 characters including the trailing space. Every UserAgent* constant
        /// below begins with exactly this text, so removing the first UserAgentPrefix.Length
        /// characters leaves only the agent value.
        /// </summary>
        public const string UserAgentPrefix = "User-Agent: ";
        /// <summary>
        /// Each emulated agent is a whole header line without CRLF. Each one places the same
        /// product token as the last entry of its first parenthesised comment, so every emulated
        /// request carries that token alongside the device it imitates.
        /// </summary>
        private const string UserAgentAndroid = "User-Agent: Mozilla/5.0 (Linux; U; Android 4.0.2; en-us; Mivoria) AppleWebKit/534.30 (KHTML, like Gecko) Version/4.0 Mobile Safari/534.30";
        private const string UserAgentChrome = "User-Agent: Mozilla/5.0 (compatible; Windows NT 5.1; Mivoria) AppleWebKit/535.4 (KHTML, like Gecko) Chrome/19.0.1084.46 Safari/535.4";
        private const string UserAgentGalaxyNote = "User-Agent: Mozilla/5.0 (Linux; U; Android 2.3; xx-xx; GT-N7000 Build/GINGERBREAD; Mivoria) AppleWebKit/533.1 (KHTML, like Gecko) Version/4.0 Mobile Safari/533.1";
        private const string UserAgentGalaxyTab = "User-Agent: Mozilla/5.0 (Linux; U; Android 4.3; en-us; SM-N900T Build/JSS15J; Mivoria) AppleWebKit/534.30 (KHTML, like Gecko) Version/4.0 Mobile Safari/534.30";
        private const string UserAgentIE = "User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; Mivoria)";
        private const string UserAgentIPhone = "User-Agent: Mozilla/5.0 (iPhone; CPU iPhone OS 5_0_1 like Mac OS X; Mivoria) AppleWebKit/534.46 (KHTML, like Gecko) Version/5.1 Mobile/9A405 Safari/7534.48.3";
        private const string UserAgentIPhone5 = "User-Agent: Mozilla/5.0 (iPhone; CPU iPhone OS 6_0 like Mac OS X; Mivoria) AppleWebKit/536.26 (KHTML, like Gecko) Version/6.0 Mobile/10A405 Safari/8536.25";
        private const string UserAgentIPad2 = "User-Agent: Mozilla/5.0 (iPad; CPU OS 5_0 like Mac OS X; Mivoria) AppleWebKit/534.46 (KHTML, like Gecko) Version/5.0.2 Mobile/9A5248d Safari/6533.18.5";
        private const string UserAgentIPadMini = "User-Agent: Mozilla/5.0 (iPad; CPU OS 6_0 like Mac OS X; Mivoria) AppleWebKit/536.26 (KHTML, like Gecko) Version/6.0 Mobile/10A406 Safari/8536.25";
        private const string UserAgentKindleFire = "User-Agent: Mozilla/5.0 (Linux; U; Android 4.0.4; en-us; Amazon Kindle Fire Build/IMM76D; Mivoria) AppleWebKit/534.30 (KHTML, like Gecko) Version/4.0 Mobile Safari/534.30";
        private const string UserAgentNexus4 = "User-Agent: Mozilla/5.0 (Linux; Android 4.2; Nexus 4 Build/JVP15Q; Mivoria) AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1025.166 Mobile Safari/535.19";
        private const string UserAgentNexus7 = "User-Agent: Mozilla/5.0 (Linux; Android 4.1.1; Nexus 7 Build/JRO03D; Mivoria) AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1025.166  Safari/535.19";
        private const string UserAgentNokiaLumia920 = "User-Agent: Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; NOKIA; Lumia 920; Mivoria)";
        private const string UserAgentIPhone6 = "User-Agent: Mozilla/5.0 (iPhone; CPU iPhone OS 8_0 like Mac OS X; Mivoria) AppleWebKit/538.34.9 (KHTML, like Gecko) Mobile/12A4265u";
        private const string UserAgentBlackBerryZ30 = "User-Agent: Mozilla/5.0 (BB10; Touch; Mivoria) AppleWebKit/537.10+ (KHTML, like Gecko) Version/10.0.9.2372 Mobile Safari/537.10+";
        private const string UserAgentGalaxyS4 = "User-Agent: Mozilla/5.0 (Linux; Android 4.2.2; GT-I9505 Build/JDQ39; Mivoria) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.59 Mobile Safari/537.36";
        private const string UserAgentHTCOneX = "User-Agent: Mozilla/5.0 (Linux; Android 4.0.3; HTC One X Build/IML74K; Mivoria) AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1025.133 Mobile Safari/535.19";
        private const string UserAgentLGOptimusG = "User-Agent: Mozilla/5.0 (Linux; Android 4.0; LG-E975 Build/IMM76L; Mivoria) AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1025.166 Mobile Safari/535.19";
        private const string UserAgentDroidRazrHD = "User-Agent: Mozilla/5.0 (Linux; U; Android 2.3; en-us; DROID RAZR 4G Build/6.5.1-73_DHD-11_M1-29; Mivoria) AppleWebKit/533.1 (KHTML, like Gecko) Version/4.0 Mobile Safari/533.1";
        private const string UserAgentNexus6 = "User-Agent: Mozilla/5.0 (Linux; Android 5.0.1; Nexus 6 Build/LRX22C; Mivoria) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/40.0.2214.109 Mobile Safari/537.36";
        private const string UserAgentIPhone6s = "User-Agent: Mozilla/5.0 (iPhone; CPU iPhone OS 9_0 like Mac OS X; Mivoria) AppleWebKit/601.1.46 (KHTML, like Gecko) Version/9.0 Mobile/13A342 Safari/601.1";
        private const string UserAgentGalaxyS6 = "User-Agent: Mozilla/5.0 (Linux; Android 5.1.1; SM-G920F Build/LMY47X; Mivoria) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/45.0.2454.94 Mobile Safari/537.36";
        private const string UserAgentIPhone7 = "User-Agent: Mozilla/5.0 (iphone; CPU iphone OS 10_3_3 like Mac OS X; Mivoria) Appleweb Kit/603.1.30 (KHTML, like Gecko) CrIOS/61.0.3163.73 Mobile/14G60 Safari/602.1";
        private const string UserAgentGooglePixel = "User-Agent: Mozilla/5.0 (Linux; Android 7.1.2; Pixel Build/NJH47D; Mivoria) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/59.0.3071.125 Mobile Safari/537.36";
        private const string UserAgentGalaxyS8 = "User-Agent: Mozilla/5.0 (Linux; Android 7.0; SAMSUNG SM-G950F Build/NRD90M; Mivoria) AppleWebKit/537.36 (KHTML, like Gecko) SamsungBrowser/5.2 Chrome/51.0.2704.106 Mobile Safari/537.36";
        /// <summary>
        /// Lower and upper bounds for the capture snapshot film-strip frequency, going by the
        /// names; the upper bound is ten times the lower.
        /// </summary>
        private const int SnapshotFilmStripFreqMin = 200;
        private const int SnapshotFilmStripFreqMax = 2000;
        /// <summary>
        /// An absolute path without a trailing slash, so joining a file name onto it needs a
        /// separator, which Path.Combine supplies.
        /// </summary>
        private const string ClientPemCertDir = "/var/meldalor/hawk/syntheticnode/service/certs";
        /// <summary>
        /// Shared by all instances and assignable only in a static initializer or static
        /// constructor. Readonly guards only the reference, so the Dictionary's entries can still
        /// be changed. Lookups use the default string comparer, which is ordinal and case-sensitive
        /// unless another comparer is passed when the dictionary is built.
        /// </summary>
        private static readonly Dictionary<string, AvailableRequestHeaderType> ValidRequestHeaderKeys;
        private const string HeaderKeyCookie = "cookie";
        /// <summary>
        /// 8192 bytes, which is 8 KiB (2^13).
        /// </summary>
        private const int DefaultConvertToBytesSize = 8192;
        /// <summary>
        /// _dscpValue is a plain byte, unlike the nullable _ecnValue, so "no value" has to be
        /// written as a byte. 255 lies outside the 0–63 range of a six-bit DSCP code point, whereas
        /// 0 is itself a valid code point. The names mark these two values as the newer and older
        /// no-value markers.
        /// </summary>
        private const byte DscpValueNullNew = 255;
        private const byte DscpValueNullOld = 0;
        /// <summary>
        /// JSON property names, kept short and all distinct. Several are prefixes of others ("AP",
        /// "APK", "APURT"; "CF", "CFD", "CFT"), so a reader must match whole keys and never
        /// prefixes. JSON names are case-sensitive, so "AU" and "au" would be different keys.
        /// </summary>
        private const string JsonKeyActualRuntime = "AR";
        private const string JsonKeyActualRuntimeSpanOffset = "ARSO";
        private const string JsonKeyAdditionalConfigurationData = "ACD";
        private const string JsonKeyApiPostUrlRealTime = "APURT";
        private const string JsonKeyApiPostUrlRealTimeFormatType = "APURTFT";
        private const string JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert = "APURTNOABA";
        private const string JsonKeyApiTransactionScriptType = "ATST";
        private const string JsonKeyAuthenticationMethodTypeId = "AMTI";
        private const string JsonKeyAuthenticationPassword = "AP";
        private const string JsonKeyAuthenticationPasswordKey = "APK";
        private const string JsonKeyAuthenticationUserName = "AU";
        /// <summary>
        /// "AUE" is distinct from "AU", so the encrypted and plain user names travel under separate
        /// keys.
        /// </summary>
        private const string JsonKeyAuthenticationUserNameEncrypted = "AUE";
        private const string JsonKeyBandwidthThrottleSettings = "BW";
        private const string JsonKeyCaptureSnapshotFilmStripFreq = "CSFSF";
        private const string JsonKeyCertificateData = "CD";
        private const string JsonKeyCertificateThumbprint = "CT";
        private const string JsonKeyContinuousFrequencyMSec = "CF";
        private const string JsonKeyCustomizedFormatData = "CFD";
        private const string JsonKeyCustomizedFormatType = "CFT";
        private const string JsonKeyDictionaryAuthenticationTokens = "DAT";
        private const string JsonKeyDictionaryAuthenticationUsernamePasswords = "DA";
        private const string JsonKeyDictionaryDivisionInsightIndicators = "DDII";
        private const string JsonKeyDictionaryDivisionInsightTracepoints = "DDIT";
        private const string JsonKeyDictionaryFileData = "DFD";
        private const string JsonKeyDictionaryFileReferences = "DFR";
        private const string JsonKeyDivisionId = "DI";
        private const string JsonKeyDivisionParentId = "DPI";
        private const string JsonKeyDivisionParentType = "DPT";
        private const string JsonKeyDnsQueryAttempts = "DQA";
        private const string JsonKeyDnsQueryTimeout = "DQT";
        private const string JsonKeyDnsQueryTypeId = "DQTI";
        private const string JsonKeyDscpValue = "DS";
        private const string JsonKeyEcnValue = "EC";
        private const string JsonKeyEmulatedPlusUserAgentType = "EPUAT";
        private const string JsonKeyEmulatedPlusUserAgentString = "EPUAS";
        private const string JsonKeyExpectedRuntime = "ER";
        private const string JsonKeyFtpTestBitFlags = "FF";
        private const string JsonKeyFtpTestUploadFileSize = "FTUFS";
        private const string JsonKeyGroupNumber = "GN";
        /// <summary>
        /// The only JsonKey with no ByteKey of the same suffix. The reverse case is
        /// ByteKeyTestIdDeprecated, the only byte key with no JSON twin.
        /// </summary>
        private const string JsonKeyHasEncryptedUserName = "EU";
        private const string JsonKeyHeight = "H";
        private const string JsonKeyHttpSettingsId = "HS";
        private const string JsonKeyHttpMethodTypeId = "HMTI";
        private const string JsonKeyInstantaneousId = "II";
        /// <summary>
        /// Public, as is ByteKeyIsMivoRiaDeprecated, while every other JSON and byte key is
        /// private, so these two are the only keys other types can refer to.
        /// </summary>
        public const string JsonKeyIsMivoRiaDeprecated = "ICP";
        private const string JsonKeyIsSelfZonePatternInRegexFormat = "ISFPRF";
        private const string JsonKeyIsUsingCloudStorageOverride = "IUCSO";
        private const string JsonKeyLastHopProbeCount = "LH";
        private const string JsonKeyListAlertGroupItems = "LAGI";
        private const string JsonKeyListApiRealTimeSummaryRequestHeaders = "LARTSRH";
        private const string JsonKeyListApiRealTimeSummaryAlertGroupItems = "LARTSAGI";
        private const string JsonKeyListCustomTestDataElements = "LCTDE";
        private const string JsonKeyListNodeToNodeInfo = "LNN";
        private const string JsonKeyListRequestHeaders = "LRH";
        private const string JsonKeyMaxDownloadBytes = "MD";
        private const string JsonKeyMaxStepRuntimeSecOverride = "MSRSO";
        private const string JsonKeyMiniHarLog = "MHL";
        private const string JsonKeyMonitorTypeBitFlags = "MF";
        private const string JsonKeyMonitorVersion = "MV";
        private const string JsonKeyMonitorVersionId = "MVI";
        private const string JsonKeyMonitorVersionType = "MVT";
        private const string JsonKeyPingsPerHop = "NI";
        private const string JsonKeyPingAttempts = "PA";
        private const string JsonKeyPingBufferSize = "PBS";
        private const string JsonKeyPingOverride = "PO";
        private const string JsonKeyPlaybackTime = "PLT";
        private const string JsonKeyPublicKeyThumbprint = "PKT";
        private const string JsonKeyPublishMessage = "PM";
        private const string JsonKeyPublishTopic = "PT";
        private const string JsonKeyReportWindowTime = "RWT";
        private const string JsonKeyRequestPostData = "RPD";
        private const string JsonKeyRequestPostDataFormatType = "RPDFT";
        private const string JsonKeyRunMinutesFrequency = "RMF";
        private const string JsonKeySelfZonePattern = "SZP";
        private const string JsonKeySelfZoneRegexFlags = "SZRF";
        private const string JsonKeySubscribeTopic = "ST";
        private const string JsonKeySyntheticLocationId = "SLI";
        private const string JsonKeyTestBitFlags = "TF";
        private const string JsonKeyTestId = "TI";
        private const string JsonKeyTestName = "TN";
        private const string JsonKeyTestTypeId = "TTI";
        private const string JsonKeyTestVersion = "TV";
        private const string JsonKeyThresholdForContinuousFailingHops = "TH";
        private const string JsonKeyUrl = "U";
        private const string JsonKeyWaitForNoRequestOverride = "WFNRO";
        private const string JsonKeyWidth = "W";
        private const string JsonKeyListLabels = "LL";
        private const string JsonKeyListProxyConfigs = "LPC";
        /// <summary>
        /// One-byte keys numbered 1 to 88 in declaration order, each value used once. 0 is never
        /// used, and the next free value is 89. The byte, not the name, identifies the field, so
        /// reusing or renumbering a value would make the key point at a different field.
        /// </summary>
        private const byte ByteKeyActualRuntime = 1;
        private const byte ByteKeyActualRuntimeSpanOffset = 2;
        private const byte ByteKeyAdditionalConfigurationData = 3;
        private const byte ByteKeyApiPostUrlRealTime = 4;
        private const byte ByteKeyApiPostUrlRealTimeFormatType = 5;
        private const byte ByteKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert = 6;
        private const byte ByteKeyAuthenticationMethodTypeId = 7;
        private const byte ByteKeyAuthenticationPassword = 8;
        private const byte ByteKeyAuthenticationPasswordKey = 9;
        private const byte ByteKeyAuthenticationUserName = 10;
        private const byte ByteKeyAuthenticationUserNameEncrypted = 11;
        private const byte ByteKeyBandwidthThrottleSettings = 12;
        private const byte ByteKeyCaptureSnapshotFilmStripFreq = 13;
        private const byte ByteKeyCertificateData = 14;
        private const byte ByteKeyCustomizedFormatData = 15;
        private const byte ByteKeyDictionaryAuthenticationUsernamePasswords = 16;
        private const byte ByteKeyDictionaryDivisionInsightIndicators = 17;
        private const byte ByteKeyDictionaryDivisionInsightTracepoints = 18;
        private const byte ByteKeyDictionaryFileReferences = 19;
        private const byte ByteKeyDivisionId = 20;
        private const byte ByteKeyDivisionParentId = 21;
        private const byte ByteKeyDivisionParentType = 22;
        private const byte ByteKeyDnsQueryTypeId = 23;
        private const byte ByteKeyEmulatedPlusUserAgentType = 24;
        private const byte ByteKeyExpectedRuntime = 25;
        private const byte ByteKeyFtpTestBitFlags = 26;
        private const byte ByteKeyFtpTestUploadFileSize = 27;
        private const byte ByteKeyGroupNumber = 28;
        private const byte ByteKeyHeight = 29;
        private const byte ByteKeyHttpMethodTypeId = 30;
        private const byte ByteKeyInstantaneousId = 31;
        public const byte ByteKeyIsMivoRiaDeprecated = 32;
        private const byte ByteKeyIsSelfZonePatternInRegexFormat = 33;
        private const byte ByteKeyIsUsingCloudStorageOverride = 34;
        private const byte ByteKeyListAlertGroupItems = 35;
        private const byte ByteKeyListApiRealTimeSummaryRequestHeaders = 36;
        private const byte ByteKeyListApiRealTimeSummaryAlertGroupItems = 37;
        private const byte ByteKeyListCustomTestDataElements = 38;
        private const byte ByteKeyListRequestHeaders = 39;
        private const byte ByteKeyMaxDownloadBytes = 40;
        private const byte ByteKeyMaxStepRuntimeSecOverride = 41;
        private const byte ByteKeyMiniHarLog = 42;
        private const byte ByteKeyMonitorTypeBitFlags = 43;
        private const byte ByteKeyPingAttempts = 44;
        private const byte ByteKeyPingBufferSize = 45;
        private const byte ByteKeyPingOverride = 46;
        private const byte ByteKeyPublishMessage = 47;
        private const byte ByteKeyPublishTopic = 48;
        private const byte ByteKeyReportWindowTime = 49;
        private const byte ByteKeyRequestPostData = 50;
        private const byte ByteKeyRequestPostDataFormatType = 51;
        private const byte ByteKeyRunMinutesFrequency = 52;
        private const byte ByteKeySelfZonePattern = 53;
        private const byte ByteKeySelfZoneRegexFlags = 54;
        private const byte ByteKeySubscribeTopic = 55;
        private const byte ByteKeySyntheticLocationId = 56;
        private const byte ByteKeyTestBitFlags = 57;
        /// <summary>
        /// Test id has two byte keys, 58 here and 79 (ByteKeyTestId), while the JSON side has only
        /// "TI"; _testId itself is a long.
        /// </summary>
        private const byte ByteKeyTestIdDeprecated = 58;
        private const byte ByteKeyTestName = 59;
        private const byte ByteKeyTestTypeId = 60;
        private const byte ByteKeyTestVersion = 61;
        private const byte ByteKeyUrl = 62;
        private const byte ByteKeyWaitForNoRequestOverride = 63;
        private const byte ByteKeyWidth = 64;
        private const byte ByteKeyEmulatedPlusUserAgentString = 65;
        private const byte ByteKeyMonitorVersion = 66;
        private const byte ByteKeyMonitorVersionType = 67;
        private const byte ByteKeyMonitorVersionId = 68;
        private const byte ByteKeyCertificateThumbprint = 69;
        private const byte ByteKeyPublicKeyThumbprint = 70;
        private const byte ByteKeyApiTransactionScriptType = 71;
        private const byte ByteKeyDictionaryFileData = 72;
        private const byte ByteKeyCustomizedFormatType = 73;
        private const byte ByteKeyListLabels = 74;
        private const byte ByteKeyDscpValue = 75;
        private const byte ByteKeyLastHopProbeCount = 76;
        private const byte ByteKeyPingsPerHop = 77;
        private const byte ByteKeyThresholdForContinuousFailingHops = 78;
        private const byte ByteKeyTestId = 79;
        private const byte ByteKeyListNodeToNodeInfo = 80;
        private const byte ByteKeyDictionaryAuthenticationTokens = 81;
        private const byte ByteKeyHttpSettingsId = 82;
        private const byte ByteKeyContinuousFrequencyMSec = 83;
        private const byte ByteKeyEcnValue = 84;
        private const byte ByteKeyDnsQueryAttempts = 85;
        private const byte ByteKeyDnsQueryTimeout = 86;
        private const byte ByteKeyPlaybackTime = 87;
        private const byte ByteKeyListProxyConfigs = 88;
        /// <summary>
        /// Same byte type as _testVersion; the default test version starts at 1 rather than 0.
        /// </summary>
        private const byte DefaultTestVersion = 1;
        /// <summary>
        /// Parameters come as a key name plus a description. Four of them (capture settings,
        /// monitor types, network types and the Wifi flag) also carry a default, and all four
        /// defaults are true. The alert-trigger threshold and the default playback time carry only
        /// a name and a description.
        /// </summary>
        private const string ParameterAlertTriggerRecentChangeThresholdSeconds = "AlertTriggerRecentChangeThresholdSeconds";
        private const string ParameterAlertTriggerRecentChangeThresholdSecondsDescription = "Specifies the time in seconds after a Feeder update in which a Test which has paused alertsshould continue to send Alert Triggers to the Synthetic Location";
        private const string ParameterApplyClientFeaturesForCaptureSettings = "SyntheticNodeTestApplyClientFeatureForCaptureSettings";
        private const string ParameterApplyClientFeaturesForCaptureSettingsDescription = "If set to true, it'll activate applying client features for capture-settings, in order to prevent collecting capture data in synthetic test runs that aren't enabled in the client's set of features.";
        /// <summary>
        /// The only public parameter default; the other three defaults are private to this class.
        /// </summary>
        public const bool ParameterApplyClientFeaturesForCaptureSettingsDefault = true;
        private const string ParameterApplyClientFeaturesForMonitorTypes = "SyntheticNodeTestApplyClientFeatureForMonitorTypes";
        private const string ParameterApplyClientFeaturesForMonitorTypesDescription = "If set to true, it'll activate applying client features for monitor-types, in order to prevent the running of synthetic tests for monitor-types that aren't enabled in the client's set of features.";
        private const bool ParameterApplyClientFeaturesForMonitorTypesDefault = true;
        private const string ParameterApplyClientFeaturesForNetworkTypes = "SyntheticNodeTestApplyClientFeatureForNetworkTypes";
        private const string ParameterApplyClientFeaturesForNetworkTypesDescription = "If set to true, it'll activate applying client features for network-types, in order to prevent the running of synthetic tests for network-types that aren't enabled in the client's set of features.";
        private const bool ParameterApplyClientFeaturesForNetworkTypesDefault = true;
        private const string ParameterDefaultPlaybackTimeSec = "SyntheticNodeTestDefaultPlaybackTimeSec";
        private const string ParameterDefaultPlaybackTimeSecDescription = "Specifies the default playback time (in seconds) for a streaming test.";
        private const string ParameterForceWifiFlag = "SyntheticNodeTestForceWifiFlag";
        private const string ParameterForceWifiFlagDescription = "If set SyntheticNodeTest will force Enterprise tests to run with the Wifi flag";
        private const bool ParameterForceWifiFlagDefault = true;

        /// <summary>
        /// Under [Serializable], formatter-based serialization writes every instance field not
        /// marked [NonSerialized], private ones included, such as the password byte arrays below.
        /// Under [DataContract], DataContractSerializer writes only members marked [DataMember],
        /// and none of these fields carries that attribute.
        /// </summary>
        private AvailableApiPostFormatType _apiPostUrlRealTimeFormatType;
        private AvailableApiPostFormatType _customizedFormatType;
        private AvailableObjectType _divisionParentType;
        private AvailableTextFormatType _requestPostDataFormatType;
        private AvailableUserAgentType _emulatedPlusUserAgentType;
        /// <summary>
        /// Bool fields start false and numeric fields start at zero until assigned.
        /// </summary>
        private bool _isAsync;
        private bool _isManual;
        private bool _isSelfZonePatternInRegexFormat;
        private bool _isUsingCloudStorageOverride;
        /// <summary>
        /// The JSON key for this flag ("EU") is the only JSON key without a byte-key counterpart.
        /// </summary>
        private bool _hasEncryptedUserName;
        private byte _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
        private byte _authenticationMethodTypeId;
        private byte _httpMethodTypeId;
        private byte _groupNumber;
        private byte _testTypeId;
        private byte _testVersion;
        /// <summary>
        /// Arrays are reference types and start null. Assigning one of these to another instance
        /// shares the same array, so a copy that must not alias the original needs its own buffer,
        /// such as one from Array.Clone.
        /// </summary>
        private byte[] _authenticationPassword;
        private byte[] _authenticationPasswordKey;
        private byte[] _certificateData;
        /// <summary>
        /// DateTime fields start at DateTime.MinValue, which compares earlier than any assigned
        /// time.
        /// </summary>
        private DateTime _actualRuntime;
        private DateTime _creationTime;
        private DateTime _expectedRuntime;
        private DateTime _reportWindowTime;
        /// <summary>
        /// Authentication tokens and username/password entries share the FeederAuthentication value
        /// type but sit in separate dictionaries keyed by string. Those keys use ordinal,
        /// case-sensitive comparison unless a comparer is given when the dictionary is created.
        /// </summary>
        private Dictionary<string, FeederAuthentication> _dictionaryAuthenticationTokens;
        private Dictionary<string, FeederAuthentication> _dictionaryAuthenticationUsernamePasswords;
        private Dictionary<string, FeederFileReference> _dictionaryFileReferences;
        /// <summary>
        /// File data is keyed by int, unlike _dictionaryFileReferences, which is keyed by string.
        /// </summary>
        private Dictionary<int, FileReferenceData> _dictionaryFileData;
        private Dictionary<string, int> _dictionaryDivisionInsightIndicators;
        private Dictionary<string, int> _dictionaryDivisionInsightTracepoints;
        private FeederBandwidthThrottleSettings _bandwidthThrottleSettings;
        private MiniHarLog _miniHarLog;
        private int _divisionId;
        private byte _dscpValue;
        /// <summary>
        /// byte? holds null separately from 0, so _ecnValue can be absent without a marker value,
        /// which _dscpValue cannot.
        /// </summary>
        private byte? _ecnValue;
        /// <summary>
        /// Hop probe settings are bytes, so each ranges from 0 to 255.
        /// </summary>
        private byte _lastHopProbeCount;
        private byte _pingsPerHop;
        private byte _thresholdForContinuousFailingHops;
        /// <summary>
        /// _ftpTestBitFlags is an int with 32 flag positions, while _monitorTypeBitFlags and
        /// _testBitFlags are longs with 64. A flag at bit 40 (1L &lt;&lt; 40) fits only the longs.
        /// Writing 1 &lt;&lt; 40 on an int shifts by 40 mod 32 = 8 instead.
        /// </summary>
        private int _ftpTestBitFlags;
        private int _ftpTestUploadFileSize;
        private int _maxDownloadBytes;
        private long _monitorTypeBitFlags;
        private int _runMinutesFrequency;
        private int _selfZoneRegexFlags;
        private List<FeederAlertGroupItem> _listAlertGroupItems;
        private List<FeederAlertGroupItem> _listApiRealTimeSummaryAlertGroupItems;
        /// <summary>
        /// The API real-time summary headers use the same element type as _listRequestHeaders, and
        /// the summary alert group items use the same type as _listAlertGroupItems.
        /// </summary>
        private List<FeederAssociatedRequestHeaderFlyweight> _listApiRealTimeSummaryRequestHeaders;
        private List<FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;
        private List<FeederCustomTestDataElementFlyweight> _listCustomTestDataElements;
        private List<SyntheticNodeTest.NodeToNodeInfo> _listNodeToNodeInfo;
        private List<SyntheticNodeTestTransactionStep> _listTransactionSteps;
        private long _testBitFlags;
        private long _testId;
        private long _instantaneousId;
        private long _divisionParentId;
        /// <summary>
        /// Short fields hold -32768 to 32767, so a width, height or synthetic location id above
        /// 32767 cannot be stored.
        /// </summary>
        private short _height;
        private short _maxStepRuntimeSecOverride;
        private short _pingAttempts;
        private short _pingBufferSize;
        private short _syntheticLocationId;
        private short _waitForNoRequestOverride;
        private short _width;
        private string _additionalConfigurationData;
        private string _apiPostUrlRealTime;
        private string _authenticationUserName;
        private string _url;
        private string _requestPostData;
        private string _pingOverride;
        private string _publishMessage;
        private string _publishTopic;
        private string _selfZonePattern;
        private string _subscribeTopic;
        private string _testName;
        /// <summary>
        /// A file name string, held apart from the ClientPemCertDir directory constant.
        /// </summary>
        private string _clientPemCertFilename;
        private TimeSpan _actualRuntimeSpanOffset;
        /// <summary>
        /// DNS query types are 16-bit codes, and ushort covers the full 0–65535 range.
        /// </summary>
        private ushort _dnsQueryTypeId;
        private string _customizedFormatData;
        private string _emulatedPlusUserAgentString;
        private string _monitorVersion;
        /// <summary>
        /// Nullable value types tell "no value" apart from zero. The non-nullable enum fields above
        /// cannot do that, since default(T) for an enum is the value 0 whether or not a member has
        /// it.
        /// </summary>
        private int? _monitorVersionId;
        private AvailableApplicationVersionType? _monitorVersionType;
        private byte[] _certificateThumbprint;
        private byte[] _publicKeyThumbprint;
        private AvailableApiTransactionScriptType? _apiTransactionScriptType;
        private List<FeederLabel> _listLabels;
        private List<FeederProxyConfig> _listProxyConfig;
        private bool _hasRequestsWithBlock;
        private bool _hasRequestsWithDelay;
        private bool _hasChildHostPatternsWithPaths;
        private bool _ignoreFileSizeLimits;
        /// <summary>
        /// Child-host header overrides appear in two shapes with the same RegexRequestHeaders
        /// element type: one dictionary keyed by string and one list kept in order.
        /// </summary>
        private IDictionary<string, SyntheticNodeTest.RegexRequestHeaders> _dictionaryChildHostRequestHeaders;
        private IDictionary<string, string> _dictionaryDnsOverrides;
        /// <summary>
        /// Regex here resolves through the listed usings, which include SafeRegex but not
        /// System.Text.RegularExpressions, so adding that using would make the name ambiguous. Each
        /// pair keeps a regex together with its string value, in list order.
        /// </summary>
        private IList<KeyValuePair<Regex, string>> _listDnsPreparedRegexOverrides;
        private IList<SyntheticNodeTest.RegexRequestHeaders> _listChildHostPatternRequestHeaders;
        /// <summary>
        /// IPAddress holds either an IPv4 or an IPv6 address, and its AddressFamily tells which.
        /// </summary>
        private IPAddress _dnsResolverOverride;
        /// <summary>
        /// Insight indicators and tracepoints are held both as string-to-int dictionaries and as
        /// lists of InsightPair.
        /// </summary>
        private List<SyntheticNodeTest.InsightPair> _listDivisionInsightIndicators;
        private List<SyntheticNodeTest.InsightPair> _listDivisionInsightTracepoints;
        /// <summary>
        /// Self-zone settings are spread across _selfZonePattern, _isSelfZonePatternInRegexFormat,
        /// the int _selfZoneRegexFlags and this list of RegexPair.
        /// </summary>
        private List<RegexPair> _listSelfZoneRegexes;
        private Results _resultsForVerifyOnError;
        /// <summary>
        /// The override is a string, whereas the stored password and its key are byte arrays.
        /// </summary>
        private string _authenticationPasswordOverride;
        private string _insightRequestHeader;
        private string _instantTestNodeIdentifier;
        private string _syntheticLocationIpAddress;
        /// <summary>
        /// Held by reference; like the other reference fields, it starts null.
        /// </summary>
        private SyntheticNodeStreamingTestResultsData _streamingResultsData;
    }
}
