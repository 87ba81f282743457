/*
 * Defines the string keys the monitoring agent uses to name test settings, result values, error
 * codes and test scheme identifiers. Shared keys sit in two dotted trees, "common.test." for
 * settings and "common.results." for results and errors. Each "cp-" scheme adds its own settings,
 * results and error keys under its identifier. Most keys are built by joining private or internal
 * prefix constants with a suffix, so renaming a prefix moves every key built on it. There are no
 * methods and no state. Because every member is a const, code that uses a key gets its value
 * copied in when it is built, so changing a value also means rebuilding that code.
 */
using System;
using System.Linq;

namespace MivoRia.Agent.Monitor.Domain
{
    /// <summary>
    /// Constant identifiers for test settings, results and errors of the agent's test schemes.
    /// </summary>
    public static class TemporaryTestValueIdConstants
    {
        #region "AgentTest Constants"

        /// <summary>
        /// Root of the shared setting keys. It is internal, so other types in this assembly can
        /// build more keys from it, while code outside sees only the finished keys. Each key is a
        /// plain join of strings, so CommonTestId reads "common.test.test-id".
        /// </summary>
        internal const string CommonTestPrefix = "common.test.";
        public const string CommonAuthCertificates = CommonTestPrefix + "auth-certificates";
        /// <summary>
        /// The value uses the short form "dns-addr-select-strategy", so the full key is
        /// "common.test.dns-addr-select-strategy". Anything that matches the literal text must use
        /// that spelling, not the longer constant name.
        /// </summary>
        public const string CommonDnsAddressSelectionStrategy = CommonTestPrefix + "dns-addr-select-strategy";
        public const string CommonTestId = CommonTestPrefix + "test-id";
        public const string CommonMaxStepTime = CommonTestPrefix + "max-step-time";
        /// <summary>
        /// The value says "max-downloads-bytes", with a plural "downloads", giving
        /// "common.test.max-downloads-bytes". It is a different key from CommonMaxBytesRequest
        /// below, which reads "common.test.max-bytes-request".
        /// </summary>
        public const string CommonMaxDownloadBytes = CommonTestPrefix + "max-downloads-bytes";
        public const string CommonMaxBytesRequest = CommonTestPrefix + "max-bytes-request";
        /// <summary>
        /// The network settings use flat names under the common prefix with a "network-" word, not
        /// a nested "network." prefix. For example, this key is
        /// "common.test.network-check-cert-revocation".
        /// </summary>
        public const string CommonNetworkCheckCertificateRevocation = CommonTestPrefix + "network-check-cert-revocation";
        public const string CommonNetworkEncryptionPolicy = CommonTestPrefix + "network-encryption-policy";
        /// <summary>
        /// CommonNetworkPort and CommonNetworkSecurePort are separate keys
        /// ("common.test.network-port" and "common.test.network-secure-port"), so a test can hold a
        /// plain port and a secure port at the same time.
        /// </summary>
        public const string CommonNetworkPort = CommonTestPrefix + "network-port";
        public const string CommonNetworkReadBufferSize = CommonTestPrefix + "network-read-buffer-size";
        public const string CommonNetworkSecurePort = CommonTestPrefix + "network-secure-port";
        public const string CommonNetworkSecureProtocols = CommonTestPrefix + "network-secure-protocols";
        public const string CommonNetworkSendAndRecvTimeout = CommonTestPrefix + "network-send-recv-timeout";
        /// <summary>
        /// CommonPassword and CommonUserName share the "auth-" word with CommonAuthCertificates but
        /// are still flat names. They resolve to "common.test.auth-password" and
        /// "common.test.auth-username".
        /// </summary>
        public const string CommonPassword = CommonTestPrefix + "auth-password";
        /// <summary>
        /// Code that references the constant below is flagged as using an obsolete member, with a
        /// message pointing to CommonSendDataBytes. The two values differ
        /// ("common.test.request-post-data" and "common.test.send-data-bytes"), so they are not
        /// aliases for the same key.
        /// </summary>
        [Obsolete("Deprecated test setting. Use \"CommonSendDataBytes\" instead. This setting will be removed during Q1 2019.")]
        public const string CommonRequestPostData = CommonTestPrefix + "request-post-data"; 
        /// <summary>
        /// This is the replacement for the obsolete post-data key above. It resolves to
        /// "common.test.send-data-bytes".
        /// </summary>
        public const string CommonSendDataBytes = CommonTestPrefix + "send-data-bytes"; 
        public const string CommonUserName = CommonTestPrefix + "auth-username";
        /// <summary>
        /// Resolves to "common.test.max-log-dump-length".
        /// </summary>
        public const string CommonMaxLogDumpLength = CommonTestPrefix + "max-log-dump-length";

        // Deprecated single string setting to select tests.
        public const string MonitorTypeId = CommonTestPrefix + "legacy.monitor-type-id";

        #region "Common Web Test Settings"

        /// <summary>
        /// Private prefix for the web settings, giving "common.test.web.". Code outside this class
        /// sees only the finished keys built from it.
        /// </summary>
        private const string CommonWebTestPrefix = CommonTestPrefix + "web.";
        /// <summary>
        /// Resolves to "common.test.web.connect-timeout". It is distinct from any network timeout
        /// key, which sits one level higher without the "web." segment.
        /// </summary>
        public const string CommonWebConnectTimeout = CommonWebTestPrefix + "connect-timeout";
        public const string CommonWebMaxRedirectionsAllowed = CommonWebTestPrefix + "max-redirections-allowed";
        public const string CommonWebMaxResponseHeaderLengthAllowed = CommonWebTestPrefix + "max-response-header-length";
        /// <summary>
        /// Resolves to "common.test.web.http-request-method".
        /// </summary>
        public const string CommonWebHttpProtocolRequestMethod = CommonWebTestPrefix + "http-request-method";
        public const string CommonWebUserAgent = CommonWebTestPrefix + "user-agent";
        /// <summary>
        /// The value uses the short word "enforce-hsts", so the key is
        /// "common.test.web.enforce-hsts".
        /// </summary>
        public const string CommonWebUseStrictTransportSecurity = CommonWebTestPrefix + "enforce-hsts";

        #endregion

        #region "Common Flag Test Setting"

