/*
 * Describes one synthetic test's settings: ids and division placement, run times, target URL and
 * HTTP options, authentication and certificate bytes, DNS, ping and hop-probe values, topics, and
 * the headers, labels, alert group items, proxies, files and custom data attached to it.
 * ISyntheticNodeTest exposes them read-only with IReadOnlyList and IReadOnlyDictionary
 * collections. ISyntheticNodeTestMutable repeats every member with a setter and plain IList and
 * IDictionary collections. It does not extend the read-only interface, so a class serving both
 * roles must implement each.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ISyntheticNodeTest {
        /// <summary>
        /// ActualRuntime, ExpectedRuntime and ReportWindowTime are separate DateTime values, and
        /// nothing here relates them to each other or to ActualRuntimeSpanOffset; the DateTime type
        /// does not fix UTC or local time.
        /// </summary>
        DateTime ActualRuntime { get; }
        TimeSpan ActualRuntimeSpanOffset { get; }
        string AdditionalConfigurationData { get; }
        string ApiPostUrlRealTime { get; }
        Enumerations.AvailableApiPostFormatType ApiPostUrlRealTimeFormatType { get; }
        /// <summary>
        /// As a byte, this attempt count runs from 0 to 255.
        /// </summary>
        byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; }
        /// <summary>
        /// Nullable, unlike AuthenticationMethodTypeId and the other enum settings, so a test can
        /// leave the script type unset.
        /// </summary>
        Enumerations.AvailableApiTransactionScriptType? ApiTransactionScriptType { get; }
        Enumerations.AvailableAuthenticationMethodType AuthenticationMethodTypeId { get; }
        /// <summary>
        /// The authentication and certificate members are byte arrays, and an array's elements stay
        /// writable through its getter, so the read-only interface does not prevent in-place
        /// changes to this data.
        /// </summary>
        byte[] AuthenticationPassword { get; }
        byte[] AuthenticationPasswordKey { get; }
        byte[] AuthenticationUserNameEncrypted { get; }
        IFeederBandwidthThrottleSettings BandwidthThrottleSettings { get; }
        /// <summary>
        /// CaptureSnapshotFilmStripFreq and ContinuousFrequencyMSec are shorts, capping them at
        /// 32,767; in milliseconds that is about 32.8 seconds.
        /// </summary>
        short CaptureSnapshotFilmStripFreq { get; }
        byte[] CertificateData { get; }
        byte[] CertificateThumbprint { get; }
        short ContinuousFrequencyMSec { get; }
        string CustomizedFormatData { get; }
        Enumerations.AvailableApiPostFormatType CustomizedFormatType { get; }
        /// <summary>
        /// Authentication, insight and file-reference lookups are keyed by string, while
        /// DictionaryFileData alone is keyed by int; the read-only dictionary type offers no Add or
        /// Remove.
        /// </summary>
        IReadOnlyDictionary<string, IFeederAuthentication> DictionaryAuthentication { get; }
        IReadOnlyDictionary<string, IFeederAuthentication> DictionaryAuthenticationTokens { get; }
        IReadOnlyDictionary<string, int> DictionaryDivisionInsightIndicators { get; }
        IReadOnlyDictionary<string, int> DictionaryDivisionInsightTracepoints { get; }
        IReadOnlyDictionary<int, IFileReferenceData> DictionaryFileData { get; }
        IReadOnlyDictionary<string, IFeederFileReference> DictionaryFileReferences { get; }
        /// <summary>
        /// DivisionId is an int while DivisionParentId is a long, so a parent id above
        /// 2,147,483,647 cannot be stored in DivisionId.
        /// </summary>
        int DivisionId { get; }
        long DivisionParentId { get; }
        Enumerations.AvailableObjectType DivisionParentType { get; }
        byte? DnsQueryAttempts { get; }
        short? DnsQueryTimeout { get; }
        Enumerations.AvailableDnsQueryType DnsQueryTypeId { get; }
        /// <summary>
        /// Only the byte and sbyte types bound these values, and no narrower range is checked here;
        /// EcnValue is a nullable sbyte, but ITraceRouteData stores it as a nullable byte.
        /// </summary>
        byte DscpValue { get; }
        sbyte? EcnValue { get; }
        string EmulatedPlusUserAgentString { get; }
        Enumerations.AvailableUserAgentType EmulatedPlusUserAgentType { get; }
        DateTime ExpectedRuntime { get; }
        Enumerations.AvailableFtpTestFlag FtpTestBitFlags { get; }
        int FtpTestUploadFileSize { get; }
        byte GroupNumber { get; }
        /// <summary>
        /// Height and Width are shorts, each at most 32,767.
        /// </summary>
        short Height { get; }
        Enumerations.AvailableTestHttpMethod HttpMethodTypeId { get; }
        Enumerations.AvailableHttpTestSettings HttpSettingsId { get; }
        long InstantaneousId { get; }
        bool IsMivoRia { get; }
        /// <summary>
        /// IsSelfZonePatternInRegexFormat and SelfZoneRegexFlag are separate from SelfZonePattern,
        /// and nothing here ties the bool or the flag to the pattern's text.
        /// </summary>
        bool IsSelfZonePatternInRegexFormat { get; }
        bool IsUsingCloudStorageOverride { get; }
        /// <summary>
        /// LastHopProbeCount, PingsPerHop and ThresholdForContinuousFailingHops are sbytes from
        /// -128 to 127, so the type does not exclude negative counts.
        /// </summary>
        sbyte LastHopProbeCount { get; }
        /// <summary>
        /// Alert group items and request headers each come in two lists of the same element type,
        /// one general and one for the ApiRealTimeSummary path, held as separate members.
        /// </summary>
        IReadOnlyList<IFeederAlertGroupItem> ListAlertGroupItems { get; }
        IReadOnlyList<IFeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems { get; }
        IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight> ListApiRealTimeSummaryRequestHeaders { get; }
        IReadOnlyList<IFeederCustomTestDataElementFlyweight> ListCustomTestDataElements { get; }
        IReadOnlyList<IFeederLabel> ListLabels { get; }
        IReadOnlyList<INodeToNodeInfo> ListNodeToNodeInfo { get; }
        IReadOnlyList<IFeederProxyConfig> ListProxyConfig { get; }
        IReadOnlyList<IFeederAssociatedRequestHeaderFlyweight> ListRequestHeaders { get; }
        /// <summary>
        /// As an int, MaxDownloadBytes cannot exceed 2,147,483,647 bytes, just under 2 GiB;
        /// FtpTestUploadFileSize has the same int limit.
        /// </summary>
        int MaxDownloadBytes { get; }
        short MaxStepRuntimeSecOverride { get; }
        IMiniHarLog MiniHarLogObject { get; }
        Enumerations.AvailableMonitorTypeFlags MonitorTypeBitFlags { get; }
        string MonitorVersion { get; }
        int? MonitorVersionId { get; }
        Enumerations.AvailableApplicationVersionType? MonitorVersionType { get; }
        short PingAttempts { get; }
        short PingBufferSize { get; }
        string PingOverride { get; }
        sbyte PingsPerHop { get; }
        byte PlaybackTime { get; }
        byte[] PublicKeyThumbprint { get; }
        string PublishMessage { get; }
        string PublishTopic { get; }
        DateTime ReportWindowTime { get; }
        string RequestPostData { get; }
        Enumerations.AvailableTextFormatType RequestPostDataFormatType { get; }
        /// <summary>
        /// RunMinutesFrequency is an int, unlike the short millisecond frequency, so it is not
        /// capped at 32,767.
        /// </summary>
        int RunMinutesFrequency { get; }
        string SelfZonePattern { get; }
        Enumerations.AvailableRegexFlag SelfZoneRegexFlag { get; }
        string SubscribeTopic { get; }
        /// <summary>
        /// SyntheticLocationId is a short here but an int in IWebPageTestMachineDiagnostics and
        /// IWebPageTestQueueOld, so copying from those needs an explicit cast; in an unchecked
        /// context 40,000 becomes -25,536.
        /// </summary>
        short SyntheticLocationId { get; }
        Enumerations.AvailableTestFlag TestBitFlags { get; }
        long TestId { get; }
        long TestIdDeprecated { get; }
        string TestName { get; }
        Enumerations.AvailableTestType TestTypeId { get; }
        byte TestVersion { get; }
        sbyte ThresholdForContinuousFailingHops { get; }
        string Url { get; }
        byte Version { get; }
        short WaitForNoRequestOverride { get; }
        short Width { get; }
    }

    public interface ISyntheticNodeTestMutable {
        DateTime ActualRuntime { get; set; }
        TimeSpan ActualRuntimeSpanOffset { get; set; }
        string AdditionalConfigurationData { get; set; }
        string ApiPostUrlRealTime { get; set; }
        Enumerations.AvailableApiPostFormatType ApiPostUrlRealTimeFormatType { get; set; }
        byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }
        Enumerations.AvailableApiTransactionScriptType? ApiTransactionScriptType { get; set; }
        Enumerations.AvailableAuthenticationMethodType AuthenticationMethodTypeId { get; set; }
        byte[] AuthenticationPassword { get; set; }
        byte[] AuthenticationPasswordKey { get; set; }
        byte[] AuthenticationUserNameEncrypted { get; set; }
        IFeederBandwidthThrottleSettings BandwidthThrottleSettings { get; set; }
        short CaptureSnapshotFilmStripFreq { get; set; }
        byte[] CertificateData { get; set; }
        byte[] CertificateThumbprint { get; set; }
        short ContinuousFrequencyMSec { get; set; }
        string CustomizedFormatData { get; set; }
        Enumerations.AvailableApiPostFormatType CustomizedFormatType { get; set; }
        IDictionary<string, IFeederAuthentication> DictionaryAuthentication { get; set; }
        IDictionary<string, IFeederAuthentication> DictionaryAuthenticationTokens { get; set; }
        IDictionary<string, int> DictionaryDivisionInsightIndicators { get; set; }
        IDictionary<string, int> DictionaryDivisionInsightTracepoints { get; set; }
        IDictionary<int, IFileReferenceData> DictionaryFileData { get; set; }
        IDictionary<string, IFeederFileReference> DictionaryFileReferences { get; set; }
        int DivisionId { get; set; }
        long DivisionParentId { get; set; }
        Enumerations.AvailableObjectType DivisionParentType { get; set; }
        byte? DnsQueryAttempts { get; set; }
        short? DnsQueryTimeout { get; set; }
        Enumerations.AvailableDnsQueryType DnsQueryTypeId { get; set; }
        byte DscpValue { get; set; }
        sbyte? EcnValue { get; set; }
        string EmulatedPlusUserAgentString { get; set; }
        Enumerations.AvailableUserAgentType EmulatedPlusUserAgentType { get; set; }
        DateTime ExpectedRuntime { get; set; }
        Enumerations.AvailableFtpTestFlag FtpTestBitFlags { get; set; }
        int FtpTestUploadFileSize { get; set; }
        byte GroupNumber { get; set; }
        short Height { get; set; }
        Enumerations.AvailableTestHttpMethod HttpMethodTypeId { get; set; }
        Enumerations.AvailableHttpTestSettings HttpSettingsId { get; set; }
        long InstantaneousId { get; set; }
        bool IsMivoRia { get; set; }
        bool IsSelfZonePatternInRegexFormat { get; set; }
        bool IsUsingCloudStorageOverride { get; set; }
        sbyte LastHopProbeCount { get; set; }
        /// <summary>
        /// These IList setters replace a whole list. IList&lt;T&gt; does not inherit
        /// IReadOnlyList&lt;T&gt;, so a class implementing both interfaces must bridge the two
        /// collection types itself.
        /// </summary>
        IList<IFeederAlertGroupItem> ListAlertGroupItems { get; set; }
        IList<IFeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems { get; set; }
        IList<IFeederAssociatedRequestHeaderFlyweight> ListApiRealTimeSummaryRequestHeaders { get; set; }
        IList<IFeederCustomTestDataElementFlyweight> ListCustomTestDataElements { get; set; }
        IList<IFeederLabel> ListLabels { get; set; }
        IList<INodeToNodeInfo> ListNodeToNodeInfo { get; set; }
        IList<IFeederProxyConfig> ListProxyConfig { get; set; }
        IList<IFeederAssociatedRequestHeaderFlyweight> ListRequestHeaders { get; set; }
        int MaxDownloadBytes { get; set; }
        short MaxStepRuntimeSecOverride { get; set; }
        IMiniHarLog MiniHarLogObject { get; set; }
        Enumerations.AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
        string MonitorVersion { get; set; }
        int? MonitorVersionId { get; set; }
        Enumerations.AvailableApplicationVersionType? MonitorVersionType { get; set; }
        short PingAttempts { get; set; }
        short PingBufferSize { get; set; }
        string PingOverride { get; set; }
        sbyte PingsPerHop { get; set; }
        byte PlaybackTime { get; set; }
        byte[] PublicKeyThumbprint { get; set; }
        string PublishMessage { get; set; }
        string PublishTopic { get; set; }
        DateTime ReportWindowTime { get; set; }
        string RequestPostData { get; set; }
        Enumerations.AvailableTextFormatType RequestPostDataFormatType { get; set; }
        int RunMinutesFrequency { get; set; }
        string SelfZonePattern { get; set; }
        Enumerations.AvailableRegexFlag SelfZoneRegexFlag { get; set; }
        string SubscribeTopic { get; set; }
        short SyntheticLocationId { get; set; }
        Enumerations.AvailableTestFlag TestBitFlags { get; set; }
        long TestId { get; set; }
        long TestIdDeprecated { get; set; }
        string TestName { get; set; }
        Enumerations.AvailableTestType TestTypeId { get; set; }
        byte TestVersion { get; set; }
        sbyte ThresholdForContinuousFailingHops { get; set; }
        string Url { get; set; }
        byte Version { get; set; }
        short WaitForNoRequestOverride { get; set; }
        short Width { get; set; }
    }
}
