using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Callback Status
    /// http://msdn.microsoft.com/en-us/library/aa384094%28v=vs.85%29.aspx callback options
    /// </summary>
    [Flags]
    public enum WinHttpCallbackStatus
    {
        /// <summary>
        /// Closing the connection to the server.
        /// <para>The lpvStatusInformation parameter is NULL.</para>
        /// <para>The dwStatusInformationLength parameter is 0.</para>
        /// </summary>
        ClosingConnection = 0x00000100,

        /// <summary>
        /// Successfully closed the connection to the server.
        /// </summary>
        ConnectionClosed = 0x00000200,

        /// <summary>
        /// Successfully connected to the server.
        /// <para>The lpvStatusInformation parameter contains a pointer to an LPWINHTTP_CONNECTION_INFO structure.</para>
        /// <para>The dwStatusInformationLength parameter contains the size of the structure.</para>
        /// </summary>
        ConnectedToServer = 0x00000008,

        /// <summary>
        /// Connecting to the server.
        /// <para>The lpvStatusInformation parameter contains a pointer to a string that specifies the IP address of the server in dotted-decimal string form.</para>
        /// <para>The dwStatusInformationLength parameter contains the length of the string, in WCHARs, including the terminating null character.</para>
        /// </summary>
        ConnectingToServer = 0x00000004,

        /// <summary>
        /// An error occurred while sending an HTTP request.
        /// <para>The lpvStatusInformation parameter points to a WINHTTP_ASYNC_RESULT structure that contains information about the API that failed and the error.</para>
        /// <para>The dwInfoLength parameter contains the size of the structure.</para>
        /// </summary>
        RequestError = 0x00200000,

        /// <summary>
        /// Closing the request handle.
        /// <para>The lpvStatusInformation parameter is NULL.</para>
        /// <para>The dwStatusInformationLength parameter is 0.</para>
        /// </summary>
        HandleClosing = 0x00000800,

        /// <summary>
        /// A handle has been created.
        /// </summary>
        HandleCreated = 0x00000400,

        /// <summary>
        /// HTTP response headers have been received and are available.
        /// <para>The lpvStatusInformation parameter must be NULL.</para>
        /// <para>The dwStatusInformationLength parameter must be 0.</para>
        /// </summary>
        HeadersAvailable = 0x00020000,

        /// <summary>
        /// Data is available to be retrieved with WinHttpReadData.
        /// </summary>
        DataAvailable = 0x00040000,

        /// <summary>
        /// Data was written to the server.
        /// </summary>
        WriteComplete = 0x00100000,

        /// <summary>
        /// Detecting the proxy server.
        /// </summary>
        DetectingProxy = 0x00001000,

        /// <summary>
        /// An intermediate (100 series) status code message was received from the server.
        /// This callback is only generated if the application has called the WinHttpSetOption function to enable this status notification.
        /// </summary>
        IntermediateResponse = 0x00008000,

        /// <summary>
        /// Successfully found the IP address of the server.
        /// </summary>
        NameResolved = 0x00000002,

        /// <summary>
        /// An HTTP redirect request is about to be made automatically.
        /// The application might want to check the URL and optional headers and modify them before allowing WinHttp to send the redirect request.
        /// Or, the application might prohibit the redirect request and handle the response data itself.
        /// This notification is only generated if the application has called the WinHttpSetOption function to enable this status notification.
        /// <para>The lpvStatusInformation parameter points to a null-terminated string that contains the URL to which the request would be redirected.</para>
        /// <para>The dwStatusInformationLength parameter contains the number of characters in the string.</para>
        /// </summary>
        Redirect = 0x00004000,

        /// <summary>
        /// The data that was returned by the last call to WinHttpReadData is available and can be read.
        /// <para>The lpvStatusInformation parameter is a pointer to buffer that contains the data.</para>
        /// <para>The dwStatusInformationLength parameter is the number of bytes read.</para>
        /// </summary>
        ReadComplete = 0x00080000,

        /// <summary>
        /// Receiving responses from the server.
        /// <para>The lpvStatusInformation parameter is NULL.</para>
        /// <para>The dwStatusInformationLength parameter is 0.</para>
        /// </summary>
        ReceivingResponse = 0x00000040,

        /// <summary>
        /// Successful completion of the WinHttpReceiveResponse function
        /// <para>The lpvStatusInformation parameter is NULL.</para>"
        /// <para>The dwStatusInformationLength parameter is 0.</para>"
        /// </summary>
        ResponseReceived = 0x00000080,

        /// <summary>
        /// Looking up the IP address of the server to contact.
        /// <para>The lpvStatusInformation parameter contains a pointer to a string that contains the host name.</para>
        /// <para>The dwStatusInformationLength parameter contains the length of the string, in WCHARs.</para>
        /// </summary>
        ResolvingName = 0x00000001,

        /// <summary>
        /// Secure HTTP request failed because the server's certificate is invalid.
        /// The lpvStatusInformation parameter contains a pointer to a DWORD that is a set of bit flags representing the errors that occurred.
        /// You can specify zero or more of the following flags in either the dwNotificationFlags parameter to the WinHttpSetStatusCallback function or the dwOptionFlags parameter to the WinHttpSetOption function.
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_WRONG_USAGE</para>
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_CN_INVALID</para>
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_DATE_INVALID</para>
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_AUTHORITY_INVALID</para>
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_REVOKED</para>
        /// <para>WINHTTP_CALLBACK_STATUS_FLAG_CERT_REV_FAILED</para>
        /// <para>The dwStatusInformationLength parameter contains the size of the DWORD.</para>
        /// </summary>
        SecureFailure = 0x00010000,

        /// <summary>
        /// Sending the information request to the server.
        /// The lpvStatusInformation parameter is NULL.
        /// The dwStatusInformationLength parameter is 0.
        /// </summary>
        SendingRequest = 0x00000010,

        /// <summary>
        /// Successfully sent the information request to the server.
        /// </summary>
        RequestSent = 0x00000020,

        /// <summary>
        /// The WinHttpSendRequest function has completed.
        /// </summary>
        SendRequestComplete = 0x00400000
    }
}