        /// <summary>
        /// Internal prefix for the flag settings, "common.test.flag.". It lets other types in the
        /// assembly build flag keys under the same path.
        /// </summary>
        internal const string CommonTestFlagPrefix = CommonTestPrefix + "flag.";
        /// <summary>
        /// CommonDebugOnErrorFlag, CommonFlagIgnoreSslErrors and CommonVerifyOnErrorFlag are built
        /// on the flag prefix. For example, this one resolves to "common.test.flag.debug-on-error".
        /// </summary>
        public const string CommonDebugOnErrorFlag = CommonTestFlagPrefix + "debug-on-error";
        public const string CommonFlagIgnoreSslErrors = CommonTestFlagPrefix + "ignore-ssl-errors";
        public const string CommonVerifyOnErrorFlag = CommonTestFlagPrefix + "verify-on-error";
        /// <summary>
        /// The capture keys are built on CommonTestPrefix, not on CommonTestFlagPrefix, so their
        /// values have no "flag." segment. This one reads "common.test.capture-response-content".
        /// </summary>
        public const string CommonCaptureResponseContent = CommonTestPrefix + "capture-response-content";
        /// <summary>
        /// The capture keys come in threes: a base key, the same key with "-on-error", and the same
        /// key with "-on-error-page". For example, "common.test.capture-response-content-on-error".
        /// </summary>
        public const string CommonCaptureResponseContentOnError = CommonTestPrefix + "capture-response-content-on-error";
        public const string CommonCaptureResponseContentOnErrorPage = CommonTestPrefix + "capture-response-content-on-error-page";
        public const string CommonCaptureHeaders = CommonTestPrefix + "capture-headers";
        public const string CommonCaptureHeadersOnError = CommonTestPrefix + "capture-headers-on-error";
        public const string CommonCaptureHeadersOnErrorPage = CommonTestPrefix + "capture-headers-on-error-page";
        public const string CommonCaptureSnapshotFilmStrimp = CommonTestPrefix + "capture-snapshot-film-strimp";
        /// <summary>
        /// The final snapshot keys follow the same three-way pattern. The base
        /// "common.test.capture-snapshot-final" is extended with "-on-error" and "-on-error-page".
        /// </summary>
        public const string CommonCaptureSnapshotFinal = CommonTestPrefix + "capture-snapshot-final";
        public const string CommonCaptureSnapshotFinalOnError = CommonTestPrefix + "capture-snapshot-final-on-error";
        public const string CommonCaptureSnapshotFinalOnErrorPage = CommonTestPrefix + "capture-snapshot-final-on-error-page";
        /// <summary>
        /// The frequency key's value uses "films-strimp", while the key above uses "film-strimp".
        /// The two strings differ in more than the trailing "-freq".
        /// </summary>
        public const string CommonCaptureSnapshotFilmStrimpFreq = CommonTestPrefix + "capture-snapshot-films-strimp-freq";
        /// <summary>
        /// This key is built on the flag prefix and resolves to "common.test.flag.get-child".
        /// </summary>
        public const string CommonNextGetIsChild = CommonTestFlagPrefix + "get-child";

        #endregion

        /// <summary>
        /// Marked obsolete like the post-data key above, so any reference to it is flagged. Its
        /// value is "common.test.request-post-data-type".
        /// </summary>
        [Obsolete("Deprecated, unsupported test setting - DO NOT USE! This setting will be removed during Q1 2019.")]
        public const string CommonRequestPostDataType = CommonTestPrefix + "request-post-data-type";

        #endregion

        #region "Common Results Constants"

        /// <summary>
        /// Internal root for all shared result keys, "common.results.". The error, page, waterfall
        /// and transaction prefixes below are all built from it.
        /// </summary>
        internal const string CommonResultsPrefix = "common.results.";

        #region "Common Platform Results Constants"

        /// <summary>
        /// Written as a full literal rather than built from CommonResultsPrefix, though its text
        /// starts the same way. Renaming CommonResultsPrefix would therefore leave the timeframe
        /// keys unchanged. For example, the step key is "common.results.metrics.timeframe.step".
        /// </summary>
        private const string CommonResultsTfMetricsPrefix = "common.results.metrics.timeframe.";
        /// <summary>
        /// Resolves to "common.results.error-code". It is distinct from the waterfall error code
        /// key, which sits under "common.results.waterfall.".
        /// </summary>
        public const string CommonResultsErrorCode = CommonResultsPrefix + "error-code";
        public const string CommonResultsErrorDetails = CommonResultsPrefix + "error-details";
        /// <summary>
        /// CommonResultsHostAddressPort extends this key's text with ".port", giving
        /// "common.results.host.address" and "common.results.host.address.port".
        /// </summary>
        public const string CommonResultsHostAddress = CommonResultsPrefix + "host.address";
        public const string CommonResultsHostAddressPort = CommonResultsPrefix + "host.address.port";
        public const string CommonResultsHostName = CommonResultsPrefix + "host.name";
        public const string CommonResultsStepTimeFrame = CommonResultsTfMetricsPrefix + "step"; // Full Test Check Time Frame
        public const string CommonResultsDnsTimeFrame = CommonResultsTfMetricsPrefix + "dns"; // DNS Look-up Time Frame
        public const string CommonResultsConnectTimeFrame = CommonResultsTfMetricsPrefix + "connect"; // Connect Time Frame
        public const string CommonResultsSslTimeFrame = CommonResultsTfMetricsPrefix + "ssl"; // SSL Connect Time Frame
        public const string CommonResultsReceiveTimeFrame = CommonResultsTfMetricsPrefix + "receive"; // Recv Time Frame
        public const string CommonResultsSendTimeFrame = CommonResultsTfMetricsPrefix + "send"; // Send Time Frame
        public const string CommonResultsTestTimeFrame = CommonResultsTfMetricsPrefix + "test";     // E2E Test Time Frame (Do not confuse with step)
        /// <summary>
        /// Built on CommonResultsPrefix, not on the timeframe prefix, so it reads
        /// "common.results.total-test-time-frame". It does not fall under
        /// "common.results.metrics.timeframe." like the other timeframe keys.
        /// </summary>
        public const string CommonResultsTotalTestTimeFrame = CommonResultsPrefix + "total-test-time-frame";   // Total Test Time Frame
        /// <summary>
        /// Resolves to "common.results.tx.error-details", which is separate from
        /// CommonResultsErrorDetails at "common.results.error-details".
        /// </summary>
        public const string CommonResultsTxErrorDetails = CommonResultsPrefix + "tx.error-details";
        /// <summary>
        /// This is the result key "common.results.verify-on-error". The matching setting is
        /// CommonVerifyOnErrorFlag, at "common.test.flag.verify-on-error".
        /// </summary>
        public const string CommonResultsVerifyOnError = CommonResultsPrefix + "verify-on-error";
        public const string CommonResultsWaitTimeFrame = CommonResultsTfMetricsPrefix + "wait"; // Wait Response Time Frame

        #region "Common Insights Results"

