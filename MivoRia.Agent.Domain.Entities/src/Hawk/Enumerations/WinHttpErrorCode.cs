/*
 * Error codes for a request or test, grouped in bands. 12000 to 12191 follow the Windows WinHTTP
 * error numbers, and 50000 to 50122 are the codes named Other. 50200 and 50201 cover browser
 * errors. 51000 to 53000 and 55400 to 55600 are ranges named only by their ends, 56000 to 56005
 * cover further failures, and 65534 and 65535 close the list. Every value fits in 16 bits, so it
 * can be stored in a ushort such as IBaseZoneData.ErrorCode and cast back.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum WinHttpErrorCode : int
    {
        // internal WinHttp error codes
        None                               = 0x00000000, // 0
        /// <summary>
        /// WinHttpBase is the first number of the WinHTTP band; 12003, 12008, 12010 and other gaps
        /// have no member, so ToString prints those codes as plain numbers.
        /// </summary>
        WinHttpBase                        = 0x00002EE0, // 12000
        WinHttpOutOfHandles                = 0x00002EE1, // 12001
        WinHttpTimeout                     = 0x00002EE2, // 12002
        WinHttpInternalError               = 0x00002EE4, // 12004
        WinHttpInvalidUrl                  = 0x00002EE5, // 12005
        WinHttpUnrecognizedScheme          = 0x00002EE6, // 12006
        WinHttpNameNotResolved             = 0x00002EE7, // 12007
        WinHttpInvalidOption               = 0x00002EE9, // 12009
        WinHttpOptionNotSettable           = 0x00002EEB, // 12011
        WinHttpShutdown                    = 0x00002EEC, // 12012
        WinHttpLogOnFailure                = 0x00002EEF, // 12015
        WinHttpOperationCanceled           = 0x00002EF1, // 12017
        WinHttpIncorrectHandleType         = 0x00002EF2, // 12018
        WinHttpIncorrectHandleState        = 0x00002EF3, // 12019
        WinHttpCannotConnect               = 0x00002EFD, // 12029
        WinHttpConnectionError             = 0x00002EFE, // 12030
        /// <summary>
        /// Some names in this band use an ErrorInternet or ErrorHttp prefix instead of WinHttp, yet
        /// they sit in the same numeric sequence.
        /// </summary>
        ErrorInternetConnectionReset       = 0x00002EFF, // 12031
        WinHttpResendRequest               = 0x00002F00, // 12032
        WinHttpSecureCertDateInvalid       = 0x00002F05, // 12037
        WinHttpSecureCertCNInvalid         = 0x00002F06, // 12038
        WinHttpClientAuthCertNeeded        = 0x00002F0C, // 12044
        WinHttpSecureInvalidCA             = 0x00002F0D, // 12045
        ErrorInternetSecCertErrors         = 0x00002F17, // 12055
        ErrorInternetSecCertNoRev          = 0x00002F18, // 12056
        WinHttpSecureCertRevFailed         = 0x00002F19, // 12057
        WinHttpCannotCallBeforeOpen        = 0x00002F44, // 12100
        WinHttpCannotCallBeforeSend        = 0x00002F45, // 12101
        WinHttpCannotCallAfterSend         = 0x00002F46, // 12102
        WinHttpCannotCallAfterOpen         = 0x00002F47, // 12103
        WinHttpHeaderNotFound              = 0x00002F76, // 12150
        ErrorHttpDownlevelServer           = 0x00002F77, // 12151
        WinHttpInvalidServerResponse       = 0x00002F78, // 12152
        WinHttpInvalidHeader               = 0x00002F79, // 12153
        WinHttpInvalidQueryRequest         = 0x00002F7A, // 12154
        WinHttpHeaderAlreadyExists         = 0x00002F7B, // 12155
        WinHttpRedirectFailed              = 0x00002F7C, // 12156
        WinHttpSecureChannelError          = 0x00002F7D, // 12157
        WinHttpBadAutoProxyScript          = 0x00002F86, // 12166
        WinHttpUnableToDownloadScript      = 0x00002F87, // 12167
        WinHttpRedirectNeedsConfirmation   = 0x00002F88, // 12168
        WinHttpSecureInvalidCert           = 0x00002F89, // 12169
        WinHttpSecureCertRevoked           = 0x00002F8A, // 12170
        WinHttpNotInitialized              = 0x00002F8C, // 12172
        WinHttpSecureFailure               = 0x00002F8F, // 12175
        WinHttpAutoProxyServiceError       = 0x00002F92, // 12178
        WinHttpSecureCertWrongUsage        = 0x00002F93, // 12179
        WinHttpAutoDetectionFailed         = 0x00002F94, // 12180
        WinHttpHeaderCountExceeded         = 0x00002F95, // 12181
        WinHttpHeaderSizeOverflow          = 0x00002F96, // 12182
        WinHttpChunkedEncodingHeaderSizeOverflow = 0x00002F97, // 12183
        WinHttpResponseDrainOverflow       = 0x00002F98, // 12184
        WinHttpClientCertNoPrivateKey      = 0x00002F99, // 12185
        WinHttpClientCertNoAccessPrivateKey = 0x00002F9A, // 12186
        KerberosAuthenticationError  = 0x00002F9E, // 12190
        KerberosServerConnectionError = 0x00002F9F, // 12191

        // Other
        OtherBase                          = 0x0000C350, // 50000
        OtherInvalidUrl                    = 0x0000C351, // 50001
        OtherTooManyRedirects              = 0x0000C352, // 50002
        OtherDecompressionFailure          = 0x0000C353, // 50003
        OtherTooManyUrls                   = 0x0000C354, // 50004
        OtherTooMuchTime                   = 0x0000C355, // 50005
        OtherTooManyFrameRecursions        = 0x0000C356, // 50006
        OtherTooManyDomains                = 0x0000C357, // 50007
        OtherTooManyUrlsPerDomain          = 0x0000C358, // 50008
        OtherMissingReturnCode             = 0x0000C359, // 50009
        OtherDnsFailure                    = 0x0000C35A, // 50010
        OtherConnectionFailure             = 0x0000C35B, // 50011
        OtherTooManyBytesUrl               = 0x0000C35C, // 50012
        OtherTooManyBytesTest              = 0x0000C35D, // 50013
        /// <summary>
        /// OtherResponseCodeFailure and OtherResponseCodeFailureOK further down are distinct
        /// values, so a check against one does not match the other.
        /// </summary>
        OtherResponseCodeFailure           = 0x0000C35E, // 50014
        /// <summary>
        /// Numbers 50015 to 50018 have no member; the sequence resumes at
        /// OtherFileDownloadRejectionFailure.
        /// </summary>
        OtherFileDownloadRejectionFailure  = 0x0000C363, // 50019
        OtherTooManyBytesTestFromObjectUrl = 0x0000C364, // 50020
        OtherTooManyRedirectsTestFromObjectUrl = 0x0000C365, // 50021
        OtherTooMuchTimeTest               = 0x0000C366, // 50022
        OtherSendFailure                   = 0x0000C367, // 50023
        OtherReceiveFailure                = 0x0000C368, // 50024
        OtherResponseCodeFailureOK         = 0x0000C369, // 50025
        OtherInitializationFailure         = 0x0000C36A, // 50026
        OtherBlockedByClient               = 0x0000C36B, // 50027
        OtherFileUploadNotFound            = 0x0000C36C, // 50028
        OtherBlockedByResponse             = 0x0000C36D, // 50029
        /// <summary>
        /// Numbers 50030 to 50050 are unnamed; the content compare and content count codes start
        /// the next run.
        /// </summary>
        OtherContentCompareFileFailure     = 0x0000C383, // 50051
        OtherContentComparePreviousFailure = 0x0000C384, // 50052
        OtherContentCompareRegexFailure    = 0x0000C385, // 50053
        OtherContentSizeTestUrlFailure     = 0x0000C386, // 50054
        OtherContentSizePageFailure        = 0x0000C387, // 50055
        OtherContentCountRequestsFailure   = 0x0000C388,// 50056
        OtherContentCountHostsFailure      = 0x0000C389, // 50057
        OtherAddressFailure                = 0x0000C38A, // 50058
        OtherAddressChildFailure           = 0x0000C38B, // 50059
        OtherContentCompareHttpResponseCode = 0x0000C38C, // 50060
        OtherContentCompareHttpResponseHeaders = 0x0000C38D, // 50061
        /// <summary>
        /// The transaction step codes start a further run at OtherBase + 101.
        /// </summary>
        OtherNoTransactionSteps            = 0x0000C3B5, // 50101
        OtherInvalidTransactionNavigationLocation = 0x0000C3B6, // 50102
        OtherNoTransactionNavigationOnFirstStep = 0x0000C3B7, // 50103
        OtherNoTransactionNavigationOnLastStep = 0x0000C3B8, // 50104
        OtherTooManyTransactionSteps       = 0x0000C3B9, // 50105
        OtherInvalidTransactionSubmitForm  = 0x0000C3BA, // 50106
        OtherTooMuchTimeTransactionTest    = 0x0000C3BB, // 50107
        OtherExpectedNextTransactionStep   = 0x0000C3BC, // 50108
        OtherNoEndToExecVerb               = 0x0000C3BD, // 50109
        OtherNoNavigateVerbForNavigatePostData = 0x0000C3BE, // 50110
        OtherInvalidTransactionClickAndWait = 0x0000C3BF, // 50111
        OtherTransactionStepItemFailure    = 0x0000C3C0, // 50112
        OtherSecureUnknownCertificateFailure = 0x0000C3C1, // 50113
        OtherSslFailure                      = 0x0000C3C2, // 50114
        OtherAuthorizationFailure            = 0x0000C3C3, // 50115
        OtherNetworkChangedFailure           = 0x0000C3C4, // 50116
        OtherSpdyProtocolError               = 0x0000C3C5, // 50117
        OtherInsufficientResources           = 0x0000C3C6, // 50118
        OtherFailed                          = 0x0000C3C7, // 50119
        OtherTlsHandshakeTimeout             = 0x0000C3C8, // 50120
        OtherFileSizeMismatch                = 0x0000C3C9, // 50121
        OtherLocalWrite                      = 0x0000C3CA, // 50122

        // Browser Error Codes
        UnexpectedBrowserError             = 0x0000C418, // 50200
        UnexplainedInterstitialError       = 0x0000C419, // 50201

        // Agent Browser Error Codes
        AgentBrowserErrorBase              = 0x0000C738, // 51000
        AgentBrowserErrorStop              = 0x0000CF08, // 53000

        // Response Code Failure Codes
        ResponseCodeFailureErrorBase       = 0x0000D868, // 55400
        ResponseCodeFailureErrorStop       = 0x0000D930,  // 55600
        /// <summary>
        /// Authentication opens a run of six consecutive codes, through UnrecoverablePoll, starting
        /// 400 above ResponseCodeFailureErrorStop.
        /// </summary>
        Authentication                      = 0x0000DAC0, // 56000
        Http3ConnectionFailure              = 0x0000DAC1, // 56001
        Http3QuicConnect                    = 0x0000DAC2, // 56002
        ProxyHandshake                      = 0x0000DAC3, // 56003
        SslClientCertificate                = 0x0000DAC4, // 56004
        UnrecoverablePoll                   = 0x0000DAC5, // 56005
        /// <summary>
        /// UnknownWindowsApiError and Unknown take the two highest 16-bit values, so they stay
        /// apart from every band and still fit a ushort.
        /// </summary>
        UnknownWindowsApiError              = 0x0000FFFE, // 65534
        Unknown                            = 0x0000FFFF, // 65535
    }
}
