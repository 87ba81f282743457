/*
 * Runs one synchronous HTTP request through a curl easy handle and packages the result, timings
 * and captured traffic as an IHttpResponse. GetResponse resets the per-request buffers, attaches
 * this object's callbacks and options to Easy, and calls Perform. During Perform the callbacks
 * fill the shared byte and text buffers and the Timestamp fields. A non-Ok curl result becomes a
 * result error key from CurlCodeMappingTable, and LoadResponse then copies curl's timing counters
 * and the buffers into the fresh HttpResponse. The async, stream and Abort members of the
 * interface throw NotSupportedException, so GetResponse is the only way to send.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    /// <summary>
    /// Log, HttpUtility, TimingProvider and Headers are dereferenced during GetResponse without
    /// null checks, so they must be set before it is called.
    /// </summary>
    internal class HttpRequest : IHttpRequest
    {
        #region Private Fields

        /// <summary>
        /// Translates curl failure codes into result error keys, and many codes share one key.
        /// AbortedByCallback maps to the too-much-time key, and that is the code Perform returns
        /// when OnProgress stops a cancelled transfer. Codes missing from this table fall back to
        /// unknown-failure in GetResponse.
        /// </summary>
        private static readonly IReadOnlyDictionary<CurlCode, string> CurlCodeMappingTable =
            new Dictionary<CurlCode, string>
            {
                { CurlCode.UnsupportedProtocol, "common.results.error.unknown-failure" },
                { CurlCode.FailedInit, "common.results.error.unknown-failure" },
                { CurlCode.UrlMalformat, "common.results.error.other.invalid-url" },
                { CurlCode.UrlMalformatUser, "common.results.error.other.invalid-url" },
                { CurlCode.CouldntResolveProxy, "common.results.error.dns-resolution-failure" },
                { CurlCode.CouldntResolveHost, "common.results.error.dns-resolution-failure" },
                { CurlCode.CouldntConnect, "common.results.error.cannot-connect" },
                { CurlCode.FtpWeirdServerReply, "common.results.error.unknown-failure" },
                { CurlCode.FtpAccessDenied, "common.results.error.secure-authentication-failure" },
                { CurlCode.FtpUserPasswordIncorrect, "common.results.error.secure-authentication-failure" },
                { CurlCode.FtpWeirdPassReply, "common.results.error.unknown-failure" },
                { CurlCode.FtpWeirdUserReply, "common.results.error.unknown-failure" },
                { CurlCode.FtpWeirdPasvReply, "common.results.error.unknown-failure" },
                { CurlCode.FtpWeird227Format, "common.results.error.unknown-failure" },
                { CurlCode.FtpCantGetHost, "common.results.error.dns-resolution-failure" },
                { CurlCode.FtpCantReconnect, "common.results.error.unknown-failure" },
                { CurlCode.FtpCouldntSetBinary, "common.results.error.unknown-failure" },
                { CurlCode.PartialFile, "common.results.error.unknown-failure" },
                { CurlCode.FtpCouldntRetrFile, "common.results.error.unknown-failure" },
                { CurlCode.FtpWriteError, "common.results.error.unknown-failure" },
                { CurlCode.FtpQuoteError, "common.results.error.unknown-failure" },
                { CurlCode.HttpReturnedError, "common.results.error.unknown-failure" },
                { CurlCode.WriteError, "common.results.error.unknown-failure" },
                { CurlCode.MalformatUser, "common.results.error.secure-authentication-failure" },
                { CurlCode.FtpCouldntStorFile, "common.results.error.unknown-failure" },
                { CurlCode.ReadError, "common.results.error.unknown-failure" },
                { CurlCode.OutOfMemory, "common.results.error.unknown-failure" },
                { CurlCode.OperationTimeouted, "common.results.error.other.too-much-time" },
                { CurlCode.FtpCouldntSetAscii, "common.results.error.unknown-failure" },
                { CurlCode.FtpPortFailed, "common.results.error.unknown-failure" },
                { CurlCode.FtpCouldntUseRest, "common.results.error.unknown-failure" },
                { CurlCode.FtpCouldntGetSize, "common.results.error.unknown-failure" },
                { CurlCode.HttpRangeError, "common.results.error.unknown-failure" },
                { CurlCode.HttpPostError, "common.results.error.unknown-failure" },
                { CurlCode.SslConnectError, "common.results.error.cannot-connect" },
                { CurlCode.BadDownloadResume, "common.results.error.unknown-failure" },
                { CurlCode.FileCouldntReadFile, "common.results.error.unknown-failure" },
                { CurlCode.LdapCannotBind, "common.results.error.unknown-failure" },
                { CurlCode.LdapSearchFailed, "common.results.error.unknown-failure" },
                { CurlCode.LibraryNotFound, "common.results.error.unknown-failure" },
                { CurlCode.FunctionNotFound, "common.results.error.unknown-failure" },
                { CurlCode.AbortedByCallback, "common.results.error.other.too-much-time" },
                { CurlCode.BadFunctionArgument, "common.results.error.unknown-failure" },
                { CurlCode.BadCallingOrder, "common.results.error.unknown-failure" },
                { CurlCode.InterfaceFailed, "common.results.error.unknown-failure" },
                { CurlCode.BadPasswordEntered, "common.results.error.secure-authentication-failure" },
                { CurlCode.TooManyRedirects, "common.results.error.other.too-many-redirects" },
                { CurlCode.UnknownTelnetOption, "common.results.error.unknown-failure" },
                { CurlCode.TelnetOptionSyntax, "common.results.error.unknown-failure" },
                { CurlCode.Obsolete, "common.results.error.unknown-failure" },
                { CurlCode.SslPeerCertificate, "common.results.error.secure-failure" },
                { CurlCode.GotNothing, "common.results.error.unknown-failure" },
                { CurlCode.SslEngineNotFound, "common.results.error.secure-failure" },
                { CurlCode.SslEngineSetFailed, "common.results.error.secure-failure" },
                { CurlCode.SendError, "common.results.error.send-failure" },
                { CurlCode.RecvError, "common.results.error.other.receive-failure" },
                { CurlCode.ShareInUse, "common.results.error.unknown-failure" },
                { CurlCode.SslCertProblem, "common.results.error.secure-failure" },
                { CurlCode.SslCipher, "common.results.error.secure-failure" },
                { CurlCode.SslCaCert, "common.results.error.secure-failure" },
                { CurlCode.BadContentEncoding, "common.results.error.unknown-failure" },
                { CurlCode.LdapInvalidUrl, "common.results.error.other.invalid-url" },
                { CurlCode.FilesizeExceeded, "common.results.error.other.too-many-bytes-test" },
                { CurlCode.FtpSslFailed, "common.results.error.secure-failure" },
                { CurlCode.SendFailRewind, "common.results.error.send-failure" },
                { CurlCode.SslEngineInitFailed, "common.results.error.secure-failure" },
                { CurlCode.LoginDenied, "common.results.error.secure-authentication-failure" },
                { CurlCode.TftpNotFound, "common.results.error.unknown-failure" },
                { CurlCode.TftpPerm, "common.results.error.unknown-failure" },
                { CurlCode.TftpDiskFull, "common.results.error.unknown-failure" },
                { CurlCode.TftpIllegal, "common.results.error.unknown-failure" },
                { CurlCode.TftpUnknownId, "common.results.error.unknown-failure" },
                { CurlCode.TftpExists, "common.results.error.unknown-failure" },
                { CurlCode.TftpNoSuchUser, "common.results.error.unknown-failure" },
                { CurlCode.ConvFailed, "common.results.error.unknown-failure" },
                { CurlCode.ConvReqd, "common.results.error.unknown-failure" },
                { CurlCode.SslCaCertBadFile, "common.results.error.secure-failure" },
                { CurlCode.RemoteFileNotFound, "common.results.error.unknown-failure" },
                { CurlCode.Ssh, "common.results.error.unknown-failure" },
                { CurlCode.SslShutdownFailed, "common.results.error.secure-failure" },
                { CurlCode.Again, "common.results.error.unknown-failure" },
                { CurlCode.SslCrlBadFile, "common.results.error.secure-failure" },
                { CurlCode.SslIssuerError, "common.results.error.secure-failure" },
                { CurlCode.FtpPretFailed, "common.results.error.unknown-failure" },
                { CurlCode.RtspCseqError, "common.results.error.unknown-failure" },
                { CurlCode.RtspSessionError, "common.results.error.unknown-failure" },
                { CurlCode.FtpBadFileList, "common.results.error.unknown-failure" },
                { CurlCode.ChunkFailed, "common.results.error.unknown-failure" },
                { CurlCode.NoConnectionAvailable, "common.results.error.unknown-failure" },
                { CurlCode.SslPinnedPubKeyNotMatch, "common.results.error.secure-failure" },
                { CurlCode.SslInvalidCertStatus, "common.results.error.secure-failure" },
                { CurlCode.Http2Stream, "common.results.error.unknown-failure" },
                { CurlCode.RecursiveApiCall, "common.results.error.unknown-failure" }
            };

        /// <summary>
        /// Set only by SetUrl, together with Easy.Url, so the two stay in step.
        /// </summary>
        private Uri _requestUri;
        /// <summary>
        /// Replaced by a new HttpResponse on every GetResponse call; ProcessResponseHeader stores
        /// the final status line into it while Perform runs.
        /// </summary>
        private IHttpResponse _response;

        /// <summary>
        /// Stays null when Perform returns Ok; otherwise holds a key from CurlCodeMappingTable or
        /// the unknown-failure fallback.
        /// </summary>
        private string _errorCode;

        /// <summary>
        /// The four timestamps use Timestamp.Invalid to mean "not observed yet", which lets the
        /// callbacks record only the first send and the first final status.
        /// </summary>
        private Timestamp _sendBegin;
        private Timestamp _sendEnd;
        private Timestamp _receiveBegin;
        private Timestamp _receiveEnd;
        /// <summary>
        /// Highest download byte count reported so far by the progress callback; _receiveEnd only
        /// moves when this grows.
        /// </summary>
        private double _localDownloadNow;

        /// <summary>
        /// Only checks for null, so an empty certificate collection still triggers the PEM
        /// conversion and file deletion in GetResponse.
        /// </summary>
        bool IsClientAuthenticationRequired => ClientCertificates != null;

        #endregion

        /// <summary>
        /// new Uri throws for a null or malformed string before the handle is touched.
        /// </summary>
        public HttpRequest(string requestUrlString, ICurlEasy curlEasy)
            : this(new Uri(requestUrlString), curlEasy) {}

        /// <summary>
        /// curlEasy must not be null, because SetUrl writes Easy.Url immediately.
        /// </summary>
        public HttpRequest(Uri requestUrl, ICurlEasy curlEasy)
        {
            Easy = curlEasy;
            SetUrl(requestUrl);
        }

        #region Private Properties

        /// <summary>
        /// Allocated here, emptied by ClearBuffers at the start of each request and set to null by
        /// Dispose, so GetResponse cannot run after Dispose.
        /// </summary>
        private List<byte> _responseHeaders = new List<byte>();
        private List<byte> _responseContent = new List<byte>();
        private StringBuilder _networkTraffic = new StringBuilder();
        private StringBuilder _requestHeaders = new StringBuilder();
        private StringBuilder _requestBody = new StringBuilder();

        #endregion

        #region Public Properties

        public ICurlEasy Easy { get; set; }
        public ILog Log { get; set; }
        public IHttpUtility HttpUtility { get; set; }
        public ITimingProvider TimingProvider { get; set; }

        public string Accept { get; set; }
        public Uri RequestUri => _requestUri;
        public string UserAgent { get; set; }
        public string CaInfo { get; set; }
        public HttpVersion HttpVersion { get; set; }
        public AuthenticationLevel AuthenticationLevel { get; set; }
        public System.Net.Cache.RequestCachePolicy CachePolicy { get; set; }
        public string ConnectionGroupName { get; set; }
        public long ContentLength { get; set; }
        public string ContentType { get; set; }
        public ICredentials Credentials { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public System.Security.Principal.TokenImpersonationLevel ImpersonationLevel { get; set; }
        public string Method { get; set; }
        public bool PreAuthenticate { get; set; }
        public System.Net.IWebProxy Proxy { get; set; }
        public int Timeout { get; set; }
        public bool UseDefaultCredentials { get; set; }
        /// <summary>
        /// Caps the traffic dump logged by GetResponse. A value of 0 logs an empty dump; a negative
        /// value makes the Substring call throw.
        /// </summary>
        public int MaxLogDumpLength { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Address written into the curl resolve entry when IsSniExtensionRequired is true; see
        /// GetSniExtension.
        /// </summary>
        public string SniAddress { get; set; }

        /// <summary>
        /// Polled by OnProgress during Perform; a cancelled token aborts the transfer.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        public bool IsAuthenticationRequired { get; set; }
        /// <summary>
        /// LoadResponse sets this back to false after every request, so it must be set again before
        /// each GetResponse that needs it.
        /// </summary>
        public bool IsSniExtensionRequired { get; set; }

        /// <summary>
        /// Cast directly to CurlHttpAuth, so it must hold curl's authentication bit values.
        /// </summary>
        public int AuthenticationScheme { get; set; }

        public X509Certificate2Collection ClientCertificates { get; set; }

        #endregion

        #region Interface Methods

        public void Abort() => throw new NotSupportedException();

        public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state) =>
            throw new NotSupportedException();

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state) =>
            throw new NotSupportedException();

        /// <summary>
        /// Disposes the curl handle and drops every buffer. After this, SetUrl and GetResponse
        /// dereference null references.
        /// </summary>
        public void Dispose()
        {
            Easy?.Dispose();
            Easy = null;
            _requestUri = null;
            _responseHeaders = null;
            _responseContent = null;
            _networkTraffic = null;
            _requestHeaders = null;
            _requestBody = null;
        }

        public IStream EndGetRequestStream(IAsyncResult asyncResult) => throw new NotSupportedException();

        public IWebResponse EndGetResponse(IAsyncResult asyncResult) => throw new NotSupportedException();

        public IStream GetRequestStream() => throw new NotSupportedException();

        public Task<IStream> GetRequestStreamAsync() => throw new NotSupportedException();

        /// <summary>
        /// Runs the whole request on the calling thread. Perform blocks, and every callback below
        /// fires inside it.
        /// </summary>
        public IWebResponse GetResponse()
        {
            // Clears data left from an earlier call on the same object; the Invalid timestamps it
            // sets are needed by the first-occurrence checks in the callbacks.
            ClearBuffers();

            _response = new HttpResponse();
            // The Data slots are null because each handler is an instance method that reaches its
            // buffers through this object.
            Easy.WriteData = null;
            Easy.WriteFunction = OnWriteData;
            Easy.HeaderData = null;
            Easy.HeaderFunction = OnHeaderData;
            Easy.DebugData = null;
            // Verbose makes curl invoke DebugFunction, which is the only source of the request
            // headers, request body and traffic dump.
            Easy.Verbose = true;
            Easy.DebugFunction = OnDebug;
            // Null when SNI is not required, which leaves normal name resolution in effect.
            Easy.Resolve = GetSniExtension();
            // Rebuilt on every call, so Headers must be non-null.
            Easy.HttpHeader = GetRequestHeaders();
            // A zero timeout disables curl's DNS cache, so each request performs a fresh lookup
            // and NameLookupTime measures a real resolution.
            Easy.DnsCacheTimeout = 0;
            Easy.SslContextFunction = OnSslContext;
            Easy.ProgressFunction = OnProgress;
            Easy.CaInfo = CaCertificateBundle.FilePath;
            // Redirects are not followed. The target is reported through RedirectUrl, and curl's
            // timing counters cover a single hop.
            Easy.FollowLocation = false;
            Easy.UnrestrictedAuth = false;
            if (IsAuthenticationRequired)
            {
                // Credentials are applied only when IsAuthenticationRequired is true; they are
                // never cleared on a later call without it, and the handle keeps what was set
                // before.
                Easy.HttpAuth = (CurlHttpAuth) AuthenticationScheme;
                Easy.Username = Username;
                Easy.Password = Password;
            }

            if (IsClientAuthenticationRequired)
            {
                // The client certificates are written to a PEM file whose path curl reads during
                // Perform; the same path is read back from Easy.SslCert for deletion afterwards.
                Easy.SslCert = CertificateUtility.ConvertPfxToPemFile(ClientCertificates);
            }

            var result = Easy.Perform();

            // A failed transfer still flows into LoadResponse, so callers get timings and partial
            // data together with ErrorCode.
            if (result != CurlCode.Ok)
            {
                Log.Info($"{nameof(HttpRequest)}.{nameof(GetResponse)} - Result = CurlCode.{result}");

                // TryGetValue leaves _errorCode null on a miss, so the fallback key must be
                // assigned explicitly.
                if (!CurlCodeMappingTable.TryGetValue(result, out _errorCode))
                {
                    _errorCode = "common.results.error.unknown-failure";
                    Log.Debug($"{nameof(HttpRequest)}.{nameof(GetResponse)} - CurlCodeMappingTable Dictionary Key Not Found: {result}");
                }
            }

            // Runs for both success and failure, so the temporary certificate file is removed once
            // Perform has returned.
            if (IsClientAuthenticationRequired)
            {
                CertificateUtility.SafeDeleteFile(Easy.SslCert);
            }

            // Example: with MaxLogDumpLength 5000, a 12000-character traffic log is cut to its
            // first 5000 characters, while a 300-character log is logged whole.
            var logDump = _networkTraffic.ToString().Substring(0, Math.Min(MaxLogDumpLength, _networkTraffic.Length));
            Log.Debug($"{nameof(HttpRequest)}.{nameof(GetResponse)} - Entire Network Traffic (1st-5K): {logDump}");

            return LoadResponse();
        }

        public Task<IWebResponse> GetResponseAsync() => throw new NotSupportedException();

        /// <summary>
        /// AbsoluteUri gives curl the full, escaped form of the address.
        /// </summary>
        public void SetUrl(Uri url)
        {
            Easy.Url = url.AbsoluteUri;
            _requestUri = url;
        }

        #endregion

        #region Private Methods

        private void ClearBuffers()
        {
            _responseHeaders.Clear();
            _responseContent.Clear();
            _networkTraffic.Clear();
            _requestHeaders.Clear();
            _requestBody.Clear();
            _errorCode = null;
            _localDownloadNow = 0.0;
            _sendBegin = Timestamp.Invalid;
            _sendEnd = Timestamp.Invalid;
            _receiveBegin = Timestamp.Invalid;
            _receiveEnd = Timestamp.Invalid;
        }

        /// <summary>
        /// Converts Headers into curl's "Name: value" list. A header line that has a colon but no
        /// value tells curl to leave out a header it would otherwise add. "Expect:" suppresses
        /// curl's default Expect header unless the caller supplied one, and "Host:" drops curl's
        /// generated Host header when SNI is required.
        /// </summary>
        private CurlSlist GetRequestHeaders()
        {
            var headers = new CurlSlist();

            for (var i = 0; i < Headers.Count; i++)
            {
                var key = Headers.GetKey(i);
                var value = Headers.Get(i);
                headers.Append($"{key}: {value}");
            }

            if (String.IsNullOrEmpty(Headers.Get("Expect")))
            {
                headers.Append("Expect:");
            }

            if (IsSniExtensionRequired)
            {
                headers.Append("Host:");
            }

            return headers;
        }

        private CurlSlist GetSniExtension()
        {
            if (!IsSniExtensionRequired)
            {
                return null;
            }

            var sniExtension = new CurlSlist();
            sniExtension.Append($"{RequestUri.Host}:{RequestUri.Port}:{SniAddress}");
            return sniExtension;
        }

        /// <summary>
        /// Sorts curl's verbose output. HeaderOut marks the first send time and feeds the
        /// request-header record, DataOut feeds the request-body record, and every type, including
        /// informational text and incoming data, goes into the full traffic log.
        /// </summary>
        private void ProcessDebugInfo(CurlInfoType infoType, string infoMessage, int infoSize)
        {
            if (infoType == CurlInfoType.HeaderOut)
            {
                if (_sendBegin == Timestamp.Invalid)
                {
                    _sendBegin = TimingProvider.GetTimestamp();
                }

                // When curl hands over more text than the size it reports, only the reported
                // length is kept, and any PostData is appended as UTF-8. For example, a
                // 120-character message with size 100 keeps its first 100 characters plus the
                // posted body.
                if (infoMessage.Length > infoSize)
                {
                    infoMessage = infoMessage.Substring(0, infoSize);

                    if (Easy.PostData?.Length > 0)
                    {
                        infoMessage += Encoding.UTF8.GetString(Easy.PostData);
                    }
                }

                _requestHeaders.Append(infoMessage);
            }

            if (infoType == CurlInfoType.DataOut)
            {
                _requestBody.Append(infoMessage);
            }

            _networkTraffic.Append(infoMessage);
        }

        /// <summary>
        /// _sendEnd is recorded the first time a nonzero upload completes. With no upload,
        /// uploadTotal stays 0 and LoadResponse falls back to _sendBegin. _receiveEnd follows every
        /// increase in downloaded bytes: calls with dlNow 0, 500, 500 and 1200 update it at 500 and
        /// again at 1200.
        /// </summary>
        private void ProcessProgressInfo(double downloadTotal, double downloadNow, double uploadTotal, double uploadNow)
        {
            if (_sendEnd == Timestamp.Invalid && uploadTotal != 0 && uploadTotal == uploadNow)
            {
                _sendEnd = TimingProvider.GetTimestamp();
            }

            if (downloadNow > _localDownloadNow)
            {
                _receiveEnd = TimingProvider.GetTimestamp();
                _localDownloadNow = downloadNow;
            }
        }

        /// <summary>
        /// The timestamp is taken before any processing, so _receiveBegin reflects when the header
        /// reached this callback. All header bytes, including interim responses, are kept raw in
        /// _responseHeaders.
        /// </summary>
        private void ProcessResponseHeader(byte[] headerBytes)
        {
            var now = TimingProvider.GetTimestamp();

            _responseHeaders.AddRange(headerBytes);
            var headerString = Encoding.UTF8.GetString(headerBytes);

            // A line without a colon is treated as a candidate status line; when the parser
            // returns null, the line is ignored.
            if (!headerString.Contains(":"))
            {
                using (var status = HttpUtility.SafeParseResponseStatusLine(headerString))
                {
                    if (status is null)
                    {
                        return;
                    }

                    // Status codes below 200 are informational (such as 100 Continue), so they are
                    // skipped and only a final status is stored. _receiveBegin is taken from the
                    // first one seen.
                    if (status.StatusCode >= 200)
                    {
                        _response.ResponseStatus = status;

                        if (_receiveBegin == Timestamp.Invalid)
                        {
                            _receiveBegin = now;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// curl reports its timings in seconds as doubles. Each one is multiplied by 1000 and
        /// truncated, so 0.1234 s becomes 123 ms. ReceiveTime can keep Invalid ends if no final
        /// status line or download progress was seen.
        /// </summary>
        private IHttpResponse LoadResponse()
        {
            _response.PreResolveTime = new Milliseconds((long) (Easy.PreResolveTime * 1000));
            _response.DnsTime = new Milliseconds((long) (Easy.NameLookupTime * 1000));
            _response.ConnectTime = new Milliseconds((long) (Easy.ConnectTime * 1000));
            _response.SslTime = new Milliseconds((long) (Easy.AppConnectTime * 1000));
            _response.FirstSendTime = new Milliseconds((long) (Easy.FirstSendTime * 1000));
            _response.PreTransferTime = new Milliseconds((long) (Easy.PreTransferTime * 1000));
            _response.RedirectTime = new Milliseconds((long) (Easy.RedirectTime * 1000));
            _response.StartTransferTime = new Milliseconds((long) (Easy.StartTransferTime * 1000));
            _response.PostTransferTime = new Milliseconds((long) (Easy.PostTransferTime * 1000));
            _response.TotalTime = new Milliseconds((long) (Easy.TotalTime * 1000));
            // With no observed upload end, the send frame collapses to zero length at _sendBegin.
            _response.SendTime = new TimeFrame(
                _sendBegin,
                _sendEnd == Timestamp.Invalid ? _sendBegin : _sendEnd);
            _response.ReceiveTime = new TimeFrame(_receiveBegin, _receiveEnd);

            _response.RequestHeaders = _requestHeaders.ToString();
            _response.RequestBody = _requestBody.ToString();
            _response.ContentLength = (long) Easy.SizeDownload;
            _response.ContentType = Easy.ContentType;
            _response.HeaderSize = Easy.HeaderSize;

            _response.ServerRequestedHttpAuthenticationMethod = Easy.HttpAuthAvail;
            _response.RedirectUrl = Easy.RedirectUrl;
            _response.ResponseCode = Easy.ResponseCode;
            _response.ResponseHeaders = _responseHeaders.ToArray();
            _response.ResponseData = _responseContent.ToArray();
            _response.ErrorCode = _errorCode;

            IsSniExtensionRequired = false; // to avoid leaking the SNI address to sub-queries

            return _response;
        }

        #region Data Event Handling

        private void OnDebug(CurlInfoType infoType, string msg, int size, object extraData)
        {
            ProcessDebugInfo(infoType, msg, size);
        }

        /// <summary>
        /// Returning size * nmemb tells curl every byte was consumed; any other value makes curl
        /// abort the transfer with a write error. The whole buf is appended, so its length is taken
        /// to equal that count.
        /// </summary>
        private int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            _responseContent.AddRange(buf);
            return size * nmemb;
        }

        /// <summary>
        /// Called during Perform for each received header line; the returned count follows the same
        /// rule as OnWriteData.
        /// </summary>
        private int OnHeaderData(byte[] buf, int size, int nmemb, object extraData)
        {
            ProcessResponseHeader(buf);
            return size * nmemb;
        }

        /// <summary>
        /// Cancellation is checked before progress is recorded, so a cancelled transfer leaves the
        /// timing fields as they were. Perform then returns AbortedByCallback.
        /// </summary>
        private int OnProgress(object extraData, double dlTotal, double dlNow, double ulTotal, double ulNow)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                {
                    Log.Info($"{nameof(HttpRequest)}.{nameof(OnProgress)} - Cancellation token activated, aborting the operation...");
                    return -1; // Cancels the operation if non-0
                }
            }

            ProcessProgressInfo(dlTotal, dlNow, ulTotal, ulNow);
            return 0;
        }

        /// <summary>
        /// Returns Ok without touching the TLS context, so curl's own certificate settings decide
        /// the handshake.
        /// </summary>
        private CurlCode OnSslContext(CurlSslContext ctx, object extraData) => CurlCode.Ok;

        #endregion

        #endregion
    }
}