        /// <summary>
        /// Private prefix "common.results.metrics.insight." used by the insight keys. Each of them
        /// joins this prefix with its own suffix.
        /// </summary>
        private const string CommonResultsInsightPrefix = CommonResultsPrefix + "metrics.insight.";
        public const string CommonResultsInsightOverrideIndicator = CommonResultsInsightPrefix + "insight.override.indicator";
        /// <summary>
        /// The keys and values keys are built from the indicator key itself, by adding
        /// ".keys.list-string" or ".values.list-numeric". Indicator values are tagged numeric,
        /// while the tracepoint values below are tagged "list-string".
        /// </summary>
        public const string CommonResultsInsightOverrideIndicatorKeys = CommonResultsInsightOverrideIndicator + ".keys.list-string";
        public const string CommonResultsInsightOverrideIndicatorValues = CommonResultsInsightOverrideIndicator + ".values.list-numeric";
        /// <summary>
        /// The tracepoint key and its keys and values keys mirror the indicator group above. The
        /// only difference is the values tag, which is ".values.list-string".
        /// </summary>
        public const string CommonResultsInsightOverrideTracepoint = CommonResultsInsightPrefix + "insight.override.tracepoint";
        public const string CommonResultsInsightOverrideTracepointKeys = CommonResultsInsightOverrideTracepoint + ".keys.list-string";
        public const string CommonResultsInsightOverrideTracepointValues = CommonResultsInsightOverrideTracepoint + ".values.list-string";

        #endregion

        #region "Common Web Platform Constants"

        /// <summary>
        /// Internal prefix for page results, "common.results.page.". Timestamp keys add
        /// "metrics.timestamp." to it, while the screenshot key below does not.
        /// </summary>
        internal const string CommonPageResultsPrefix = CommonResultsPrefix + "page.";
        private const string CommonPageResultsTsMetricsPrefix = CommonPageResultsPrefix + "metrics.timestamp.";
        /// <summary>
        /// Resolves to "common.results.page.metrics.timestamp.above-the-fold". The other page
        /// timestamp keys differ only in the last segment.
        /// </summary>
        public const string CommonResultsPageAboveTheFoldTimestamp = CommonPageResultsTsMetricsPrefix + "above-the-fold";
        public const string CommonResultsPageDocCompleteTimestamp = CommonPageResultsTsMetricsPrefix + "doc-complete";
        public const string CommonResultsPageDomContentLoadedTimestamp = CommonPageResultsTsMetricsPrefix + "dom-content-loaded";
        public const string CommonResultsPageDomInteractiveTimestamp = CommonPageResultsTsMetricsPrefix + "dom-interactive";
        public const string CommonResultsPageDomTimestamp = CommonPageResultsTsMetricsPrefix + "dom-time";
        /// <summary>
        /// This key is not under the timestamp prefix. It reads
        /// "common.results.page.final-screen-shot.raw-data".
        /// </summary>
        public const string CommonResultsPageFinalScreenshotRawData = CommonPageResultsPrefix + "final-screen-shot.raw-data";
        public const string CommonResultsPageNavigationStartTimestamp = CommonPageResultsTsMetricsPrefix + "navigation-start";
        public const string CommonResultsPageStartRenderingTimestamp = CommonPageResultsTsMetricsPrefix + "start-rendering";
        public const string CommonResultsPageTitleTimestamp = CommonPageResultsTsMetricsPrefix + "title";
        public const string CommonResultsPageFirstPaintTimestamp = CommonPageResultsTsMetricsPrefix + "first-paint";
        public const string CommonResultsPageFirstContentfulPaintTimestamp = CommonPageResultsTsMetricsPrefix + "first-contentful-paint";

        #endregion

        #region "Common Web Platform Waterfall Constants"

        // Web test waterfall/filmstrip results only

        internal const string CommonWfResultsPrefix = CommonResultsPrefix + "waterfall.";

        public const string CommonResultsWaterfallBlockedTimeFrame = CommonWfResultsPrefix + "common.results.metrics.timeframe.blocked";
        /// <summary>
        /// Waterfall keys start with "common.results.waterfall.", so this one is
        /// "common.results.waterfall.connection-id". Its text says "connection-id" while the
        /// constant name says index.
        /// </summary>
        public const string CommonResultsWaterfallConnectionIndex = CommonWfResultsPrefix + "connection-id";
        public const string CommonResultsWaterfallContentType = CommonWfResultsPrefix + "content-type";
        /// <summary>
        /// Several waterfall keys end in a type word such as ".number" or ".boolean". For example,
        /// "common.results.waterfall.content-byte-len-uncompressed.number".
        /// </summary>
        public const string CommonResultsWaterfallContentByteLengthUncompressed = CommonWfResultsPrefix + "content-byte-len-uncompressed.number";
        public const string CommonResultsWaterfallContentByteLengthCompressed = CommonWfResultsPrefix + "content-byte-len-compressed.number";
        public const string CommonResultsWaterfallContentIsCached = CommonWfResultsPrefix + "flag.content-is-cached.boolean";

        /// <summary>
        /// The waterfall error keys are separate from the shared ones. This one reads
        /// "common.results.waterfall.error-code", not "common.results.error-code".
        /// </summary>
        public const string CommonResultsWaterfallErrorCode = CommonWfResultsPrefix + "error-code";
        public const string CommonResultsWaterfallErrorDetails = CommonWfResultsPrefix + "error-details";

        /// <summary>
        /// The initiator and parent index keys both end in ".number", for example
        /// "common.results.waterfall.initiator-index.number".
        /// </summary>
        public const string CommonResultsWaterfallInitiatorIndex = CommonWfResultsPrefix + "initiator-index.number";
        public const string CommonResultsWaterfallParentIndex = CommonWfResultsPrefix + "parent-index.number";

        /// <summary>
        /// The protocol keys sit under "protocol.". The status text key has no "http-" word:
        /// "common.results.waterfall.protocol.status-text".
        /// </summary>
        public const string CommonResultsWaterfallProtocolMethod = CommonWfResultsPrefix + "protocol.http-method";
        public const string CommonResultsWaterfallProtocolVersion = CommonWfResultsPrefix + "protocol.http-version";
        public const string CommonResultsWaterfallProtocolStatusCode = CommonWfResultsPrefix + "protocol.http-status-code";
        public const string CommonResultsWaterfallProtocolStatusText = CommonWfResultsPrefix + "protocol.status-text";

        /// <summary>
        /// The header and body keys end in "encoded-data", for example
        /// "common.results.waterfall.request.body.encoded-data". Header lengths use a sibling key
        /// ending in "length.number".
        /// </summary>
        public const string CommonResultsWaterfallRequestBody = CommonWfResultsPrefix + "request.body.encoded-data";
        public const string CommonResultsWaterfallRequestHeaders = CommonWfResultsPrefix + "request.headers.encoded-data";
        public const string CommonResultsWaterfallRequestHeadersLength = CommonWfResultsPrefix + "request.headers.length.number";
        public const string CommonResultsWaterfallResponseBody = CommonWfResultsPrefix + "response.body.encoded-data";
        /// <summary>
        /// This key adds "-filepath" to the response body key's text, giving
        /// "common.results.waterfall.response.body.encoded-data-filepath". It is a separate key
        /// from the body itself.
        /// </summary>
        public const string CommonResultsWaterfallResponseBodyFilepath = CommonWfResultsPrefix + "response.body.encoded-data-filepath";
        public const string CommonResultsWaterfallResponseHeaders = CommonWfResultsPrefix + "response.headers.encoded-data";
        public const string CommonResultsWaterfallResponseHeadersLength = CommonWfResultsPrefix + "response.headers.length.number";
        /// <summary>
        /// Resolves to "common.results.waterfall.start.timestamp", and CommonResultsWaterfallUri to
        /// "common.results.waterfall.url".
        /// </summary>
        public const string CommonResultsWaterfallStartTimestamp = CommonWfResultsPrefix + "start.timestamp";
        public const string CommonResultsWaterfallUri = CommonWfResultsPrefix + "url";

