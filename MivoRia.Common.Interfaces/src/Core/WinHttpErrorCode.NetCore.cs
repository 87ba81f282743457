/*
 * Numeric result codes for HTTP requests and scripted transaction checks, grouped by value: 0,
 * 12001–12191 built from WinHttpBase, 50001–50122 built from OtherBase, explicit codes from 50200
 * to 56005, 57001–57017, and 65534 and 65535. Most names after UnrecoverablePoll are declared
 * equal to earlier members, so one number often carries several names that compare equal.
 * Converting such a value back to text (ToString, Enum.GetName) gives only one of its names, and
 * which one is not guaranteed, so compare values rather than name strings. A member without an
 * initializer takes the previous member's value plus one.
 */
namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Win HTTP Error Code
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa383884%28v=vs.85%29.aspx
    /// </summary>
    public enum WinHttpErrorCode
    {
        /// <summary>
        /// As the first member this is implicitly 0, so default(WinHttpErrorCode) and any unset
        /// field hold it. ERROR_SUCCESS and HttpSuccess later name the same 0.
        /// </summary>
        None, // Not A WinHttpErrorCode. Invalid and indeterminate value.

        /// <summary>
        /// Each WinHttp member below is this base plus an offset. For example, WinHttpTimeout =
        /// 12000 + 2 = 12002. WinHttpConst.WinHttpMinError, 12001, is the first of them.
        /// </summary>
        WinHttpBase = 12000, // Not a valid error condition

        WinHttpOutOfHandles = WinHttpBase + 1,

        WinHttpTimeout = WinHttpBase + 2,

        /// <summary>
        /// The offsets skip numbers such as 3, 8 and 10. Casting one of those, for example
        /// (WinHttpErrorCode)12003, gives a value that Enum.IsDefined rejects and that ToString
        /// prints as digits.
        /// </summary>
        WinHttpInternalError = WinHttpBase + 4,

        WinHttpInvalidUrl = WinHttpBase + 5,

        WinHttpUnrecognizedScheme = WinHttpBase + 6,

        WinHttpNameNotResolved = WinHttpBase + 7,

        WinHttpInvalidOption = WinHttpBase + 9,

        WinHttpOptionNotSettable = WinHttpBase + 11,

        WinHttpShutdown = WinHttpBase + 12,

        WinHttpLogOnFailure = WinHttpBase + 15,

        WinHttpOperationCanceled = WinHttpBase + 17,

        WinHttpIncorrectHandleType = WinHttpBase + 18,

        WinHttpIncorrectHandleState = WinHttpBase + 19,

        WinHttpCannotConnect = WinHttpBase + 29,

        WinHttpConnectionError = WinHttpBase + 30,

        ErrorInternetConnectionReset = WinHttpBase + 31,

        /// <summary>
        /// This is 12032. The jump to +100 on the next line leaves 12033 to 12099 unnamed, except
        /// for the certificate offsets (+37 to +57) declared further down.
        /// </summary>
        WinHttpResendRequest = WinHttpBase + 32,

        WinHttpCannotCallBeforeOpen = WinHttpBase + 100,

        WinHttpCannotCallBeforeSend = WinHttpBase + 101,

        WinHttpCannotCallAfterSend = WinHttpBase + 102,

        WinHttpCannotCallAfterOpen = WinHttpBase + 103,

        WinHttpHeaderNotFound = WinHttpBase + 150,

        ErrorHttpDownlevelServer = WinHttpBase + 151,

        WinHttpInvalidServerResponse = WinHttpBase + 152,

        WinHttpInvalidHeader = WinHttpBase + 153,

        WinHttpInvalidQueryRequest = WinHttpBase + 154,

        WinHttpHeaderAlreadyExists = WinHttpBase + 155,

        WinHttpRedirectFailed = WinHttpBase + 156,

        /// <summary>
        /// Declaration order is not numeric order: this is +178, the next lines go back to +166,
        /// and the certificate codes later restart at +37. Only members without an initializer
        /// depend on the line above them.
        /// </summary>
        WinHttpAutoProxyServiceError = WinHttpBase + 178,

        WinHttpBadAutoProxyScript = WinHttpBase + 166,

        WinHttpUnableToDownloadScript = WinHttpBase + 167,

        WinHttpRedirectNeedsConfirmation = WinHttpBase + 168,

        WinHttpNotInitialized = WinHttpBase + 172,

        WinHttpSecureCertDateInvalid = WinHttpBase + 37,

        WinHttpSecureCertCNInvalid = WinHttpBase + 38,

        WinHttpClientAuthCertNeeded = WinHttpBase + 44,

        WinHttpSecureInvalidCA = WinHttpBase + 45,

        ErrorInternetSecCertErrors = WinHttpBase + 55,

        ErrorInternetSecCertNoRev = WinHttpBase + 56,

        WinHttpSecureCertRevFailed = WinHttpBase + 57,

        WinHttpSecureChannelError = WinHttpBase + 157,

        WinHttpSecureInvalidCert = WinHttpBase + 169,

        WinHttpSecureCertRevoked = WinHttpBase + 170,

        WinHttpSecureFailure = WinHttpBase + 175,

        WinHttpSecureCertWrongUsage = WinHttpBase + 179,

        WinHttpAutoDetectionFailed = WinHttpBase + 180,

        WinHttpHeaderCountExceeded = WinHttpBase + 181,

        WinHttpHeaderSizeOverflow = WinHttpBase + 182,

        WinHttpChunkedEncodingHeaderSizeOverflow = WinHttpBase + 183,

        WinHttpResponseDrainOverflow = WinHttpBase + 184,

        WinHttpClientCertNoPrivateKey = WinHttpBase + 185,

        WinHttpClientCertNoAccessPrivateKey = WinHttpBase + 186,

        /// <summary>
        /// 12190 and 12191 lie above WinHttpConst.WinHttpMaxError (12186), so a check bounded by
        /// those constants treats them as outside the WinHttp range.
        /// </summary>
        KerberosAuthenticationError = WinHttpBase + 190,

        KerberosServerConnectionError = WinHttpBase + 191,

        /// <summary>
        /// This evaluates to 50001 - 1 = 50000.
        /// </summary>
        OtherBase = WinHttpConst.OtherMinError - 1, //it is invalid number because this error must never be exposed.

        /// <summary>
        /// Numbering counts up from OtherBase. OtherInvalidUrl is 50001
        /// (WinHttpConst.OtherMinError), OtherTooManyRedirects is 50002, and so on up to
        /// OtherResponseCodeFailure at 50014.
        /// </summary>
        OtherInvalidUrl,
        OtherTooManyRedirects,
        OtherDecompressionFailure,
        OtherTooManyUrls,
        OtherTooMuchTime,
        OtherTooManyFrameRecursions,
        OtherTooManyDomains,
        OtherTooManyUrlsPerDomain,
        OtherMissingReturnCode,
        OtherDnsFailure,
        OtherConnectionFailure,
        OtherTooManyBytesUrl,
        OtherTooManyBytesTest,
        OtherResponseCodeFailure,
        /// <summary>
        /// The explicit 50019 leaves 50015 to 50018 unnamed. The next nine members count on from
        /// it, giving 50020 to 50028.
        /// </summary>
        OtherFileDownloadRejectionFailure = 50019,
        OtherTooManyBytesTestFromObjectUrl,
        OtherTooManyRedirectsTestFromObjectUrl,
        OtherTooMuchTimeTest,
        OtherSendFailure,
        OtherReceiveFailure,
        OtherResponseCodeFailureOK,
        OtherInitializationFailure,
        OtherBlockedByClient,
        OtherFileUploadNotFound,
        /// <summary>
        /// The explicit 50029 equals what counting from 50019 already gives. Inserting a member
        /// after OtherFileDownloadRejectionFailure pushes OtherFileUploadNotFound to 50029 as well,
        /// and two names would then share it.
        /// </summary>
        OtherBlockedByResponse = 50029,

        /// <summary>
        /// A new run starts at 50051. The explicit initializers below (50056, 50058, 50060, 50061)
        /// restate the values that counting would give anyway.
        /// </summary>
        OtherContentCompareFileFailure = 50051,
        OtherContentComparePreviousFailure,
        OtherContentCompareRegexFailure,
        OtherContentSizeTestUrlFailure,
        OtherContentSizePageFailure,
        OtherContentCountRequestsFailure = 50056,
        OtherContentCountHostsFailure,
        OtherAddressFailure = 50058,
        OtherAddressChildFailure,
        OtherContentCompareHttpResponseCode = 50060,
        OtherContentCompareHttpResponseHeaders = 50061,

        /// <summary>
        /// The transaction run starts at 50101 and counts up one per line to
        /// OtherInvalidTransactionClickAndWait at 50111. OtherTransactionStepItemFailure then
        /// states 50112 explicitly.
        /// </summary>
        OtherNoTransactionSteps = 50101,
        OtherInvalidTransactionNavigationLocation,
        OtherNoTransactionNavigationOnFirstStep,
        OtherNoTransactionNavigationOnLastStep,
        OtherTooManyTransactionSteps,
        OtherInvalidTransactionSubmitForm,
        OtherTooMuchTimeTransactionTest,
        OtherExpectedNextTransactionStep,
        OtherNoEndToExecVerb,
        OtherNoNavigateVerbForNavigatePostData,
        OtherInvalidTransactionClickAndWait,
        OtherTransactionStepItemFailure = 50112,

        /// <summary>
        /// 50113 equals WinHttpConst.OtherMaxError. The members after it, 50114 to 50122, lie above
        /// that bound.
        /// </summary>
        OtherSecureUnknownCertificateFailure = 50113,
        OtherSslFailure = 50114,
        OtherAuthorizationFailure,
        OtherNetworkChangedFailure,
        OtherSpdyProtocolError,
        OtherInsufficientResources,
        OtherFailed,
        OtherTlsHandshakeTimeout,
        OtherFileSizeMismatch,
        OtherLocalWrite = 50122,

        /// <summary>
        /// 50200 and 50201 fall outside both WinHttpConst Other bounds.
        /// </summary>
        UnexpectedBrowserError = 50200,
        UnexplainedInterstitialError = 50201,

        /// <summary>
        /// Only the two ends are named. A number between them, such as 51500, is not a member, so
        /// ToString returns "51500" and Enum.IsDefined returns false.
        /// </summary>
        AgentBrowserErrorBase = 51000,
        AgentBrowserErrorStop = 53000,

        /// <summary>
        /// As with the agent pair, 55400 and 55600 are named but the values between them are not.
        /// Four later aliases also resolve to 55400.
        /// </summary>
        ResponseCodeFailureErrorBase = 55400,
        ResponseCodeFailureErrorStop = 55600,

        /// <summary>
        /// These are explicit consecutive codes from 56000 to 56005. Each has exactly one
        /// ERROR_INTERNET_* alias below.
        /// </summary>
        Authentication = 56000,
        Http3ConnectionFailure = 56001,
        Http3QuicConnect = 56002,
        ProxyHandshake = 56003,
        SslClientCertificate = 56004,
        UnrecoverablePoll = 56005,

        /// <summary>
        /// 0xfffe is 65534 and 0xffff is 65535, the highest values in the enum. Unexpected and
        /// UnknownError later share 65535.
        /// </summary>
        UnknownWindowsApiError = 0xfffe,
        Unknown = 0xffff,

        // Win32-style names (mapping of curl results, see Core Web/HttpUploader.cs)
        ERROR_SUCCESS = None,
        /// <summary>
        /// From here down to the 57001 run, every name is initialized from an existing value and
        /// adds no new number. For example, ERROR_INTERNAL_GENERIC_ERROR == WinHttpInternalError
        /// (12004) is true, and both names parse to the same value.
        /// </summary>
        ERROR_INTERNAL_GENERIC_ERROR = WinHttpInternalError,
        ERROR_INTERNAL_INVALID_URL = WinHttpInvalidUrl,
        ERROR_INTERNAL_TOO_MANY_REDIRECTS = WinHttpRedirectFailed,
        ERROR_INTERNAL_WRITE_ERROR = OtherLocalWrite,
        /// <summary>
        /// WinHttpCannotConnect (12029) is also named ERROR_WINHTTP_CANNOT_CONNECT,
        /// ConnectionFailure and WINHTTP_CANNOT_CONNECT. A switch can hold only one case label for
        /// 12029, so only one of these names can appear as a label.
        /// </summary>
        ERROR_INTERNET_CANNOT_CONNECT = WinHttpCannotConnect,
        ERROR_INTERNET_LOGIN_FAILURE = WinHttpLogOnFailure,
        ERROR_INTERNET_OPERATION_CANCELLED = WinHttpOperationCanceled,
        ERROR_INTERNET_CONNECTION_RESET = ErrorInternetConnectionReset,
        ERROR_INTERNET_CLIENT_AUTH_NOT_SETUP = OtherFileDownloadRejectionFailure,
        ERROR_INTERNET_SERVER_UNREACHABLE = Authentication,
        ERROR_INTERNET_NOT_INITIALIZED = Http3ConnectionFailure,
        ERROR_INTERNET_CONNECTION_ABORTED = Http3QuicConnect,
        ERROR_INTERNET_PROXY_CLIENT_AUTH_CERT_NEEDED = ProxyHandshake,
        ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED = SslClientCertificate,
        ERROR_INTERNET_INVALID_OPERATION = UnrecoverablePoll,
        ERROR_WINHTTP_TIMEOUT = WinHttpTimeout,
        ERROR_WINHTTP_NAME_NOT_RESOLVED = WinHttpNameNotResolved,
        ERROR_WINHTTP_CANNOT_CONNECT = WinHttpCannotConnect,
        ERROR_WINHTTP_CONNECTION_ERROR = WinHttpConnectionError,
        ERROR_WINHTTP_INVALID_SERVER_RESPONSE = WinHttpInvalidServerResponse,
        ERROR_SECURESOCKET_ATTACK_FAILED = OtherSslFailure,
        ERROR_WINHTTP_UNRECOGNIZED_SCHEME = WinHttpUnrecognizedScheme,
        ERROR_WINHTTP_TOO_MANY_REQUESTS = OtherTooManyTransactionSteps,

        // names of the transaction-step errors used by the synthetic transaction parser
        TransactionIsMissingSteps = OtherNoTransactionSteps,
        /// <summary>
        /// These transaction names resolve into the 50101 run. For example,
        /// TransactionFirstStepIsMissingVerbs is 50103 and PostDataIndicatedWhereOpenVerbIsMissing
        /// is 50110.
        /// </summary>
        TransactionFirstStepIsMissingVerbs = OtherNoTransactionNavigationOnFirstStep,
        TransactionHasTooManySteps = OtherTooManyTransactionSteps,
        TransactionAStepDoesNotIncludeANavigationVerb = OtherExpectedNextTransactionStep,
        NavigationDestinationNotSpecified = OtherInvalidTransactionNavigationLocation,
        PostDataIndicatedWhereOpenVerbIsMissing = OtherNoNavigateVerbForNavigatePostData,
        TransactionImpactingErrorSubmitFormError = OtherInvalidTransactionSubmitForm,
        TransactionImpactingErrorClickAndWaitError = OtherInvalidTransactionClickAndWait,

        // short names of the secure-channel errors (certificate checks)
        SecureFailure = WinHttpSecureFailure,
        /// <summary>
        /// These are short aliases for the secure codes. For example, SecureCertDateInvalid is
        /// 12037 and SecureCertRevFailed is 12057.
        /// </summary>
        SecureCertDateInvalid = WinHttpSecureCertDateInvalid,
        SecureCertCnInvalid = WinHttpSecureCertCNInvalid,
        SecureInvalidCa = WinHttpSecureInvalidCA,
        SecureCertWrongUsage = WinHttpSecureCertWrongUsage,
        SecureCertRevoked = WinHttpSecureCertRevoked,
        SecureInvalidCert = WinHttpSecureInvalidCert,
        SecureCertRevFailed = WinHttpSecureCertRevFailed,
        // names used by the back-end data objects for the values above
        CONNECTION_RESET_BY_REMOTE_PEER = ErrorInternetConnectionReset,
        CONTENT_MD5_MATCH_FAILURE = OtherContentCompareFileFailure,
        ConnectionFailure = WinHttpCannotConnect, WINHTTP_CANNOT_CONNECT = WinHttpCannotConnect,
        DnsFailure = WinHttpNameNotResolved, WINHTTP_CANNOT_RESOLVE = WinHttpNameNotResolved,
        ERROR_INTERNET_FLASH_SCRIPT_EXCEPTION = UnexpectedBrowserError,
        ERROR_WINHTTP_SECURE_FAILURE = WinHttpSecureFailure,
        WINHTTP_CONNECTION_TLS_FAILURE = WinHttpSecureFailure,
        WINHTTP_SECURE_CERT_DATE_INVALID = WinHttpSecureCertDateInvalid,
        HTTP_ALREADY_COMPLETE = WinHttpCannotCallAfterSend,
        /// <summary>
        /// Both names on this line are 12152 (WinHttpInvalidServerResponse), a value that
        /// ERROR_WINHTTP_INVALID_SERVER_RESPONSE also carries.
        /// </summary>
        HTTP_CONTENT_DECODING_FAILURE = WinHttpInvalidServerResponse, WINHTTP_DEFLATE_ERROR = WinHttpInvalidServerResponse,
        HTTP_RANGE_NOT_SATISFIABLE = ResponseCodeFailureErrorBase, ResponseHttpError = ResponseCodeFailureErrorBase,
        WINHTTP_ERROR_PAGE_11 = ResponseCodeFailureErrorBase, WINHTTP_ERROR_PAGE_Invalid = ResponseCodeFailureErrorBase,
        WINHTTP_FILTER_ERROR = OtherBlockedByResponse,
        HttpSuccess = None,
        IgnorableInvalidUrl = WinHttpInvalidUrl, WINHTTP_INVALID_URL = WinHttpInvalidUrl,
        LOGIN_FAILURE = WinHttpLogOnFailure, WINHTTP_LOGIN_FAILURE = WinHttpLogOnFailure,
        MAX_SESSIONS_EXHAUSTED = WinHttpOutOfHandles,
        /// <summary>
        /// The three names on this line and WINHTTP_NO_RESPONSE on the next all equal
        /// WinHttpConnectionError, 12030, as does ERROR_WINHTTP_CONNECTION_ERROR.
        /// </summary>
        NORESPONSE = WinHttpConnectionError, NO_RESPONSE_HEADER = WinHttpConnectionError, WINHTTP_CONNECTION_GENERIC = WinHttpConnectionError,
        WINHTTP_NO_RESPONSE = WinHttpConnectionError,
        /// <summary>
        /// These four names, ERROR_WINHTTP_TIMEOUT and WinHttpTimeout itself all hold 12002.
        /// </summary>
        ReceiveTimeout = WinHttpTimeout, Timeout = WinHttpTimeout, WINHTTPTIMEOUT = WinHttpTimeout,
        WINHTTP_TIMEOUT = WinHttpTimeout,
        WINHTTP_AUTODETECTION_FAILED = WinHttpAutoDetectionFailed,
        WINHTTP_AUTO_PROXY_SERVICE_ERROR = WinHttpAutoProxyServiceError,
        WINHTTP_BAD_AUTO_PROXY_SCRIPT = WinHttpBadAutoProxyScript,
        WINHTTP_CLIENT_AUTH_CERT_NEEDED = WinHttpClientAuthCertNeeded,
        WINHTTP_HEADER_ALREADY_EXISTS = WinHttpHeaderAlreadyExists,
        WINHTTP_HEADER_NOT_FOUND = WinHttpHeaderNotFound,
        WINHTTP_INCORRECT_HANDLE_STATE = WinHttpIncorrectHandleState,
        WINHTTP_INCORRECT_HANDLE_TYPE = WinHttpIncorrectHandleType,
        WINHTTP_INTERNAL_ERROR = WinHttpInternalError,
        WINHTTP_INVALID_OPTION = WinHttpInvalidOption,
        WINHTTP_INVALID_QUERY_REQUEST = WinHttpInvalidQueryRequest,
        WINHTTP_SECURE_INVALID_CERT = WinHttpSecureInvalidCert,
        WINHTTP_NOT_INITIALIZED = WinHttpNotInitialized,
        WINHTTP_OPERATION_ABORTED = WinHttpOperationCanceled, WINHTTP_OPERATION_CANCELLED = WinHttpOperationCanceled,
        WINHTTP_OPTION_NOT_SETTABLE = WinHttpOptionNotSettable,
        WINHTTP_REDIRECT_FAILED = WinHttpRedirectFailed,
        WINHTTP_SECURE_CERT_CN_INVALID = WinHttpSecureCertCNInvalid,
        WINHTTP_SECURE_CERT_REVOKED = WinHttpSecureCertRevoked,
        WINHTTP_SECURE_CERT_REV_FAILED = WinHttpSecureCertRevFailed,
        WINHTTP_SECURE_CERT_WRONG_USAGE = WinHttpSecureCertWrongUsage,
        WINHTTP_SECURE_CHANNEL_ERROR = WinHttpSecureChannelError,
        WINHTTP_SECURE_INVALID_CA = WinHttpSecureInvalidCA,
        // names the Hawk synthetic library (009) uses; the numbers its sibling jobs write as literals
        ERROR_WINHTTP_SECURE_INVALID_CERT = WinHttpSecureInvalidCert,
        Wininet_Internet_Operation_Cancelled = WinHttpOperationCanceled,
        CustomDirectionErrorNullUrl = WinHttpRedirectFailed, WinHttp_Response_Redirect_Unresolvable = WinHttpRedirectFailed,
        /// <summary>
        /// OtherTooManyRedirects is 50002. WinHttp_Too_Many_Redirects on the next line is a
        /// different code, 50021.
        /// </summary>
        CustomDirectionTooManyHops = OtherTooManyRedirects, WinHttp_Response_Redirect = OtherTooManyRedirects,
        WinHttp_Too_Many_Redirects = OtherTooManyRedirectsTestFromObjectUrl,
        ResponseTooLarge = OtherTooManyBytesUrl, WinHttp_Incomplete_Response_Body = OtherTooManyBytesUrl,
        WinHttp_Too_Many_Bytes = OtherTooManyBytesTestFromObjectUrl,
        WinHttp_Too_Many_Total_Bytes = OtherTooManyBytesTest,
        WinHttp_Too_Many_Urls = OtherTooManyUrls,
        WinHttp_Response_Incomplete = OtherTooMuchTime,
        WinHttp_Step_Timeout = OtherTooMuchTimeTest,
        WinHttp_Transaction_Timeout = OtherTooMuchTimeTransactionTest,
        WinHttp_Exceeded_Frame_Recursion_Limit = OtherTooManyFrameRecursions,
        /// <summary>
        /// OtherBase + 7 is 50007, the value OtherTooManyDomains gets by counting, so this name is
        /// one more alias of that member.
        /// </summary>
        WinHttp_HostNameResolution = OtherBase + 7, // 50007, the internal DNS failure
        /// <summary>
        /// OtherExpectedNextTransactionStep is 50108. This line and the next give it three more
        /// names, in addition to TransactionAStepDoesNotIncludeANavigationVerb.
        /// </summary>
        CertificateExpired = OtherExpectedNextTransactionStep, WinHttp_Transaction_Previous_Step_Assert_Failed = OtherExpectedNextTransactionStep,
        WinHttp_Transaction_Assert_Failed = OtherExpectedNextTransactionStep,
        WinHttp_Transaction_Previous_Step_Failed = OtherTransactionStepItemFailure,
        Unexpected = Unknown, UnknownError = Unknown,
        // back-end names that the waterfall metric's switches list beside the codes above, so each needs a value of its own
        WINHTTP_CANNOT_CONNECT_REMOTELY = 57001, WINHTTP_CONNECTION_DNS_ERROR = 57002, OPERATION_TIMEDOUT = 57003, WINHTTP_CONNECTION_NO_RESPONSE = 57004, WINHTTP_CONNECTION_LOST = 57005, WINHTTP_GZIP_ERROR = 57006,
        HTTP_SENTRY_ERROR = 57007, WINHTTP_SECURE_CERT_WEAK_SIGNATURE = 57008, WINHTTP_SECURE_INVALID_NAME = 57009, WINHTTP_SECURE_NO_INTERMEDIATE_CERT = 57010, WINHTTP_SECURE_NO_CERT = 57011, WINHTTP_SERVER_CERT_CERTIFICATE_CHAIN_ERROR = 57012,
        WINHTTP_INVALID_SERVER_CERT = 57013, HTTPS_CERTIFICATE_EXPIRED = 57014, HTTPS_CERTIFICATE_ERROR = 57015, WINHTTP_CONNECTION_TIMEOUT = 57016, WINHTTP_REQUEST_TIMEOUT = 57017,
    }
}
