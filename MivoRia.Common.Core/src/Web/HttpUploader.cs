using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.IO.Compression;
namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// Sends one POST through libcurl per Upload call and keeps the result of the last call on this
    /// instance. Callbacks reach the instance through a GCHandle, so Dispose must be called to free
    /// it.
    /// </summary>
    public class HttpUploader : IDisposable
    {
        /// <summary>
        /// Longer debug messages are cut to this many characters and marked as truncated.
        /// </summary>
        const int MaxLogLine = 1024; // Maximum length of a log line
        /// <summary>
        /// libcurl reports timing in seconds; each value is multiplied by this, so 0.25 s is stored
        /// as 250 ms.
        /// </summary>
        const int Msec = 1000; // Milliseconds in a second

        // Mask string constants 
        const string maskedString = "**MASKED**";
        /// <summary>
        /// Logged in place of the header text when masking throws, so unmasked text never reaches
        /// the log.
        /// </summary>
        const string maskingError = "**MASKINGEXCEPTION**";

        /// <summary>
        /// Codes not listed here map to 0xFFFF in MapErrorCode. Several curl codes share one agent
        /// code, so the agent code alone cannot tell them apart.
        /// </summary>
        private readonly IDictionary<LibCurlWrapper.CurlCode, WinHttpErrorCode> ErrorMapper = new Dictionary<LibCurlWrapper.CurlCode, WinHttpErrorCode> {
            { LibCurlWrapper.CurlCode.Ok, WinHttpErrorCode.ERROR_SUCCESS },
            { LibCurlWrapper.CurlCode.UrlMalformat, WinHttpErrorCode.ERROR_INTERNAL_INVALID_URL }, // The URL was not properly formatted. 
            { LibCurlWrapper.CurlCode.CouldntResolveProxy, WinHttpErrorCode.ERROR_WINHTTP_NAME_NOT_RESOLVED }, // Couldn't resolve proxy. The given proxy host could not be resolved. 
            { LibCurlWrapper.CurlCode.CouldntResolveHost, WinHttpErrorCode.ERROR_WINHTTP_NAME_NOT_RESOLVED }, // Couldn't resolve the host. The given remote host was not resolved. 
            { LibCurlWrapper.CurlCode.CouldntConnect, WinHttpErrorCode.ERROR_INTERNET_CANNOT_CONNECT }, // Failed to connect() to host or proxy. 
            { LibCurlWrapper.CurlCode.RemoteAccessDenied, WinHttpErrorCode.ERROR_INTERNET_LOGIN_FAILURE }, // We were denied access to the resource given in the URL. For SFTP, this error code will be returned if none of the given authentication methods can be used to “talk” to the server. This is defined within the SFTP protocol so the value is fixed. 
            { LibCurlWrapper.CurlCode.FtpAcceptFailed, WinHttpErrorCode.ERROR_INTERNET_LOGIN_FAILURE }, // While waiting for the server to connect back when an active FTP session is used, an error code was sent over the control connection or similar. 
            { LibCurlWrapper.CurlCode.FtpCantGetHost, WinHttpErrorCode.ERROR_WINHTTP_NAME_NOT_RESOLVED }, // An internal failure to lookup the host used for the new connection. 
            { LibCurlWrapper.CurlCode.PartialFile, WinHttpErrorCode.ERROR_INTERNET_OPERATION_CANCELLED }, // A file transfer was shorter or larger than expected. This happens when the server first reports an expected transfer size, and then delivers data that doesn’t match the previously given size. 
            { LibCurlWrapper.CurlCode.WriteError, WinHttpErrorCode.ERROR_INTERNAL_WRITE_ERROR }, // An error occurred when writing received data to a local file, or an error was returned to libcurl from a write callback. 
            { LibCurlWrapper.CurlCode.OperationTimedout, WinHttpErrorCode.ERROR_WINHTTP_TIMEOUT }, // Operation timeout. The specified time-out period was reached according to the conditions. 
            { LibCurlWrapper.CurlCode.SslConnectError, WinHttpErrorCode.ERROR_WINHTTP_CANNOT_CONNECT }, // A problem occurred somewhere in the SSL/TLS handshake. You really want the error buffer and read the message there as it pinpoints the problem slightly more. Could be certificates (file formats, paths, permissions), passwords, and others. 
            { LibCurlWrapper.CurlCode.AbortedByCallback, WinHttpErrorCode.ERROR_WINHTTP_TIMEOUT }, // A callback returned “abort” to libcurl. 
            { LibCurlWrapper.CurlCode.TooManyRedirects, WinHttpErrorCode.ERROR_INTERNAL_TOO_MANY_REDIRECTS }, // Too many redirects. When following redirects, libcurl hit the maximum number set with CURLOPT_MAXREDIRS. 
            { LibCurlWrapper.CurlCode.GotNothing, WinHttpErrorCode.ERROR_WINHTTP_INVALID_SERVER_RESPONSE }, // Nothing was returned from the server, and under the circumstances, getting nothing is considered an error. 
            { LibCurlWrapper.CurlCode.SslEngineNotFound, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // The specified crypto engine wasn’t found. 
            { LibCurlWrapper.CurlCode.SslEngineSetFailed, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // Failed setting the selected SSL crypto engine as default! 
            { LibCurlWrapper.CurlCode.SendError, WinHttpErrorCode.ERROR_INTERNET_CONNECTION_RESET }, // Failed sending data to the peer. 
            { LibCurlWrapper.CurlCode.RecvError, WinHttpErrorCode.ERROR_WINHTTP_CONNECTION_ERROR }, // Failure when receiving data from the peer. If you are using HTTP NTLM authentication, you can get this response for libcurl being unable to send data. For SFTP this response code special means that the connection was closed by the server. 
            { LibCurlWrapper.CurlCode.SslCertProblem, WinHttpErrorCode.ERROR_SECURESOCKET_ATTACK_FAILED }, // Problem with the local client certificate. 
            { LibCurlWrapper.CurlCode.SslCipher, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // Couldn’t use specified cipher. 
            { LibCurlWrapper.CurlCode.PeerFailedVerification, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // The remote server’s SSL certificate or SSH md5 fingerprint was deemed not OK. 
            { LibCurlWrapper.CurlCode.FileSizeExceeded, WinHttpErrorCode.ERROR_INTERNET_CLIENT_AUTH_NOT_SETUP }, // The file exceeded max file size. 
            { LibCurlWrapper.CurlCode.UseSslFailed, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // Requested FTP SSL level failed. 
            { LibCurlWrapper.CurlCode.SendFailRewind, WinHttpErrorCode.ERROR_INTERNET_CONNECTION_RESET }, // When doing a send operation curl had to rewind the data to retransmit, but the rewinding operation failed. 
            { LibCurlWrapper.CurlCode.SslEngineInitFailed, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // Initiating the SSL Engine failed. 
            { LibCurlWrapper.CurlCode.LoginDenied, WinHttpErrorCode.ERROR_INTERNET_LOGIN_FAILURE }, // The remote server denied curl to login. Wrong user name, wrong password or similar. 
            { LibCurlWrapper.CurlCode.SslCaCertBadFile, WinHttpErrorCode.ERROR_SECURESOCKET_ATTACK_FAILED }, // An error occurred when trying to read the CA cert file. 
            { LibCurlWrapper.CurlCode.SslShutdownFailed, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // A failure occurred when the SSL backend tried to shutdown the SSL connection. 
            { LibCurlWrapper.CurlCode.SslCrlBadFile, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // A specified CRL file could not be loaded. 
            { LibCurlWrapper.CurlCode.SslIssuerError, WinHttpErrorCode.ERROR_INTERNAL_GENERIC_ERROR }, // the SSL issuer error 
            { LibCurlWrapper.CurlCode.SslPinnedPubKeyNotMatch, WinHttpErrorCode.ERROR_SECURESOCKET_ATTACK_FAILED}, // SSL_PINNEDPUBLICKEY didn't match 
            { LibCurlWrapper.CurlCode.SslInvalidCertStatus, WinHttpErrorCode.ERROR_SECURESOCKET_ATTACK_FAILED }, // SSL_INVALIDCERTSTATUS 
            { LibCurlWrapper.CurlCode.AuthError, WinHttpErrorCode.ERROR_INTERNET_SERVER_UNREACHABLE }, // Generic network authentication error for IMAP or SMTP 
            { LibCurlWrapper.CurlCode.Http3, WinHttpErrorCode.ERROR_INTERNET_NOT_INITIALIZED }, // HTTP3 error 
            { LibCurlWrapper.CurlCode.QuicConnectError, WinHttpErrorCode.ERROR_INTERNET_CONNECTION_ABORTED }, // QUIC connection error 
            { LibCurlWrapper.CurlCode.Proxy, WinHttpErrorCode.ERROR_INTERNET_PROXY_CLIENT_AUTH_CERT_NEEDED }, // proxy handshake error 
            { LibCurlWrapper.CurlCode.SslClientCert, WinHttpErrorCode.ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED }, // client-side certificate 
            { LibCurlWrapper.CurlCode.UnrecoverablePoll, WinHttpErrorCode.ERROR_INTERNET_INVALID_OPERATION }, // poll/select returned fatal error 
        };
        /// <summary>
        /// Never null; the constructor throws ArgumentNullException without it.
        /// </summary>
        private readonly ILogger _logger;
        private LibCurlWrapper _curlWrapper;
        /// <summary>
        /// Allocated once in the constructor and passed to libcurl as the user pointer of every
        /// callback; freed only in Dispose.
        /// </summary>
        private GCHandle _thisHandle; // Handle for this instance

        public byte[] ResponseDataDecompressed { get; private set; } // Response Content
        public WinHttpErrorCode ErrorCode { get; private set; } // Recorded Error Code
        /// <summary>
        /// Filled by WriteCallback and cleared at the start of each Upload.
        /// </summary>
        private List<byte> _responseContent = new List<byte>(); // Response Content
        private StringBuilder _responseHeaders = new StringBuilder(); // Response Headers
        public bool IgnoreSslFailures { get; set; } // Indicates if Ssl Certificate Verification Failures should be ignored.
        public string Url { get; private set; } = string.Empty; // Request base Url
        public long ResponseCode { get; private set; } // Response Code
        /// <summary>
        /// Passed to libcurl on every Upload; changes take effect on the next call.
        /// </summary>
        public long ConnectTimeout { get; set; } = 5L; // Connect timeout
        public long Timeout { get; set; } = 30L; // Response timeout
        public double TotalTime { get; private set; } // Total time taken for the request to complete
        public double NameLookupTime { get; private set; } // Time taken for DNS lookup
        public double ConnectTime { get; private set; } // Time taken to connect to the server
        public double PreTransferTime { get; private set; } // Time taken before data transfer starts
        public double AppConnectTime { get; private set; } // Time taken to connect to the application server
        public double StartTransferTime { get; private set; } // Time taken before data transfer starts

        // Results of the request
        public HttpUploaderResults Results => new HttpUploaderResults
        {
            ResponseDataDecompressed = (ResponseDataDecompressed is not null) ? ResponseDataDecompressed.ToArray() : null, // Decompressed response data
            ErrorCode = ErrorCode, // Error code
            Url = this.Url, // Request URL
            TotalTime = TotalTime, // Total time taken for the request to complete
            NameLookupTime = NameLookupTime, // Time taken for DNS lookup
            ConnectTime = ConnectTime, // Time taken to connect to the server
            PreTransferTime = PreTransferTime, // Time taken before data transfer starts
            AppConnectTime = AppConnectTime, // Time taken to connect to the application server
            StartTransferTime = StartTransferTime // Time taken before data transfer starts
        };

        // List of headers to sensitive to mask in logs
        private readonly IList<string> SensitiveFields = new List<string> {
            "Proxy-Authorization",
            "Authorization",
            "Set-Cookie",
            "Cookie"
        };

        public HttpUploader(ILogger logger)
        {
            // Ensure logger is not null
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The wrapper is created before the handle, so a failure here throws before any
            // GCHandle exists.
            _curlWrapper = new LibCurlWrapper(logger);
            // A normal handle keeps this instance alive until Dispose, even when nothing else
            // refers to it.
            _thisHandle = GCHandle.Alloc(this);
        }

        /// <summary>
        /// Returns true only when libcurl reports Ok. Exceptions are logged and give false without
        /// setting ErrorCode, so ErrorCode and the timings may still hold values from an earlier
        /// call.
        /// </summary>
        public bool Upload(string url, string headers, byte[] postData)
        {
            try
            {
                // Buffers are cleared first so data from an earlier call does not mix into this
                // response.
                _responseContent.Clear();
                _responseHeaders.Clear();

                _curlWrapper.IgnoreSslFailures(IgnoreSslFailures);
                _curlWrapper.SetConnectTimeout(ConnectTimeout);
                _curlWrapper.SetTimeout(Timeout);
                
                // Url is set before the request runs, so Results shows it even when the request
                // fails.
                Url = url;

                _curlWrapper.SetUrl(Url);
                _curlWrapper.AddHeaders(headers);
                _curlWrapper.AddPostData(postData);

                // The callbacks are static and find the instance again through this pointer; it
                // stays valid because the handle is freed only in Dispose.
                IntPtr userPtr = GCHandle.ToIntPtr(_thisHandle);

                _curlWrapper.AddHeaderCallback(HeaderCallback, userPtr);
                _curlWrapper.AddWriteCallback(WriteCallback, userPtr);
                // The debug callback is registered only when debug logging is on, so its copying
                // and masking cost nothing otherwise.
                if (_logger.AllowDebug)
                {
                    _curlWrapper.AddDebugCallback(DebugCallback, userPtr);
                }

                // PerformRequest blocks until the transfer ends; the callbacks run during this
                // call.
                ErrorCode = MapErrorCode(_curlWrapper.PerformRequest());
                _logger.Info($"HttpUploader - tid={Environment.CurrentManagedThreadId}: Upload returned {ErrorCode}");
                
                // Response code and timings are read only on success; after a failure they keep
                // values from an earlier call.
                if (ErrorCode == WinHttpErrorCode.ERROR_SUCCESS)
                {
                    ResponseCode = _curlWrapper.ResponseCode;
                    TotalTime = _curlWrapper.TotalTime * Msec;
                    NameLookupTime = _curlWrapper.NameLookupTime * Msec;
                    ConnectTime = _curlWrapper.ConnectTime * Msec;
                    PreTransferTime = _curlWrapper.PreTransferTime * Msec;
                    AppConnectTime = _curlWrapper.AppConnectTime * Msec;
                    // Wait and receive times in the log are differences of these values, e.g. 120
                    // ms start transfer minus 40 ms pre transfer gives 80 ms wait.
                    StartTransferTime = _curlWrapper.StartTransferTime * Msec;

                    _logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}:\n" +
                        $"\tResponse Code: {ResponseCode}\n" +
                        $"\tTotal Time: {TotalTime} ms\n" +
                        $"\tName Lookup Time: {NameLookupTime} ms\n" +
                        $"\tConnection Time: {ConnectTime} ms\n" +
                        $"\tPre Transfer Time: {PreTransferTime} ms\n" +
                        $"\tApp Connect Time: {AppConnectTime} ms\n" +
                        $"\tWait Time: {StartTransferTime - PreTransferTime} ms\n" +
                        $"\tReceive Time: {TotalTime - StartTransferTime} ms");
                }

                // Set after every request that does not throw, so a failed request can still leave
                // partial data here.
                ResponseDataDecompressed = _responseContent.ToArray(); // Populate decompressed response data
                return (ErrorCode == WinHttpErrorCode.ERROR_SUCCESS); // Return success if the error code is ERROR_SUCCESS
            }
            catch (Exception ex)
            {
                _logger.Error($"HttpUploader - tid={Environment.CurrentManagedThreadId}: Error while performing request: {ex.Message} \n {ex.StackTrace}");
                return false; // Return false on error
            }
        }

        /// <summary>
        /// Calling Dispose twice is allowed: the wrapper is set to null and the handle is freed
        /// only while allocated.
        /// </summary>
        public void Dispose()
        {
            _curlWrapper?.Dispose(); // Dispose the curl wrapper
            _curlWrapper = null; // Set the curl wrapper to null
            if (_thisHandle.IsAllocated)
            {
                _thisHandle.Free(); // Free the handle if allocated
            }
        }

        /// <summary>
        /// Runs on the libcurl call stack and always returns 0, so logging can never stop the
        /// transfer.
        /// </summary>
        private static int DebugCallback(IntPtr handle, int type, IntPtr data, int size, IntPtr userPtr)
        {
            GCHandle gch = GCHandle.FromIntPtr(userPtr); // Convert the user pointer to a GCHandle
            var instance = (HttpUploader)gch.Target; // Get the target instance
            try
            {
                // Data in and data out are body bytes, not text, and are skipped before any copy.
                if (type == (int)LibCurlWrapper.CurlInfoType.DataIn || type == (int)LibCurlWrapper.CurlInfoType.DataOut)
                {
                    instance._logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}: DebugCallback: Skipping raw data of type {(LibCurlWrapper.CurlInfoType)type} with size {size}.");
                    // Skip binary data messages, as only headers and text logs are relevant
                    return 0;
                }

                if (size > 0 && data != IntPtr.Zero)
                {
                    byte[] bytes = new byte[size]; // Create a byte array to hold the data
                    Marshal.Copy(data, bytes, 0, size); // Copy the data from the pointer to the byte array
                    // Header text is masked before it is logged so credentials and cookies stay
                    // out of the log.
                    string message = Encoding.UTF8.GetString(bytes); // Convert the byte array to a string

                    // Truncate if too long
                    if (message.Length > MaxLogLine)
                    {
                        message = message.Substring(0, MaxLogLine) + "...[TRUNCATED]";
                    }

                    instance._logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}: DebugCallback: Type={(LibCurlWrapper.CurlInfoType)type}, Size={size}, Message={instance.MaskSensitiveDataInHeader(message)}");
                }
            }
            catch (Exception ex)
            {
                instance._logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}: DebugCallback exception: {ex.Message}");
            }
            return 0; // Return 0 to continue processing
        }

        // Callback function for progress updates from libcurl during data transfer.
        private static int ProgressCallback(IntPtr clientp, long dltotal, long dlnow, long ultotal, long ulnow)
        {
            GCHandle gch = GCHandle.FromIntPtr(clientp); // Convert the client pointer to a GCHandle
            var instance = (HttpUploader)gch.Target; // Get the target instance
            try
            {
                // Log progress for debugging or monitoring purposes.
                if (dltotal == 0 && ultotal == 0)
                {
                    instance._logger.Info($"HttpUploader - tid={Environment.CurrentManagedThreadId}: ProgressCallback: No data to transfer.");
                    return 0;
                }

                // A total of 0 gives 0% instead of dividing by zero; e.g. 512 of 2048 bytes gives
                // 25.00%.
                double downloadPercent = dltotal > 0 ? (double)dlnow / dltotal * 100 : 0;
                double uploadPercent = ultotal > 0 ? (double)ulnow / ultotal * 100 : 0;

                instance._logger.Info($"HttpUploader - tid={Environment.CurrentManagedThreadId}: ProgressCallback: Download {downloadPercent:F2}%, Upload {uploadPercent:F2}%");
            }
            catch (Exception ex)
            {
                instance._logger.Error($"HttpUploader - tid={Environment.CurrentManagedThreadId}: ProgressCallback exception: {ex.Message}");
            }
            return 0; // Return 0 to continue processing
        }

        /// <summary>
        /// libcurl treats any return other than the byte count as a write error and stops the
        /// transfer.
        /// </summary>
        private static int WriteCallback(IntPtr buffer, int size, int nmemb, IntPtr userdata)
        {
            GCHandle gch = GCHandle.FromIntPtr(userdata); // Convert the user pointer to a GCHandle
            var instance = (HttpUploader)gch.Target; // Get the target instance

            // size times nmemb is the byte count; e.g. size 1 and nmemb 4096 give 4096 bytes.
            int total = size * nmemb; // Calculate the total size of the data received

            // Reject invalid data
            if (buffer == IntPtr.Zero || total <= 0)
            {
                instance._logger.Warn($"HttpUploader - tid={Environment.CurrentManagedThreadId}: WriteCallback received invalid data.");
                return 0;
            }
            try
            {
                byte[] data = new byte[total]; // Create a byte array to hold the data
                Marshal.Copy(buffer, data, 0, total); // Copy the data from the buffer to the byte array

                // Chunks are appended in arrival order; this list becomes
                // ResponseDataDecompressed.
                instance._responseContent.AddRange(data); // Add the data to the response content list
                instance._logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}: Write called, size {size}, nmemb {nmemb}, data length {data.Length}");
                return total;
            }
            catch (Exception ex)
            {
                instance._logger.Error($"HttpUploader - tid={Environment.CurrentManagedThreadId}: WriteCallback error: {ex.Message}");
                return 0; // Return 0 to indicate an error
            }
        }

        /// <summary>
        /// Called once per header line including the status line; returning total keeps the
        /// transfer going.
        /// </summary>
        static int HeaderCallback(IntPtr buffer, int size, int nmemb, IntPtr userdata)
        {
            GCHandle gch = GCHandle.FromIntPtr(userdata); // Convert the user pointer to a GCHandle
            var instance = (HttpUploader)gch.Target; // Get the target instance
            try
            {
                int total = size * nmemb; // Calculate the total size of the data received
                // A call with zero bytes is accepted and returns 0 without reading the buffer.
                if (total > 0)
                {
                    // Trim removes the CR LF ending, and blank lines such as the end of headers
                    // are dropped.
                    string? str = Marshal.PtrToStringAnsi(buffer, total)?.Trim(); // Convert the buffer to a string and trim it

                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // Only the log line is masked; _responseHeaders keeps the raw header text.
                        instance._logger.Debug($"HttpUploader - tid={Environment.CurrentManagedThreadId}: Header called, size {size}. nmemb {nmemb}. Received: {instance.MaskSensitiveDataInHeader(str)}");
                        instance._responseHeaders.AppendLine(str); // Append the header to the response headers
                    }
                }

                return total; // Return the total size of the data received
            }
            catch (Exception ex)
            {
                instance._logger.Error($"HttpUploader - tid={Environment.CurrentManagedThreadId}: HeaderCallback error: {ex.Message}");
                return 0; // Return 0 to indicate an error
            }
        }

        /// <summary>
        /// Maps libcurl error codes to WinHTTP error codes.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private WinHttpErrorCode MapErrorCode(LibCurlWrapper.CurlCode code)
        {
            if (ErrorMapper.TryGetValue(code, out var mapped))
                return mapped;

            // Unmapped curl codes all become this one value, so the original curl code is lost.
            return (WinHttpErrorCode)0xFFFF; // fallback
        }

        /// <summary>
        /// Masks sensitive data in the HTTP header string.
        /// </summary>
        /// <param name="data">Header data to be processed</param>
        /// <returns>Masked Header</returns>
        private string MaskSensitiveDataInHeader(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return data; // Return empty string if input is null or empty
                }

                // Split the data into lines
                var lines = data.Split('\n');

                // Mask the sensitive data in each line
                var maskedLines = lines.Select(line =>
                {
                    // The first matching field wins; "Set-Cookie" comes before "Cookie", so a
                    // Set-Cookie line keeps its own name.
                    foreach (var field in SensitiveFields)
                    {
                        // Check if the line contains any of the sensitive fields
                        if (line.IndexOf(field, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Mask the sensitive data
                            return $"{field}: {maskedString}";
                        }
                    }

                    return line; // Return the line unchanged if no sensitive fields are found
                }).ToArray();

                // Lines are split on LF only; CR characters stay on unmatched lines.
                return string.Join("\n", maskedLines); // Join the lines back together
            }
            catch (Exception ex)
            {
                _logger.Error($"HttpUploader - tid={Environment.CurrentManagedThreadId}: Exception while masking header data. Error: {ex.Message}");

                return maskingError;
            } 
        }
    }
}