        #endregion

        #region "Common Other Platform Constants"

        /// <summary>
        /// Private prefix "common.results.tx." for transaction results.
        /// </summary>
        private const string CommonTxResultsPrefix = CommonResultsPrefix + "tx.";
        public const string CommonResultsTxStepName = CommonTxResultsPrefix + "step-name";
        public const string CommonResultsTxGlobalVariables = CommonTxResultsPrefix + "global-variables";
        /// <summary>
        /// Built from the global variables key "common.results.tx.global-variables" by adding
        /// ".keys.list-string". The values key adds ".values.list-string" in the same way.
        /// </summary>
        public const string CommonResultsTxGlobalVariablesKeys = CommonResultsTxGlobalVariables + ".keys.list-string";
        public const string CommonResultsTxGlobalVariablesValues = CommonResultsTxGlobalVariables + ".values.list-string";

        #endregion

        #endregion

        #region "Common Error Constants"

        /// <summary>
        /// Error codes sit inside the results tree, under "common.results.error.". So
        /// CommonErrorCannotConnect is "common.results.error.cannot-connect".
        /// </summary>
        private const string CommonErrorPrefix = CommonResultsPrefix + "error.";
        public const string CommonErrorCannotConnect = CommonErrorPrefix + "cannot-connect";
        public const string CommonErrorConnectTimeout = CommonErrorPrefix + "connect-timeout";
        public const string CommonErrorDnsResolutionFailure = CommonErrorPrefix + "dns-resolution-failure";
        public const string CommonErrorHostNameTooLong = CommonErrorPrefix + "host-name-too-long";
        /// <summary>
        /// The value is "invalid-host-name", giving "common.results.error.invalid-host-name".
        /// </summary>
        public const string CommonErrorInvalidHostAddress = CommonErrorPrefix + "invalid-host-name";
        /// <summary>
        /// Resolves to "common.results.error.invalid-url". It is a different string from
        /// CommonErrorOtherInvalidUrl, which is "common.results.error.other.invalid-url", so the
        /// two are not interchangeable.
        /// </summary>
        public const string CommonErrorInvalidUrl = CommonErrorPrefix + "invalid-url";
        public const string CommonErrorInvalidOperatingMode = CommonErrorPrefix + "invalid-operating-mode";
        public const string CommonErrorMissingHostNameOrHostAddress = CommonErrorPrefix + "missing-host-name-or-address";
        public const string CommonErrorOtherConnectFailure = CommonErrorPrefix + "unknown-connect-failure";
        /// <summary>
        /// Resolves to "common.results.error.other-certificate-failure". This is a flat name
        /// containing "other-", not a key under the "other." prefix below.
        /// </summary>
        public const string CommonErrorOtherSecureUnknownCertificateFailure = CommonErrorPrefix + "other-certificate-failure";
        public const string CommonErrorOtherSocketFailure = CommonErrorPrefix + "other-socket-failure";
        public const string CommonErrorOtherUnknownFailure = CommonErrorPrefix + "unknown-failure";
        public const string CommonErrorRecvFailure = CommonErrorPrefix + "recv-failure";
        public const string CommonErrorRecvTimeout = CommonErrorPrefix + "recv-timeout";
        public const string CommonErrorSecureAuthenticationFailure = CommonErrorPrefix + "secure-authentication-failure";
        /// <summary>
        /// The certificate error keys share the "ssl-cert-" word. For example,
        /// "common.results.error.ssl-cert-failure" and "common.results.error.ssl-cert-revoked".
        /// </summary>
        public const string CommonErrorSslCertificateError = CommonErrorPrefix + "ssl-cert-failure";
        public const string CommonErrorSslCertAuthorityInvalid = CommonErrorPrefix + "ssl-cert-authority-invalid";
        public const string CommonErrorSslCertDateInvalid = CommonErrorPrefix + "ssl-cert-date-invalid";
        public const string CommonErrorSslCertCNInvalid = CommonErrorPrefix + "ssl-cert-cn-invalid";
        public const string CommonErrorSslCertRevoked = CommonErrorPrefix + "ssl-cert-revoked";
        /// <summary>
        /// Resolves to "common.results.error.other-ssl-failure".
        /// </summary>
        public const string CommonErrorSslOtherFailure = CommonErrorPrefix + "other-ssl-failure";
        public const string CommonErrorSendFailure = CommonErrorPrefix + "send-failure";
        public const string CommonErrorSendTimeout = CommonErrorPrefix + "send-timeout";
        public const string CommonErrorServerClosedConnection = CommonErrorPrefix + "server-closed-connection";
        public const string CommonErrorServerRefusedConnection = CommonErrorPrefix + "server-refused-connection";
        public const string CommonErrorUnknownInternalFailure = CommonErrorPrefix + "unknown-internal-failure";

        #region "Common Other Error Constants"

        /// <summary>
        /// Private prefix "common.results.error.other." for the nested error group.
        /// </summary>
        private const string CommonOtherErrorPrefix = CommonErrorPrefix + "other.";
        public const string CommonErrorOtherConnectionFailure = CommonOtherErrorPrefix + "connection-failure";
        public const string CommonErrorOtherDecompressionFailure = CommonOtherErrorPrefix + "decompression-failure";
        public const string CommonErrorOtherDnsFailure = CommonOtherErrorPrefix + "dns-failure";
        public const string CommonErrorOtherInitializationFailure = CommonOtherErrorPrefix + "initialization-failure";
        public const string CommonErrorOtherInvalidUrl = CommonOtherErrorPrefix + "invalid-url";
        public const string CommonErrorOtherMissingReturnCode = CommonOtherErrorPrefix + "missing-return-code";
        /// <summary>
        /// Resolves to "common.results.error.other.tls-handshake-timeout".
        /// </summary>
        public const string CommonErrorOtherTlsHandshakeTimeout = CommonOtherErrorPrefix + "tls-handshake-timeout";
        /// <summary>
        /// The too-many-bytes keys differ only in the last word: header, request or test. For
        /// example, "common.results.error.other.too-many-bytes-header".
        /// </summary>
        public const string CommonErrorOtherTooManyBytesHeader = CommonOtherErrorPrefix + "too-many-bytes-header";
        public const string CommonErrorOtherTooManyBytesRequest = CommonOtherErrorPrefix + "too-many-bytes-request";
        public const string CommonErrorOtherTooManyBytesTest = CommonOtherErrorPrefix + "too-many-bytes-test";
        public const string CommonErrorOtherTooManyFrameRecursions = CommonOtherErrorPrefix + "too-many-frame-recursions";
        public const string CommonErrorOtherTooManyRedirects = CommonOtherErrorPrefix + "too-many-redirects";
        public const string CommonErrorOtherTooManyRequests = CommonOtherErrorPrefix + "too-many-requests";
        public const string CommonErrorOtherTooMuchTime = CommonOtherErrorPrefix + "too-much-time";
        public const string CommonErrorOtherReceiveFailure = CommonOtherErrorPrefix + "receive-failure";
        public const string CommonErrorOtherResponseCodeFailure = CommonOtherErrorPrefix + "response-code-failure";

