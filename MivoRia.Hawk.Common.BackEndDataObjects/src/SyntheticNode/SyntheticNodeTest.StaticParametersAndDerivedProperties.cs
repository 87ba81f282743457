/*
 * Holds the static settings and derived read-only properties of a partial test-definition type.
 * Integer limit objects, three precompiled regular expressions and a long block of randomization
 * parameters are all created once, when the type is first initialized. The instance properties
 * either expose private fields directly or compute a value from them: JsonSize picks a number from
 * the Version byte, and DisplayTestTypeToUse falls back to a value derived from the monitor-type
 * bit flags and test type id. All instances share the encryption utility and four static flags
 * declared here.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator,
        IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter,
        IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary,
        IKey, IRandomize
    {
        /// <summary>
        /// The sizes are written as multiples of 1024, so 100 * 1024 is 102,400, 1024 * 1024 is
        /// 1,048,576 and 200 * 1024 is 204,800. The object is public, so code outside the type can
        /// read the same limits.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits FtpTestUploadFileSizeLimits =
            new ConfigParameterIntegerLimits("FtpTestUploadFileSizeLimits", 100 * 1024, 1024 * 1024, 200 * 1024, 10);

        /// <summary>
        /// Same first and third values as the ordinary upload limits, but int.MaxValue replaces
        /// 1,048,576. A caller that should not be held to the 1 MiB figure picks this object
        /// instead of the one above.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits FtpTestUploadFileSizeLimitsForIgnoreFileSizeLimits =
            new ConfigParameterIntegerLimits("FtpTestUploadFileSizeLimitsForIgnoreFileSizeLimits", 100 * 1024,
                int.MaxValue, 200 * 1024, 10);

        /// <summary>
        /// Private, and used below to seed both the static default and the per-instance film-strip
        /// frequency. Its DefaultInt must already exist when those two initializers run.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits SnapshotFilmStripFreqLimits =
            new ConfigParameterIntegerLimits("CaptureSnapshotFilmStripFreq", 0, 30, 0);

        /// <summary>
        /// Static initializers in one file run in the order they are written. This line must stay
        /// below SnapshotFilmStripFreqLimits, or it would read a null field and type initialization
        /// would throw.
        /// </summary>
        private static readonly short DefaultCaptureSnapshotFilmStripFreq  = (short) SnapshotFilmStripFreqLimits.DefaultInt;
        /// <summary>
        /// Each new instance starts from the same DefaultInt as the static default. The int is cast
        /// to short here, so the configured default is expected to fit in a short.
        /// </summary>
        private short _captureSnapshotFilmStripFreq                 = (short) SnapshotFilmStripFreqLimits.DefaultInt;

        /// <summary>
        /// Each instance gets its own lock object. Code that locks on it only serializes work on
        /// the same test instance, not across instances.
        /// </summary>
        private object _lockRequestHeaders = new object();

        /// <summary>
        /// Matches a run of printable non-space ASCII characters (0x21 to 0x7E) that is followed by
        /// whitespace, without consuming the whitespace. In "Accept: text/html" the match is
        /// "Accept:", because the colon falls inside that range.
        /// </summary>
        private static readonly Regex RegexRequestKeyValueSeparatorSpace = new Regex("[\\x21-\\x7e]+(?=\\s)");
        /// <summary>
        /// Matches a run of printable non-space ASCII characters that is followed by a colon,
        /// without consuming the colon. Because + is greedy and the colon is itself in range,
        /// "a:b:c" matches "a:b", backing off only to the last colon.
        /// </summary>
        private static readonly Regex RegexRequestKeyValueSeparatorColon = new Regex("[\\x21-\\x7e]+(?=:)");
        /// <summary>
        /// Matches the literal two-character sequence "^=" anywhere in the input.
        /// </summary>
        private static readonly Regex RegexSetHeaderRequestBlock         = new Regex("\\^\\=");

        /// <summary>
        /// Every registration below runs during type initialization and passes true as its second
        /// argument. When the first argument is a shared word such as "Count" or "Has", the third
        /// argument tells the registrations apart. The strings do not always match the field names,
        /// so renaming a field leaves the registered key unchanged.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion                                              = RandomizeGlobals.RegisterParameter("Version", true);
        private static readonly RandomizeParameter RandomizeActualRuntime                                        = RandomizeGlobals.RegisterParameter("ActualRuntime", true);
        private static readonly RandomizeParameter RandomizeActualRuntimeSpanOffset                              = RandomizeGlobals.RegisterParameter("ActualRuntimeSpanOffset", true);
        private static readonly RandomizeParameter RandomizeAdditionalConfigurationData                          = RandomizeGlobals.RegisterParameter("AdditionalConfigurationData", true);
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTime                                   = RandomizeGlobals.RegisterParameter("ApiPostUrl_RealTime", true);
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeFormatType                         = RandomizeGlobals.RegisterParameter("ApiPostUrl_RealTimeFormatType", true);
        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert           = RandomizeGlobals.RegisterParameter("ApiPostUrl_RealTimeNumOfAttemptsBeforeAlert", true);
        /// <summary>
        /// Registered as "AuthenticationMethod" without the "TypeId" suffix that the field name
        /// carries. The same pattern holds for DnsQueryType, MonitorType, MonitorVersionType and
        /// TestType below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId                           = RandomizeGlobals.RegisterParameter("AuthenticationMethod", true);
        private static readonly RandomizeParameter RandomizeAuthenticationPassword                               = RandomizeGlobals.RegisterParameter("AuthenticationPassword", true);
        private static readonly RandomizeParameter RandomizeAuthenticationUserName                               = RandomizeGlobals.RegisterParameter("AuthenticationUserName", true);
        private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq                         = RandomizeGlobals.RegisterParameter("CaptureSnapshotFilmStripFreq", true);        
        private static readonly RandomizeParameter RandomizeCertificateData                                      = RandomizeGlobals.RegisterParameter("CertificateData", true);
        private static readonly RandomizeParameter RandomizeCertificateThumbprint                                = RandomizeGlobals.RegisterParameter("CertificateThumbprint", true);
        private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec                              = RandomizeGlobals.RegisterParameter("ContinuousFrequencyMSec", true);
        /// <summary>
        /// This is the first of the "Count" registrations, each keyed by the collection named in
        /// its third argument. For example, the third argument here is "AlertGroupItems".
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAlertGroupItems                                 = RandomizeGlobals.RegisterParameter("Count", true, "AlertGroupItems");
        private static readonly RandomizeParameter RandomizeCountApiRealTimeSummaryRequestHeaders                = RandomizeGlobals.RegisterParameter("Count", true, "ApiRealTimeSummaryRequestHeaders");
        private static readonly RandomizeParameter RandomizeCountApiRealTimeSummaryAlertGroupItems               = RandomizeGlobals.RegisterParameter("Count", true, "ApiRealTimeSummaryAlertGroupItems");
        private static readonly RandomizeParameter RandomizeCountAuthenticationTokens                            = RandomizeGlobals.RegisterParameter("Count", true, "AuthenticationTokens");
        private static readonly RandomizeParameter RandomizeCountAuthenticationUsernamePasswords                 = RandomizeGlobals.RegisterParameter("Count", true, "AuthenticationUsernamePasswords");
        /// <summary>
        /// The field says CustomTestDataElements, but the registered third argument is
        /// "CustomTestDataItems".
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountCustomTestDataElements                          = RandomizeGlobals.RegisterParameter("Count", true, "CustomTestDataItems");
        private static readonly RandomizeParameter RandomizeCountDivisionInsightIndicators                       = RandomizeGlobals.RegisterParameter("Count", true, "DivisionInsightIndicators");
        private static readonly RandomizeParameter RandomizeCountDivisionInsightTracepoints                      = RandomizeGlobals.RegisterParameter("Count", true, "DivisionInsightTracepoints");
        /// <summary>
        /// Registered under "MultiStepDependenciesFileReferenceMap", and the next line uses
        /// "MultiStepDependenciesFileMap". The field names alone do not show that mapping.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountFileReferences                                  = RandomizeGlobals.RegisterParameter("Count", true, "MultiStepDependenciesFileReferenceMap");
        private static readonly RandomizeParameter RandomizeCountFileData                                        = RandomizeGlobals.RegisterParameter("Count", true, "MultiStepDependenciesFileMap");
        /// <summary>
        /// Unlike its neighbours this one is internal, so other types in the same assembly can
        /// reach it directly.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeCountNodeToNodeInfo                                  = RandomizeGlobals.RegisterParameter("Count", true, "NodeToNodeInfo");
        private static readonly RandomizeParameter RandomizeCountRequestHeaders                                  = RandomizeGlobals.RegisterParameter("Count", true, "RequestHeaders");
        private static readonly RandomizeParameter RandomizeCustomizedFormatData                                 = RandomizeGlobals.RegisterParameter("CustomizedFormatData", true);
        private static readonly RandomizeParameter RandomizeCustomizedFormatType                                 = RandomizeGlobals.RegisterParameter("CustomizedFormatType", true);
        private static readonly RandomizeParameter RandomizeDisplayTestType                                      = RandomizeGlobals.RegisterParameter("DisplayTestType", true);
        private static readonly RandomizeParameter RandomizeDivisionIdModulo                                     = RandomizeGlobals.RegisterParameter("DivisionIdModulo", true);
        private static readonly RandomizeParameter RandomizeDivisionParentId                                     = RandomizeGlobals.RegisterParameter("DivisionParentId", true);
        private static readonly RandomizeParameter RandomizeDivisionParentType                                   = RandomizeGlobals.RegisterParameter("DivisionParentType", true);
        private static readonly RandomizeParameter RandomizeDnsQueryAttempts                                     = RandomizeGlobals.RegisterParameter("DnsQueryAttempts", true);
        private static readonly RandomizeParameter RandomizeDnsQueryTimeout                                      = RandomizeGlobals.RegisterParameter("DnsQueryTimeout", true);
        private static readonly RandomizeParameter RandomizeDnsQueryTypeId                                       = RandomizeGlobals.RegisterParameter("DnsQueryType", true);
        private static readonly RandomizeParameter RandomizeDscpValue                                            = RandomizeGlobals.RegisterParameter("DscpValue", true);
        private static readonly RandomizeParameter RandomizeEcnValue                                             = RandomizeGlobals.RegisterParameter("EcnValue", true);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId                          = RandomizeGlobals.RegisterParameter("EmulatedPlusUserAgentType", true);
        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentString                          = RandomizeGlobals.RegisterParameter("EmulatedPlusUserAgentString", true);
        private static readonly RandomizeParameter RandomizeExpectedRuntime                                      = RandomizeGlobals.RegisterParameter("ExpectedRuntime", true);
        private static readonly RandomizeParameter RandomizeFtpTestBitFlags                                      = RandomizeGlobals.RegisterParameter("FtpTestBitFlags", true);
        private static readonly RandomizeParameter RandomizeFtpTestUploadFileSize                                = RandomizeGlobals.RegisterParameter("FtpTestUploadFileSize", true);
        /// <summary>
        /// This begins the "Has" registrations, which are distinguished by their third argument.
        /// Some of those strings use different casing from the field, for example "DSCPValue" and
        /// "ECNValue".
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasBandwidthThrottleSettings                         = RandomizeGlobals.RegisterParameter("Has", true, "BandwidthThrottleSettings");
        private static readonly RandomizeParameter RandomizeHasDisplayTestType                                   = RandomizeGlobals.RegisterParameter("Has", true, "DisplayTestType");
        private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts                                  = RandomizeGlobals.RegisterParameter("Has", true, "DnsQueryAttempts");
        private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout                                   = RandomizeGlobals.RegisterParameter("Has", true, "DnsQueryTimeout");
        private static readonly RandomizeParameter RandomizeHasDscpValue                                         = RandomizeGlobals.RegisterParameter("Has", true, "DSCPValue");
        private static readonly RandomizeParameter RandomizeHasEcnValue                                          = RandomizeGlobals.RegisterParameter("Has", true, "ECNValue");
        private static readonly RandomizeParameter RandomizeHasMiniHarLog                                        = RandomizeGlobals.RegisterParameter("Has", true, "MiniHarLog");
        private static readonly RandomizeParameter RandomizeHasPingOverride                                      = RandomizeGlobals.RegisterParameter("Has", true, "PingOverride");
        private static readonly RandomizeParameter RandomizeHasRequestPostData                                   = RandomizeGlobals.RegisterParameter("Has", true, "RequestPostData");
        private static readonly RandomizeParameter RandomizeHasCertificateData                                   = RandomizeGlobals.RegisterParameter("Has", true, "CertificateData");
        private static readonly RandomizeParameter RandomizeHasCertificateThumbprint                             = RandomizeGlobals.RegisterParameter("Has", true, "CertificateThumbprint");
        private static readonly RandomizeParameter RandomizeHasPublicKeyThumbprint                               = RandomizeGlobals.RegisterParameter("Has", true, "PublicKeyThumbprint");
        private static readonly RandomizeParameter RandomizeHeight                                               = RandomizeGlobals.RegisterParameter("Height", true);
        private static readonly RandomizeParameter RandomizeHttpSettingsId                                       = RandomizeGlobals.RegisterParameter("HttpSettingsId", true);
        private static readonly RandomizeParameter RandomizeId                                                   = RandomizeGlobals.RegisterParameter("Id", true);
        private static readonly RandomizeParameter RandomizeInsightId                                            = RandomizeGlobals.RegisterParameter("InsightId", true);
        private static readonly RandomizeParameter RandomizeInsightToken                                         = RandomizeGlobals.RegisterParameter("InsightToken", true);
        private static readonly RandomizeParameter RandomizeInstantaneousIdModulo                                = RandomizeGlobals.RegisterParameter("InstantaneousIdModulo", true);
        private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat                       = RandomizeGlobals.RegisterParameter("IsSelfZonePatternInRegexFormat", true);
        private static readonly RandomizeParameter RandomizeIsUsingCloudStorage                                  = RandomizeGlobals.RegisterParameter("IsUsingCloudStorage", true);
        private static readonly RandomizeParameter RandomizeLastHopProbeCount                                    = RandomizeGlobals.RegisterParameter("LastHopProbeCount", true);
        private static readonly RandomizeParameter RandomizeMaxDownloadBytes                                     = RandomizeGlobals.RegisterParameter("MaxDownloadBytes", true);
        private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride                            = RandomizeGlobals.RegisterParameter("MaxStepRuntimeSecOverride", true);
        private static readonly RandomizeParameter RandomizeMonitorTypeId                                        = RandomizeGlobals.RegisterParameter("MonitorType", true);
        private static readonly RandomizeParameter RandomizeMonitorVersion                                       = RandomizeGlobals.RegisterParameter("MonitorVersion", true);
        private static readonly RandomizeParameter RandomizeMonitorVersionId                                     = RandomizeGlobals.RegisterParameter("MonitorVersionId", true);
        private static readonly RandomizeParameter RandomizeMonitorVersionTypeId                                 = RandomizeGlobals.RegisterParameter("MonitorVersionType", true);
        private static readonly RandomizeParameter RandomizePingsPerHop                                          = RandomizeGlobals.RegisterParameter("PingsPerHop", true);
        private static readonly RandomizeParameter RandomizePingAttempts                                         = RandomizeGlobals.RegisterParameter("PingAttempts", true);
        private static readonly RandomizeParameter RandomizePingBufferSize                                       = RandomizeGlobals.RegisterParameter("PingBufferSize", true);
        private static readonly RandomizeParameter RandomizePingOverride                                         = RandomizeGlobals.RegisterParameter("PingOverride", true);
        private static readonly RandomizeParameter RandomizePlaybackTime                                         = RandomizeGlobals.RegisterParameter("PlaybackTime", true);
        private static readonly RandomizeParameter RandomizePublicKeyThumbprint                                  = RandomizeGlobals.RegisterParameter("PublicKeyThumbprint", true);
        private static readonly RandomizeParameter RandomizePublishMessage                                       = RandomizeGlobals.RegisterParameter("PublishMessage", true);
        private static readonly RandomizeParameter RandomizePublishTopic                                         = RandomizeGlobals.RegisterParameter("PublishTopic", true);
        private static readonly RandomizeParameter RandomizeReportWindowTime5MinuteIntervalAgo                   = RandomizeGlobals.RegisterParameter("ReportWindowTime5MinuteIntervalAgo", true);
        private static readonly RandomizeParameter RandomizeRequestPostData                                      = RandomizeGlobals.RegisterParameter("RequestPostData", true);
        private static readonly RandomizeParameter RandomizeRequestPostDataFormatType                            = RandomizeGlobals.RegisterParameter("RequestPostDataFormatType", true);
        private static readonly RandomizeParameter RandomizeRunMinutesFrequency                                  = RandomizeGlobals.RegisterParameter("RunMinutesFrequency", true);
        private static readonly RandomizeParameter RandomizeSubscribeTopic                                       = RandomizeGlobals.RegisterParameter("SubscribeTopic", true);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId                                  = RandomizeGlobals.RegisterParameter("SyntheticLocationId", true);
        private static readonly RandomizeParameter RandomizeSelfZonePattern                                      = RandomizeGlobals.RegisterParameter("SelfZonePattern", true);
        private static readonly RandomizeParameter RandomizeSelfZoneRegexFlag                                    = RandomizeGlobals.RegisterParameter("SelfZoneRegexFlag", true);
        private static readonly RandomizeParameter RandomizeTestBitFlags                                         = RandomizeGlobals.RegisterParameter("TestBitFlags", true);
        private static readonly RandomizeParameter RandomizeTestName                                             = RandomizeGlobals.RegisterParameter("TestName", true);
        private static readonly RandomizeParameter RandomizeTestTypeId                                           = RandomizeGlobals.RegisterParameter("TestType", true);
        private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops                    = RandomizeGlobals.RegisterParameter("ThresholdForContinuousFailingHops", true);
        private static readonly RandomizeParameter RandomizeUrl                                                  = RandomizeGlobals.RegisterParameter("Url", true);
        private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride                             = RandomizeGlobals.RegisterParameter("WaitForNoRequestOverride", true);
        private static readonly RandomizeParameter RandomizeWidth                                                = RandomizeGlobals.RegisterParameter("Width", true);
        private static readonly RandomizeParameter RandomizeApiTransactionScriptType                             = RandomizeGlobals.RegisterParameter("ApiTransactionScriptType", true);
        private static readonly RandomizeParameter RandomizeHasLabels                                            = RandomizeGlobals.RegisterParameter("Has", true, "Labels");
        private static readonly RandomizeParameter RandomizeHasProxyConfigs                                      = RandomizeGlobals.RegisterParameter("Has", true, "ProxyConfigs");

        /// <summary>
        /// A single static instance, shared by every test object and by any code in the assembly.
        /// The field is not readonly, so assigning it replaces the shared utility for all users.
        /// The cipher is set to ECB mode, in which each block is encrypted on its own with no
        /// initialization vector.
        /// </summary>
        internal static EncryptUtility EncryptSymmetricRinjdael =
            new EncryptUtility(new RijndaelManaged { Mode = CipherMode.ECB });

        /// <summary>
        /// Maps the Version byte to a number, either from a per-version JsonSizeV* member or from a
        /// literal. The property is virtual, so a derived type can supply its own mapping.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                // Version is read once into a local, so the switch and the fallback below both
                // work on the same value.
                byte version = Version;
                switch (version)
                {
                    // Versions 0 and 1 share the V1 value.
                    case 0:
                    case 1:
                        return JsonSizeV1;
                    case 2:
                        return JsonSizeV2;
                    case 3:
                        return JsonSizeV3;
                    case 4:
                        return JsonSizeV4;
                    case 5:
                        return JsonSizeV5;
                    case 6:
                        return JsonSizeV6;
                    case 7:
                        return JsonSizeV7;
                    // Versions 8 and 9 return the literal 36. Similarly, 11 and 12 return 40, 16
                    // returns 48, and 19 and 20 return 50.
                    case 8:
                        return 36;
                    case 9:
                        return 36;
                    case 10:
                        return JsonSizeV10;
                    case 11:
                        return 40;
                    case 12:
                        return 40;
                    case 13:
                        return JsonSizeV13;
                    case 14:
                        return JsonSizeV14;
                    case 15:
                        return JsonSizeV15;
                    case 16:
                        return 48;
                    case 17:
                        return JsonSizeV17;
                    case 18:
                        return JsonSizeV18;
                    case 19:
                        return 50;
                    case 20:
                        return 50;
                    case 21:
                        return JsonSizeV21;
                    case 22:
                        return JsonSizeV22;
                    // Versions 23 through 27 all return the literal 52.
                    case 23:
                        return 52;
                    case 24:
                        return 52;
                    case 25:
                        return 52;
                    case 26:
                        return 52;
                    case 27:
                        return 52;
                    case 28:
                        return JsonSizeV28;
                    case 29:
                        return JsonSizeV29;
                    case 30:
                        return JsonSizeV30;
                }

                // Reached for any version above 30. For example, version 35 is not in the switch
                // and 35 <= 38, so it gets JsonSizeV30. Version 39, or any value up to 255, gets
                // JsonSizeV31.
                return version <= 38 ? JsonSizeV30 : JsonSizeV31;
            }
        }

        /// <summary>
        /// The key is the test's URL field, so two instances with the same URL produce equal keys.
        /// </summary>
        public object Key
        {
            get
            {
                return this._url;
            }
        }

        /// <summary>
        /// A null list counts as 0 entries rather than throwing.
        /// </summary>
        public int CountChildHostPatterns
        {
            get
            {
                return this._listChildHostPatternRequestHeaders == null ? 0 : this._listChildHostPatternRequestHeaders.Count;
            }
        }

        /// <summary>
        /// Nullable, so "not set" can be told apart from any real enum value. When it is null,
        /// DisplayTestTypeToUse computes a value instead.
        /// </summary>
        [DataMember]
        public AvailableDisplayTestType? DisplayTestType { get; set; }

        /// <summary>
        /// Never returns null. An explicitly set DisplayTestType wins, and otherwise the value is
        /// derived from the stored flags and test type id.
        /// </summary>
        public AvailableDisplayTestType DisplayTestTypeToUse
        {
            get
            {
                // The fallback first turns _monitorTypeBitFlags into a monitor type, passing false
                // as the second argument. It then casts _testTypeId to AvailableTestType and hands
                // both to GetDisplayTestType.
                return this.DisplayTestType
                    ?? SyntheticUtility.GetDisplayTestType(
                        SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(this._monitorTypeBitFlags, false), (AvailableTestType) this._testTypeId);
            }
        }

        /// <summary>
        /// Returns the stored dictionary reference itself; no copy is made here.
        /// </summary>
        public IDictionary<string, string> DnsOverridesDictionary
        {
            get
            {
                return this._dictionaryDnsOverrides;
            }
        }

        /// <summary>
        /// Returns the stored list of regex/replacement pairs as it is; no copy is made here.
        /// </summary>
        public IList<KeyValuePair<Regex, string>> DnsPreparedRegexOverrides
        {
            get { return this._listDnsPreparedRegexOverrides; }
        }

        /// <summary>
        /// Returns the stored resolver address as it is.
        /// </summary>
        public IPAddress DnsResolverOverride
        {
            get
            {
                return this._dnsResolverOverride;
            }
        }

        /// <summary>
        /// Only checks that the list exists, so this can be true while CountChildHostPatterns is 0
        /// for an empty list.
        /// </summary>
        public bool HasChildHostPatterns
        {
            get
            {
                return this._listChildHostPatternRequestHeaders != null; 
            }
        }

        /// <summary>
        /// Returns a flag that is stored in a field rather than recomputed from the requests on
        /// each call.
        /// </summary>
        public bool HasRequestsWithBlock
        {
            get
            {
                return this._hasRequestsWithBlock;
            }
        }

        /// <summary>
        /// Like HasRequestsWithBlock, this returns a stored flag and does not scan the requests.
        /// </summary>
        public bool HasRequestsWithDelay
        {
            get
            {
                return this._hasRequestsWithDelay;
            }
        }

        /// <summary>
        /// A byte, so the group number ranges from 0 to 255.
        /// </summary>
        public byte MonitorGroupNumber { get; set; }

        /// <summary>
        /// Computed on every read by passing the stored method type id to GetHttpMethodTypeString.
        /// </summary>
        public string HttpMethodTypeString
        {
            get
            {
                return GetHttpMethodTypeString(this._httpMethodTypeId);
            }
        }

        /// <summary>
        /// Marked IgnoreDataMember, so data-contract serialization leaves this identifier out.
        /// </summary>
        [IgnoreDataMember]
        public string InstantTestNodeIdentifier
        {
            get { return this._instantTestNodeIdentifier; }
            set { this._instantTestNodeIdentifier = value; }
        }

        /// <summary>
        /// Exposes the stored list reference with no setter, so callers can change its contents but
        /// cannot replace the list.
        /// </summary>
        public List<RegexPair> ListSelfZoneRegexes
        {
            get { return this._listSelfZoneRegexes; }
        }

        /// <summary>
        /// A plain pass-through to the backing field, with no validation on set.
        /// </summary>
        public SyntheticNodeStreamingTestResultsData StreamingResultsData
        {
            get { return this._streamingResultsData; }
            set { this._streamingResultsData = value; }
        }

        /// <summary>
        /// Another named integer-limits object. Its name and arguments carry "Seconds", and it uses
        /// only three integers after the name, where the file-size limits pass four.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterAlertTriggerRecentChangeThresholdSecondsLimits =
            new ConfigParameterIntegerLimits("AlertTriggerRecentChangeThresholdSeconds", 60, 300, 300);

        /// <summary>
        /// A named limits object for the default playback time, set up with the same three-integer
        /// form as the threshold limits above.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDefaultPlaybackTimeSecLimits =
            new ConfigParameterIntegerLimits("DefaultPlaybackTimeSec", 15, 300, 15);

        /// <summary>
        /// This flag and the three below it are static, so one value applies to every instance in
        /// the process. Each one stays false until something assigns it.
        /// </summary>
        private static bool _applyClientSettingsForCaptureSettings;

        private static bool _applyClientSettingsForMonitorTypes;

        private static bool _applyClientSettingsForNetworkTypes;

        /// <summary>
        /// Static like the flags above it, so setting it affects every test instance at once.
        /// </summary>
        private static bool _forceWifi;

        /// <summary>
        /// The body is empty, but the field initializers above still run first, including the
        /// film-strip default and the per-instance lock object. After them the parameterless base
        /// constructor runs.
        /// </summary>
        public SyntheticNodeTest()
        {
        }
    }
}
