/*
 * Names numeric failure codes in separate bands: a 12000 band of WinHttp codes, a 50000 band for
 * URL, content and transaction failures, a 50200 browser band, and two catch-all values near
 * 0xffff. Every member has an explicit value, so listing order can change without effect, but
 * renumbering a member changes the integer it stands for. Values have gaps, so casting an unlisted
 * integer such as 12003 yields an unnamed value whose ToString is "12003" and for which
 * Enum.IsDefined is false.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpErrorCode
    {
        /// <summary>
        /// None is 0, so it is also the value of any field or array element of this type that was
        /// never assigned.
        /// </summary>
        None = 0,

        #region WinHttp Errors

        /// <summary>
        /// WinHttpBase sits one below the first real code, 12001, and names no failure of its own.
        /// </summary>
        WinHttpBase = 12000,

        WinHttpOutOfHandles = 12001,
        WinHttpTimeout = 12002,
        WinHttpInternalError = 12004,
        WinHttpInvalidUrl = 12005,
        WinHttpUnrecognizedScheme = 12006,
        WinHttpNameNotResolved = 12007,
        WinHttpInvalidOption = 12009,
        WinHttpOptionNotSettable = 12011,
        WinHttpShutdown = 12012,
        WinHttpLogOnFailure = 12015,
        WinHttpOperationCanceled = 12017,
        WinHttpIncorrectHandleType = 12018,
        WinHttpIncorrectHandleState = 12019,
        WinHttpCannotConnect = 12029,
        WinHttpConnectionError = 12030,
        ErrorInternetConnectionReset = 12031,
        WinHttpResendRequest = 12032,
        WinHttpCannotCallBeforeOpen = 12100,
        WinHttpCannotCallBeforeSend = 12101,
        WinHttpCannotCallAfterSend = 12102,
        WinHttpCannotCallAfterOpen = 12103,
        WinHttpHeaderNotFound = 12150,
        ErrorHttpDownlevelServer = 12151,
        WinHttpInvalidServerResponse = 12152,
        WinHttpInvalidHeader = 12153,
        WinHttpInvalidQueryRequest = 12154,
        WinHttpHeaderAlreadyExists = 12155,
        WinHttpRedirectFailed = 12156,
        WinHttpAutoProxyServiceError = 12178,
        /// <summary>
        /// 12166 to 12168 are listed after 12178; the explicit values make listing order
        /// irrelevant, and Enum.GetValues returns them sorted by value.
        /// </summary>
        WinHttpBadAutoProxyScript = 12166,
        WinHttpUnableToDownloadScript = 12167,
        WinHttpRedirectNeedsConfirmation = 12168,
        WinHttpNotInitialized = 12172,
        /// <summary>
        /// The security codes from 12037 to 12179 interleave numerically with the entries above;
        /// ErrorInternetSecCertErrors and ErrorInternetSecCertNoRev keep their Error prefix but
        /// belong to the same band.
        /// </summary>
        WinHttpSecureCertDateInvalid = 12037,
        WinHttpSecureCertCNInvalid = 12038,
        WinHttpClientAuthCertNeeded = 12044,
        WinHttpSecureInvalidCA = 12045,
        ErrorInternetSecCertErrors = 12055,
        ErrorInternetSecCertNoRev = 12056,
        WinHttpSecureCertRevFailed = 12057,
        WinHttpSecureChannelError = 12157,
        WinHttpSecureInvalidCert = 12169,
        WinHttpSecureCertRevoked = 12170,
        WinHttpSecureFailure = 12175,
        WinHttpSecureCertWrongUsage = 12179,
        WinHttpAutoDetectionFailed = 12180,
        WinHttpHeaderCountExceeded = 12181,
        WinHttpHeaderSizeOverflow = 12182,
        WinHttpChunkedEncodingHeaderSizeOverflow = 12183,
        WinHttpResponseDrainOverflow = 12184,
        WinHttpClientCertNoPrivateKey = 12185,
        WinHttpClientCertNoAccessPrivateKey = 12186,

        #endregion

        #region Other Errors

        /// <summary>
        /// OtherBase is 50000, one below OtherInvalidUrl, just as WinHttpBase sits below the first
        /// WinHttp code.
        /// </summary>
        OtherBase = 50000,
        OtherInvalidUrl = 50001,
        OtherTooManyRedirects = 50002,
        OtherDecompressionFailure = 50003,
        OtherTooManyUrls = 50004,
        OtherTooMuchTime = 50005,
        OtherTooManyFrameRecursions = 50006,
        OtherTooManyDomains = 50007,
        OtherTooManyUrlsPerDomain = 50008,
        OtherMissingReturnCode = 50009,
        OtherDnsFailure = 50010,
        OtherConnectionFailure = 50011,
        OtherTooManyBytesUrl = 50012,
        OtherTooManyBytesTest = 50013,
        OtherResponseCodeFailure = 50014,
        /// <summary>
        /// 50015 to 50018 are unused, so the band jumps from OtherResponseCodeFailure at 50014 to
        /// 50019.
        /// </summary>
        OtherFileDownloadRejectionFailure = 50019,
        OtherTooManyBytesTestFromObjectUrl = 50020,
        OtherTooManyRedirectsTestFromObjectUrl = 50021,
        OtherTooMuchTimeTest = 50022,
        OtherSendFailure = 50023,
        OtherReceiveFailure = 50024,
        OtherResponseCodeFailureOK = 50025,
        OtherInitializationFailure = 50026,
        OtherBlockedByClient = 50027,
        OtherFileUploadNotFound = 50028,
        OtherBlockedByResponse = 50029,
        /// <summary>
        /// Content-check codes occupy 50051 to 50061, leaving 50030 to 50050 unnamed.
        /// </summary>
        OtherContentCompareFileFailure = 50051,
        OtherContentComparePreviousFailure = 50052,
        OtherContentCompareRegexFailure = 50053,
        OtherContentSizeTestUrlFailure = 50054,
        OtherContentSizePageFailure = 50055,
        OtherContentCountRequestsFailure = 50056,
        OtherContentCountHostsFailure = 50057,
        OtherAddressFailure = 50058,
        OtherAddressChildFailure = 50059,
        OtherContentCompareHttpResponseCode = 50060,
        OtherContentCompareHttpResponseHeaders = 50061,
        /// <summary>
        /// Transaction-step codes start at 50101 and run without gaps through
        /// OtherSpdyProtocolError at 50117.
        /// </summary>
        OtherNoTransactionSteps = 50101,
        OtherInvalidTransactionNavigationLocation = 50102,
        OtherNoTransactionNavigationOnFirstStep = 50103,
        OtherNoTransactionNavigationOnLastStep = 50104,
        OtherTooManyTransactionSteps = 50105,
        OtherInvalidTransactionSubmitForm = 50106,
        OtherTooMuchTimeTransactionTest = 50107,
        OtherExpectedNextTransactionStep = 50108,
        OtherNoEndToExecVerb = 50109,
        OtherNoNavigateVerbForNavigatePostData = 50110,
        OtherInvalidTransactionClickAndWait = 50111,
        OtherTransactionStepItemFailure = 50112,
        OtherSecureUnknownCertificateFailure = 50113,
        OtherSslFailure = 50114,
        OtherAuthorizationFailure = 50115,
        OtherNetworkChangedFailure = 50116,
        OtherSpdyProtocolError = 50117,

        #endregion

        #region Unexpected Browser Error

        /// <summary>
        /// A separate band at 50200 keeps these errors clear of the 50001 to 50117 codes above.
        /// </summary>
        UnexpectedBrowserError = 50200,
        UnexplainedInterstitialError = 50201,

        #endregion

        #region Unknown

        /// <summary>
        /// 0xfffe is 65534 and 0xffff is 65535, above every other member, so these catch-all values
        /// cannot collide with any listed code.
        /// </summary>
        UnknownWindowsApiError = 0xfffe,
        Unknown = 0xffff

        #endregion

    }
}