        #endregion

        #region "Common Tx Error Constants"

        /// <summary>
        /// The transaction error prefix repeats "error" because it is built on CommonErrorPrefix:
        /// "common.results.error.tx.error.". The command prefix then adds "command.".
        /// </summary>
        private const string CommonTxErrorPrefix = CommonErrorPrefix + "tx.error.";
        private const string CommonTxCommandErrorPrefix = CommonTxErrorPrefix + "command.";
        /// <summary>
        /// The command errors resolve under "common.results.error.tx.error.command.", for example
        /// "common.results.error.tx.error.command.assert-error".
        /// </summary>
        public const string OtherTransactionCommandAssertError = CommonTxCommandErrorPrefix + "assert-error";
        public const string OtherTransactionCommandDecryptError = CommonTxCommandErrorPrefix + "decrypt-error";
        public const string OtherTransactionCommandEncryptError = CommonTxCommandErrorPrefix + "encrypt-error";
        public const string OtherTransactionCommandExtractError = CommonTxCommandErrorPrefix + "extract-error";
        public const string OtherTransactionCommandHashError = CommonTxCommandErrorPrefix + "hash-error";
        public const string OtherTransactionCommandResponseCodeError = CommonTxCommandErrorPrefix + "response-code-error";
        /// <summary>
        /// The parameter, reference, step item and syntax errors use only the transaction error
        /// prefix, so they carry no "command." segment. For example,
        /// "common.results.error.tx.error.parameter-limit-error".
        /// </summary>
        public const string OtherTransactionParameterLimitError = CommonTxErrorPrefix + "parameter-limit-error";
        public const string OtherTransactionParameterTypeError = CommonTxErrorPrefix + "parameter-type-error";
        public const string OtherTransactionReferenceError = CommonTxErrorPrefix + "reference-error";
        public const string OtherTransactionStepItemFailure = CommonTxErrorPrefix + "step-item-failure";
        public const string OtherTransactionSyntaxError = CommonTxErrorPrefix + "syntax-error";

        #endregion

        #endregion

        #endregion

        #region AgentClient Constants

        /// <summary>
        /// This is the root shared by the Safari keys. The config key joins it with a dot, while
        /// the two mobile scheme identifiers join it with a hyphen.
        /// </summary>
        public const string SafariPrefix = "cp-safari";
        public const string SafariConfig = SafariPrefix + ".config";
        /// <summary>
        /// Resolves to "cp-safari-ios-http", and the secure form to "cp-safari-ios-https".
        /// </summary>
        public const string SafariMobileNonSecureConnectionSchemeId = SafariPrefix + "-ios-http";
        public const string SafariMobileSecureConnectionSchemeId = SafariPrefix + "-ios-https";

        /// <summary>
        /// MQTT base scheme identifier. Its text is also the start of "cp-mqtts" and of each
        /// "cp-mqtt-" variant below, so a prefix match on it alone does not tell these schemes
        /// apart.
        /// </summary>
        public const string MqttSchemeId = "cp-mqtt";

        /// <summary>
        /// Each MQTT transport variant has its own full identifier literal.
        /// </summary>
        public const string MqttsSchemeId = "cp-mqtts";
        public const string MqttTcpSchemeId = "cp-mqtt-tcp";
        public const string MqttTlsSchemeId = "cp-mqtt-tls";
        public const string MqttWebSocketSchemeId = "cp-mqtt-ws";
        public const string MqttSecureWebSocketSchemeId = "cp-mqtt-wss";

        /// <summary>
        /// The MQTT settings are built on the base identifier with a dot. For example,
        /// "cp-mqtt.client-identifier" and "cp-mqtt.quality-of-service".
        /// </summary>
        public const string MqttClientIdentifier = MqttSchemeId + ".client-identifier";
        public const string MqttQualityOfService = MqttSchemeId + ".quality-of-service";
        public const string MqttSentFolder = MqttSchemeId + ".sent-folder";

        /// <summary>
        /// The MQTT error keys are written as full literals rather than built from MqttSchemeId.
        /// Changing MqttSchemeId would therefore leave them unchanged.
        /// </summary>
        public const string MqttErrorConnectionFailure = "cp-mqtt.results.error.connection-failure";
        public const string MqttErrorPublishFailure = "cp-mqtt.results.error.publish-failure";
        public const string MqttErrorSubscribeFailure = "cp-mqtt.results.error.subscribe-failure";
        /// <summary>
        /// The value spells "subscribe-time-out" with two hyphens, giving
        /// "cp-mqtt.results.error.subscribe-time-out".
        /// </summary>
        public const string MqttErrorSubscribeTimeout = "cp-mqtt.results.error.subscribe-time-out";
        public const string MqttErrorInvalidTopic = "cp-mqtt.results.error.invalid-topic";
        public const string MqttErrorInvalidRequest = "cp-mqtt.results.error.invalid-request";
        public const string MqttErrorTooManyRequestsInOneStep = "cp-mqtt.results.error.too-many-requests-one-step";

        /// <summary>
        /// Resolves to "cp-mqtt.results.error-code".
        /// </summary>
        public const string MqttResultsErrorCode = MqttSchemeId + ".results.error-code";
        public const string MqttResultsSubscribeTimeoutInMilliseconds = MqttSchemeId + "subscribe-timeout-msec";
        /// <summary>
        /// The timing keys use "metrics.time", giving "cp-mqtt.results.metrics.time.subscribe" and
        /// "cp-mqtt.results.metrics.time.publish".
        /// </summary>
        public const string MqttResultsSubscribeTime = MqttSchemeId + ".results.metrics.time.subscribe";
        public const string MqttResultsPublishTime = MqttSchemeId + ".results.metrics.time.publish";
        /// <summary>
        /// The size keys use the singular "metric", giving
        /// "cp-mqtt.results.metric.size.subscribe.message". They are not under the "metrics." path
        /// of the timing keys.
        /// </summary>
        public const string MqttResultsSubscribeMessageSize= MqttSchemeId + ".results.metric.size.subscribe.message";
        public const string MqttResultsPublishMessageSize = MqttSchemeId + ".results.metric.size.publish.message";




