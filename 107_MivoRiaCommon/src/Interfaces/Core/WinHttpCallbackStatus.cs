namespace MivoRia.Common.Interfaces.Core
{
   using System;

   /// <summary>
   /// Each member is one bit and lines up with a WinHttpCallbackFlag mask. ResolvingName 0x1 and
   /// NameResolved 0x2 fall under ResolveName 0x3. ConnectingToServer 0x4 and ConnectedToServer 0x8
   /// fall under ConnectToServer 0xc. SendingRequest 0x10 and RequestSent 0x20 fall under
   /// SendRequest 0x30. ReceivingResponse 0x40 and ResponseReceived 0x80 fall under ReceiveResponse
   /// 0xc0. ClosingConnection and ConnectionClosed fall under CloseConnection, and HandleCreated
   /// and HandleClosing under Handles. Members are not in numeric order, so check every existing
   /// value before adding one to avoid reusing a bit. Flags lets ToString list combined names.
   /// </summary>
   [Flags]
   public enum WinHttpCallbackStatus
   {
      /// <summary>
      /// Closing the connection to the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ClosingConnection = 0x00000100,

      /// <summary>
      /// Sent by WinHttpConnect. Successfully connected to the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ConnectedToServer = 0x00000008,

      /// <summary>
      /// Connecting to the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ConnectingToServer = 0x00000004,

      /// <summary>
      /// Successfully closed the connection to the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ConnectionClosed = 0x00000200,

      /// <summary>
      /// Request completely written.The lpvStatusInformation parameter is NULL.
      /// </summary>
      RequestSent = 0x00000020,

      /// <summary>
      /// Redirecting the request to a new Uniform Resource Locator (URL). The lpvStatusInformation parameter contains a pointer to an LPCWSTR that indicates the new URL.
      /// </summary>
      Redirect = 0x00004000,

      /// <summary>
      /// Received an intermediate (100 level) status code message from the server. The lpvStatusInformation parameter contains a pointer to an LPDWORD that indicates the status code.
      /// </summary>
      IntermediateResponse = 0x00008000,

      /// <summary>
      /// An error occurred while securing the connection, such as a failure while verifying the server credentials. The lpvStatusInformation parameter contains a pointer to a DWORD that indicates the type of secure failure.
      /// </summary>
      SecureFailure = 0x00010000,

      /// <summary>
      /// Successfully connected to the server through a proxy server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ConnectedToProxy = 0x00002000,

      /// <summary>
      /// WinHTTP is sending the request to the server.The lpvStatusInformation parameter contains the WINHTTP_ASYNC_RESULT structure detailing the API and error result.
      /// </summary>
      RequestError = 0x00200000,

      /// <summary>
      /// WinHTTP is converting the server name to an IP address. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ResolvingName = 0x00000001,

      /// <summary>
      /// Successfully found the IP address of the server. The lpvStatusInformation parameter is LPCWSTR.
      /// </summary>
      NameResolved = 0x00000002,

      /// <summary>
      /// WinHttpSendRequest has completed and has successfully sent. All data has been received from the server, so the user application can read from the handle immediately.
      /// </summary>
      SendRequestComplete = 0x00400000,

      /// <summary>
      /// Receiving the response from the server.The lpvStatusInformation parameter is NULL.
      /// </summary>
      ReceivingResponse = 0x00000040,

      /// <summary>
      /// Response headers have been received and are available through WinHttpQueryHeaders.
      /// </summary>
      HeadersAvailable = 0x00020000,

      /// <summary>
      /// Indicates that data is available to be retrieved with WinHttpReadData
      /// </summary>
      DataAvailable = 0x00040000,

      /// <summary>
      /// Preceived the response from the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      ResponseReceived = 0x00000080,

      /// <summary>
      /// Notifying the application that a read has completed and that dwInternetStatus indicates the buffer pointed to by lpvStatusInformation contains the data read
      /// </summary>
      ReadComplete = 0x00080000,

      /// <summary>
      /// Sending the request to the server. The lpvStatusInformation parameter is NULL.
      /// </summary>
      SendingRequest = 0x00000010,

      /// <summary>
      /// Notifying the application that a write has completed and that dwInternetStatus contains the number of bytes written.
      /// </summary>
      WriteComplete = 0x00100000,

      /// <summary>
      /// WinHTTP created a handle.The value of lpvStatusInformation is a pointer to a WINHTTP_HANDLE structure.
      /// </summary>
      HandleCreated = 0x00000400,

      /// <summary>
      /// WinHTTP closed a handle.
      /// </summary>
      HandleClosing = 0x00000800,

      /// <summary>
      ///  WinHTTP has started to autodetect the proxy Uniform Resource Locator (URL) by using DHCP.
      /// </summary>
      DetectingProxy = 0x00001000
   }
}