        /// <summary>
        /// There are three port scheme identifiers: "cp-tcp", "cp-tcps" and "cp-udp". "cp-tcp" is
        /// the start of "cp-tcps".
        /// </summary>
        public const string PortTcpSchemeId = "cp-tcp";
        public const string PortTcpSecureSchemeId = "cp-tcps";
        public const string PortUdpSchemeId = "cp-udp";

        /// <summary>
        /// The port result keys here are all built on "cp-tcp". For example, this one reads
        /// "cp-tcp.results.metrics.send-size".
        /// </summary>
        public const string PortTcpResultsSendSize = PortTcpSchemeId + ".results.metrics.send-size";
        public const string PortTcpResultsRecvSize = PortTcpSchemeId + ".results.metrics.recv-size";
        /// <summary>
        /// Resolves to "cp-tcp.results.metrics.response-data".
        /// </summary>
        public const string PortTcpResultsResponseData = PortTcpSchemeId + ".results.metrics.response-data";


        #region At test setup for mobile tests

        /// <summary>
        /// These are bare words with no prefix: "harURL", "deleteURL" and "postURL".
        /// </summary>
        public const string SafariMonitorProxyHarURLKey = "harURL";
        public const string SafariMonitorProxyDeleteURLKey = "deleteURL";
        public const string SafariMonitorProxyPostURLKey = "postURL";

        #endregion

        #endregion

        #region Test Universe Constants

        #region "Custom Constants"

        /// <summary>
        /// Shell scheme identifier. The results prefix below is built from it.
        /// </summary>
        public const string CustomSchemeId = "cp-shell";

        /// <summary>
        /// The shell settings are full literals beginning "cp-shell.", not built from
        /// CustomSchemeId. Changing the identifier would not move them.
        /// </summary>
        public const string CustomMaxStdErrorCaptureResultLength = "cp-shell.max-std-error-length";
        public const string CustomMaxStdOutputCaptureResultLength = "cp-shell.max-std-output-length";
        /// <summary>
        /// The tail length keys sit beside the max length keys. For example,
        /// "cp-shell.min-std-error-tail-length" and "cp-shell.max-std-error-length".
        /// </summary>
        public const string CustomMinStdErrorCaptureFromTailLength = "cp-shell.min-std-error-tail-length";
        public const string CustomMinStdOutputCaptureFromTailLength = "cp-shell.min-std-output-tail-length";
        public const string CustomCommandMaxLength = "cp-shell.command-max-length";
        /// <summary>
        /// The value is "process-timeout", giving "cp-shell.process-timeout".
        /// </summary>
        public const string CustomProcessExitWaitTimeout = "cp-shell.process-timeout";
        /// <summary>
        /// Resolves to "cp-shell.script-file-name-regex".
        /// </summary>
        public const string CustomRegexScriptFileName = "cp-shell.script-file-name-regex";
        public const string CustomScriptDirectoryPath = "cp-shell.script-directory-path";

        #region "Custom Results Constants"

        /// <summary>
        /// This prefix has no trailing dot ("cp-shell.results"), so every suffix joined to it
        /// begins with a dot.
        /// </summary>
        private const string CustomResultsPrefix = CustomSchemeId + ".results";
        /// <summary>
        /// Resolves to "cp-shell.results.command-execution-output".
        /// </summary>
        public const string CustomResultsCommandExecutionOutput = CustomResultsPrefix + ".command-execution-output";
        public const string CustomResultsCommandExecutionTiming = CustomResultsPrefix + ".command-execution-time";
        public const string CustomResultsCommandReturnCode = CustomResultsPrefix + ".command-return-code";

        #region "Custom Error Constants"

        /// <summary>
        /// Also has no trailing dot, giving "cp-shell.results.error". Each error suffix begins with
        /// a dot.
        /// </summary>
        private const string CustomErrorPrefix = CustomResultsPrefix + ".error";
        /// <summary>
        /// Resolves to "cp-shell.results.error.invalid-json-input". The empty input key beside it
        /// is "cp-shell.results.error.empty-json-input".
        /// </summary>
        public const string CustomErrorInvalidJsonInput = CustomErrorPrefix + ".invalid-json-input";
        public const string CustomErrorEmptyJsonInput = CustomErrorPrefix + ".empty-json-input";
        public const string CustomErrorCommandTooLong = CustomErrorPrefix + ".command-too-long";
        public const string CustomErrorCommandTimeout = CustomErrorPrefix + ".command-timeout";
        /// <summary>
        /// The script file errors use short values that differ from the constant names. This one
        /// reads "cp-shell.results.error.file-not-found-in-directory".
        /// </summary>
        public const string CustomErrorScriptFileNotFoundInDirectory = CustomErrorPrefix + ".file-not-found-in-directory";
        public const string CustomErrorScriptDirectoryNotFound = CustomErrorPrefix + ".directory-not-found";
        public const string CustomErrorScriptFileNameNotFound = CustomErrorPrefix + ".file-name-not-found";
        public const string CustomErrorScriptFileNameInvalidFormat = CustomErrorPrefix + ".file-name-invalid-format";
        public const string CustomErrorScriptFilePathTooLong= CustomErrorPrefix + ".file-path-too-long";
        public const string CustomErrorEmptyScriptFileName = CustomErrorPrefix + ".empty-file-name";
        public const string CustomErrorInvalidScriptFileName = CustomErrorPrefix + ".invalid-file-name";
        public const string CustomErrorInvalidScriptFilePath = CustomErrorPrefix + ".invalid-file-path";
        public const string CustomErrorInvalidCharsInFilePath = CustomErrorPrefix + ".invalid-chars-in-file-path";
        public const string CustomErrorScriptFileIsInUse = CustomErrorPrefix + ".file-is-in-use";
        /// <summary>
        /// The owner and permission checks are split into four keys for directory and file. For
        /// example, "cp-shell.results.error.directory-owner-incorrect".
        /// </summary>
        public const string CustomErrorScriptDirOwnerIncorrect = CustomErrorPrefix + ".directory-owner-incorrect";
        public const string CustomErrorScriptDirPermissionsIncorrect = CustomErrorPrefix + ".directory-permissions-incorrect";
        public const string CustomErrorScriptFileOwnerIncorrect = CustomErrorPrefix + ".file-owner-incorrect";
        public const string CustomErrorScriptFilePermissionsIncorrect = CustomErrorPrefix + ".file-permissions-incorrect";
        /// <summary>
        /// Resolves to "cp-shell.results.error.enforced-test-failure".
        /// </summary>
        public const string CustomErrorEnforcedTestFailure = CustomErrorPrefix + ".enforced-test-failure";

        #endregion

        #endregion

        #endregion

        #region "Snoop Constants"

        /// <summary>
        /// These are two full identifiers: "cp-sno-http" and "cp-sno-https".
        /// </summary>
        public const string SnoSchemeId = "cp-sno-http";
        public const string SnoSecureSchemeId = "cp-sno-https";

        #endregion

        #region "SSL Constants"

        /// <summary>
        /// SSL scheme identifier. Its settings, errors and results are all built from it.
        /// </summary>
        public const string SslSchemeId = "cp-ssl";

        /// <summary>
        /// The settings join the identifier with a dot, giving "cp-ssl.certificates" and
        /// "cp-ssl.format-multi-line".
        /// </summary>
        public const string SslCertificates = SslSchemeId + ".certificates";
        public const string SslFormatMultiLine = SslSchemeId + ".format-multi-line";
        /// <summary>
        /// The revocation mode, flag and timeout keys are three separate settings:
        /// "cp-ssl.revocation-mode", "cp-ssl.revocation-flag" and "cp-ssl.revocation-timeout".
        /// </summary>
        public const string SslRevocationMode = SslSchemeId + ".revocation-mode";
        public const string SslRevocationFlag = SslSchemeId + ".revocation-flag";
        public const string SslRevocationTimeout = SslSchemeId + ".revocation-timeout";
        /// <summary>
        /// Pinned thumbprints and pinned public keys are separate settings. Their measured
        /// counterparts are the "-actual" result keys further down.
        /// </summary>
        public const string SslPinnedThumbprints = SslSchemeId + ".pinned-thumbprints";
        public const string SslPinnedPublicKeys = SslSchemeId + ".pinned-public-keys";

        #region "SSL Error Constants"

        /// <summary>
        /// No trailing dot ("cp-ssl.results.error"), so each suffix starts with a dot.
        /// </summary>
        private const string SslErrorPrefix = SslSchemeId + ".results.error";
        /// <summary>
        /// Resolves to "cp-ssl.results.error.ssl-handshake-failed-with-the-server".
        /// </summary>
        public const string SslErrorHandshakeFailure = SslErrorPrefix + ".ssl-handshake-failed-with-the-server";
        public const string SslErrorUnknownHostPlatformFailure = SslErrorPrefix + ".unknown-host-platform";

        /// <summary>
        /// The certificate chain error keys use long, sentence-like values. For example, this one
        /// reads "cp-ssl.results.error.certificate-time-is-not-valid".
        /// </summary>
        public const string SslErrorNotTimeValid = SslErrorPrefix + ".certificate-time-is-not-valid";
        public const string SslErrorNotTimeNested = SslErrorPrefix + ".ca-certificate-and-issued-certificate-validity-periods-are-not-nested";
        public const string SslErrorRevoked = SslErrorPrefix + ".certificate-is-revoked";
        public const string SslErrorNotSignatureValid = SslErrorPrefix + ".certificate-signature-is-invalid";
        public const string SslErrorNotValidForUsage = SslErrorPrefix + ".key-usage-is-not-valid";
        public const string SslErrorUntrustedRoot = SslErrorPrefix + ".certificate-chain-invalid-due-to-an-untrusted-root-certificate";
        public const string SslErrorRevocationStatusUnknown = SslErrorPrefix + ".certificate-revocation-status-could-not-be-determined";
        public const string SslErrorCyclic = SslErrorPrefix + ".certificate-chain-could-not-be-build-due-to-cyclic";
        public const string SslErrorInvalidExtension = SslErrorPrefix + ".certificate-has-an-invalid-extension";
        public const string SslErrorInvalidPolicyConstraints = SslErrorPrefix + ".certificate-is-invalid-due-to-policy-constraints";
        public const string SslErrorInvalidBasicConstraints = SslErrorPrefix + ".certificate-is-invalid-due-to-invalid-basic-constraints";
        public const string SslErrorInvalidNameConstraints = SslErrorPrefix + ".certificate-is-invalid-due-to-invalid-name-constraints";
        public const string SslErrorHasNotSupportedNameConstraint = SslErrorPrefix + ".certificate-does-not-have-a-supported-name-constraint";
        public const string SslErrorHasNotDefinedNameConstraint = SslErrorPrefix + ".certificate-has-an-undefined-name-constraint";
        public const string SslErrorHasNotPermittedNameConstraint = SslErrorPrefix + ".certificate-has-an-impermissible-name-constraint";
        public const string SslErrorHasExcludedNameConstraint = SslErrorPrefix + ".certificate-is-invalid-because-a-certificate-has-excluded-a-name-constraint";
        public const string SslErrorPartialChain = SslErrorPrefix + ".certificate-chain-could-not-be-built-up-to-the-root-certificate";
        public const string SslErrorCtlNotTimeValid = SslErrorPrefix + ".certificate-trust-list-is-not-valid-because-of-an-invalid-time-value";
        public const string SslErrorCtlNotSignatureValid = SslErrorPrefix + ".certificate-trust-list-contains-an-invalid-signature";
        public const string SslErrorCtlNotValidForUsage = SslErrorPrefix + ".certificate-trust-list-is-not-valid-for-this-use";
        /// <summary>
        /// The value keeps an upper-case "X509" inside an otherwise lower-case key. A lookup that
        /// matches the exact text must keep that case.
        /// </summary>
        public const string SslErrorOfflineRevocation = SslErrorPrefix + ".the-online-certificate-revocation-list-the-X509-chain-relies-on-is-currently-offline";
        public const string SslErrorNoIssuanceChainPolicy = SslErrorPrefix + ".there-is-no-certificate-policy-extension-in-the-certificate";
        public const string SslErrorNoCertificateFound = SslErrorPrefix + ".no-certificates-found-at-this-resource";
        public const string SslErrorWeakAlgorithm = SslErrorPrefix + ".the-certificate-chain-contains-a-certificate-signed-using-weak-algorithm";
        public const string SslErrorInvalidCommonName = SslErrorPrefix + ".certificate-common-name-invalid";
        public const string SslErrorNoCommonAlgorithm = SslErrorPrefix + ".no-common-algorithm-between-client-and-server";
        public const string SslErrorMissingSan = SslErrorPrefix + ".certificate-subject-alternative-name-missing";
        /// <summary>
        /// Mismatches are reported with three keys: certificate only, public key only, or both.
        /// They resolve to "cp-ssl.results.error.pinned-certificate-not-found",
        /// "cp-ssl.results.error.pinned-publickey-not-found" and
        /// "cp-ssl.results.error.both-pinned-certificate-and-pinned-publickey-not-found".
        /// </summary>
        public const string SslErrorPinnedCertificateMismatch = SslErrorPrefix + ".pinned-certificate-not-found";
        public const string SslErrorPinnedPublicKeyMismatch = SslErrorPrefix + ".pinned-publickey-not-found";
        public const string SslErrorPinnedCertificateAndPublicKeyMismatch = SslErrorPrefix + ".both-pinned-certificate-and-pinned-publickey-not-found";

        #endregion

        #region "SSL Results Constants"

        /// <summary>
        /// Private results prefix "cp-ssl.results", also without a trailing dot.
        /// </summary>
        private const string SslResultsPrefix = SslSchemeId + ".results";
        /// <summary>
        /// The certificate field keys join the results prefix with a dot and a field name. For
        /// example, "cp-ssl.results.version-number" and "cp-ssl.results.serial-number".
        /// </summary>
        public const string SslResultsVersionNumber = SslResultsPrefix + ".version-number";
        public const string SslResultsSerialNumber = SslResultsPrefix + ".serial-number";
        public const string SslResultsSignatureAlgorithm = SslResultsPrefix + ".signature-algorithm";
        public const string SslResultsIssuer = SslResultsPrefix + ".issuer";
        public const string SslResultsSubject = SslResultsPrefix + ".subject";
        public const string SslResultsValidFrom = SslResultsPrefix + ".valid-from";
        public const string SslResultsValidTo = SslResultsPrefix + ".valid-to";
        public const string SslResultsPublicKey = SslResultsPrefix + ".public-key";
        public const string SslResultsPublicKeyParameters = SslResultsPrefix + ".public-key-parameters";
        public const string SslResultsAuthorityKeyIdentifier = SslResultsPrefix + ".authority-key-identifier";
        public const string SslResultsSubjectKeyIdentifier = SslResultsPrefix + ".subject-key-identifier";
        public const string SslResultsSubjectAlternativeName = SslResultsPrefix + ".subject-alternative-name";
        public const string SslResultsEnhancedKeyUsage = SslResultsPrefix + ".enhanced-key-usage";
        public const string SslResultsCrlDistributionPoints = SslResultsPrefix + ".crl-distribution-points";
        public const string SslResultsCertificatePolicies = SslResultsPrefix + ".certificate-policies";
        public const string SslResultsAuthorityInformationAccess = SslResultsPrefix + ".authority-information-access";
        public const string SslResultsKeyUsage = SslResultsPrefix + ".key-usage";
        public const string SslResultsBasicConstraints = SslResultsPrefix + ".basic-constraints";
        public const string SslResultsThumbprint = SslResultsPrefix + ".thumbprint";
        /// <summary>
        /// Resolves to "cp-ssl.results.is-certificate-valid". The status codes key is
        /// "cp-ssl.results.certificate-status-codes".
        /// </summary>
        public const string SslResultsIsCertificateValid = SslResultsPrefix + ".is-certificate-valid";
        public const string SslResultsCertificationPath = SslResultsPrefix + ".certification-path";
        public const string SslResultsCertificateStatusCodes = SslResultsPrefix + ".certificate-status-codes";

        /// <summary>
        /// These hold the measured values for comparison with the pinned settings. They read
        /// "cp-ssl.results.thumbprint-actual" and "cp-ssl.results.public-key-actual".
        /// </summary>
        public const string SslResultsActualThumbprints = SslResultsPrefix + ".thumbprint-actual";
        public const string SslResultsActualPublicKeys = SslResultsPrefix + ".public-key-actual";

        #endregion

        #endregion

        #region "Agent Version Constants"

        /// <summary>
        /// These keys use colons, not dots, as separators.
        /// </summary>
        private const string Agent20Prefix = "Agent20:";
        private const string Agent20TimingProviderPrefix = Agent20Prefix + "TimingProvider:";

        /// <summary>
        /// Resolves to "Agent20:TimingProvider:UtcBaseTime", and the frequency key to
        /// "Agent20:TimingProvider:Frequency".
        /// </summary>
        public const string Agent20TimingProviderUtcBaseTime = Agent20TimingProviderPrefix + "UtcBaseTime";
        public const string Agent20TimingProviderFrequency = Agent20TimingProviderPrefix + "Frequency";
        #endregion

        #region "SSH Constants"

        /// <summary>
        /// SSH scheme identifier. The metric prefix, error prefix and settings below are all built
        /// from it.
        /// </summary>
        public const string SshSchemeId = "cp-ssh";

        #region "SSH Results Constants"

        /// <summary>
        /// This prefix ends with a dot: "cp-ssh.results.metrics.".
        /// </summary>
        private const string SshResultMetricsPrefix = SshSchemeId + ".results.metrics.";

        #region "SSH Error Constants"

        /// <summary>
        /// Also ends with a dot, giving "cp-ssh.results.error.". So this group's suffixes have no
        /// leading dot.
        /// </summary>
        private const string SshResultErrorPrefix = SshSchemeId + ".results.error.";
        /// <summary>
        /// Resolves to "cp-ssh.results.error.authentication-failed".
        /// </summary>
        public const string SshErrorAuthenticationFailed = SshResultErrorPrefix + "authentication-failed";
        public const string SshErrorAuthenticationTimedOut = SshResultErrorPrefix + "authentication-timed-out";
        public const string SshErrorCommandExecutionFailure = SshResultErrorPrefix + "command-execution-failure";
        public const string SshErrorCommandExecutionTimeout = SshResultErrorPrefix + "command-execution-timeout";
        public const string SshErrorCommandTooLong = SshResultErrorPrefix + "command-too-long";
        public const string SshErrorConnectionFailure = SshResultErrorPrefix + "connection-failure";
        public const string SshErrorConnectionToServerLost = SshResultErrorPrefix + "connection-to-server-lost";
        public const string SshErrorInvalidPassword = SshResultErrorPrefix + "invalid-password";
        public const string SshErrorInvalidUserName = SshResultErrorPrefix + "invalid-user-name";
        public const string SshErrorKeyExchangeTimedOut = SshResultErrorPrefix + "key-exchange-timed-out";
        public const string SshErrorPasswordExpired = SshResultErrorPrefix + "password-expired";
        public const string SshErrorServerCapabilitiesProblem = SshResultErrorPrefix + "server-capabilities-problem";

        #endregion

        /// <summary>
        /// The SSH result keys are declared after the nested error group but use the metric prefix.
        /// For example, "cp-ssh.results.metrics.authentication-time".
        /// </summary>
        public const string SshResultsAuthenticationTiming = SshResultMetricsPrefix + "authentication-time";
        public const string SshResultsCommandExecutionBytes = SshResultMetricsPrefix + "command-execution-bytes";
        public const string SshResultsCommandExecutionResultText = SshResultMetricsPrefix + "command-execution-result-text";
        public const string SshResultsCommandExecutionReturnCode = SshResultMetricsPrefix + "command-execution-return-code";
        public const string SshResultsCommandExecutionTiming = SshResultMetricsPrefix + "command-execution-time";
        public const string SshResultsHostFingerprint = SshResultMetricsPrefix + "host-fingerprint";
        public const string SshResultsKeyExchangeTiming = SshResultMetricsPrefix + "key-exchange-time";

        #endregion

        /// <summary>
        /// The timeout settings sit directly under the identifier, outside the results tree. They
        /// read "cp-ssh.command-timeout" and "cp-ssh.connect-timeout".
        /// </summary>
        public const string SshCommandTimeout = SshSchemeId + ".command-timeout";
        public const string SshConnectTimeout = SshSchemeId + ".connect-timeout";

        #endregion

        #endregion
    }
}
