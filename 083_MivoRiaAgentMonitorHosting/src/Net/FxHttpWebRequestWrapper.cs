/*
 * Adapts a framework HttpWebRequest to IHttpWebRequest so callers work against the interface,
 * while every property and method forwards to the single HttpWebRequest built in the constructor.
 * Request settings pass straight through to that request. The streams and responses it produces
 * come back wrapped as IStream and IWebResponse. Those wrappers are created on the first non-null
 * result and kept in fields, so repeated request-stream or response calls on one instance return
 * the same wrapper objects. Most properties can only be set before the request stream or response
 * is requested, as HttpWebRequest enforces.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Security;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// One instance wraps exactly one request, and an HttpWebRequest cannot be reused once its
    /// response has been obtained, so each new call needs a new wrapper.
    /// </summary>
    internal class FxHttpWebRequestWrapper : IHttpWebRequest
    {
        #region Fields

        /// <summary>
        /// Assigned once in the constructor and never replaced, so every member forwards to the
        /// same request object.
        /// </summary>
        private HttpWebRequest _client;

        /// <summary>
        /// Cached wrapper for the request body stream, set on the first non-null stream and then
        /// returned by every request-stream method.
        /// </summary>
        private IStream _clientReqStream;
        /// <summary>
        /// Cached response wrapper, filled by the same rule from GetResponse, GetResponseAsync and
        /// EndGetResponse.
        /// </summary>
        private IWebResponse _clientResp;

        #endregion

        #region Properties

        public string Accept { get { return _client.Accept; } set { _client.Accept = value; } }
        public Uri Address { get { return _client.Address; } }
        public bool AllowAutoRedirect { get { return _client.AllowAutoRedirect; } set { _client.AllowAutoRedirect = value; } }
        public bool AllowReadStreamBuffering { get { return _client.AllowReadStreamBuffering; } set { _client.AllowReadStreamBuffering = value; } }
        public bool AllowWriteStreamBuffering { get { return _client.AllowWriteStreamBuffering; } set { _client.AllowWriteStreamBuffering = value; } }
        public AuthenticationLevel AuthenticationLevel { get { return _client.AuthenticationLevel; } set { _client.AuthenticationLevel = value; } }
        public DecompressionMethods AutomaticDecompression { get { return _client.AutomaticDecompression; } set { _client.AutomaticDecompression = value; } }
        public RequestCachePolicy CachePolicy { get { return _client.CachePolicy; } set { _client.CachePolicy = value; } }
        public X509CertificateCollection ClientCertificates { get { return _client.ClientCertificates; } set { _client.ClientCertificates = value; } }
        public string Connection { get { return _client.Connection; } set { _client.Connection = value; } }
        public string ConnectionGroupName { get { return _client.ConnectionGroupName; } set { _client.ConnectionGroupName = value; } }
        public long ContentLength { get { return _client.ContentLength; } set { _client.ContentLength = value; } }
        public string ContentType { get { return _client.ContentType; } set { _client.ContentType = value; } }
        public HttpContinueDelegate ContinueDelegate { get { return _client.ContinueDelegate; } set { _client.ContinueDelegate = value; } }
        public int ContinueTimeout { get { return _client.ContinueTimeout; } set { _client.ContinueTimeout = value; } }
        public CookieContainer CookieContainer { get { return _client.CookieContainer; } set { _client.CookieContainer = value; } }
        public ICredentials Credentials { get { return _client.Credentials; } set { _client.Credentials = value; } }
        public DateTime Date { get { return _client.Date; } set { _client.Date = value; } }
        /// <summary>
        /// Reads the process-wide static default on HttpWebRequest rather than a setting of this
        /// request, and is read-only here.
        /// </summary>
        public RequestCachePolicy DefaultCachePolicy { get { return HttpWebRequest.DefaultCachePolicy; } }
        public int DefaultMaximumErrorResponseLength { get { return HttpWebRequest.DefaultMaximumErrorResponseLength; } }
        public int DefaultMaximumResponseHeadersLength { get { return HttpWebRequest.DefaultMaximumResponseHeadersLength; } }
        public string Expect { get { return _client.Expect; } set { _client.Expect = value; } }
        public bool HaveResponse { get { return _client.HaveResponse; } }
        public WebHeaderCollection Headers { get { return _client.Headers; } set { _client.Headers = value; } }
        public string Host { get { return _client.Host; } set { _client.Host = value; } }
        public DateTime IfModifiedSince { get { return _client.IfModifiedSince; } set { _client.IfModifiedSince = value; } }
        public TokenImpersonationLevel ImpersonationLevel { get { return _client.ImpersonationLevel; } set { _client.ImpersonationLevel = value; } }
        public bool KeepAlive { get { return _client.KeepAlive; } set { _client.KeepAlive = value; } }
        public int MaximumAutomaticRedirections { get { return _client.MaximumAutomaticRedirections; } set { _client.MaximumAutomaticRedirections = value; } }
        public int MaximumResponseHeadersLength { get { return _client.MaximumResponseHeadersLength; } set { _client.MaximumResponseHeadersLength = value; } }
        public string MediaType { get { return _client.MediaType; } set { _client.MediaType = value; } }
        /// <summary>
        /// Must be set before the request stream is requested; HttpWebRequest defaults to GET.
        /// </summary>
        public string Method { get { return _client.Method; } set { _client.Method = value; } }
        public bool Pipelined { get { return _client.Pipelined; } set { _client.Pipelined = value; } }
        public bool PreAuthenticate { get { return _client.PreAuthenticate; } set { _client.PreAuthenticate = value; } }
        public Version ProtocolVersion { get { return _client.ProtocolVersion; } set { _client.ProtocolVersion = value; } }
        public IWebProxy Proxy { get { return _client.Proxy; } set { _client.Proxy = value; } }
        public int ReadWriteTimeout { get { return _client.ReadWriteTimeout; } set { _client.ReadWriteTimeout = value; } }
        public string Referer { get { return _client.Referer; } set { _client.Referer = value; } }
        public Uri RequestUri { get { return _client.RequestUri; } }
        public bool SendChunked { get { return _client.SendChunked; } set { _client.SendChunked = value; } }
        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get { return _client.ServerCertificateValidationCallback; } set { _client.ServerCertificateValidationCallback = value; } }
        public ServicePoint ServicePoint { get { return _client.ServicePoint; } }
        public bool SupportsCookieContainer { get { return _client.SupportsCookieContainer; } }
        public int Timeout { get { return _client.Timeout; } set { _client.Timeout = value; } }
        public string TransferEncoding { get { return _client.TransferEncoding; } set { _client.TransferEncoding = value; } }
        public bool UnsafeAuthenticatedConnectionSharing { get { return _client.UnsafeAuthenticatedConnectionSharing; } set { _client.UnsafeAuthenticatedConnectionSharing = value; } }
        public bool UseDefaultCredentials { get { return _client.UseDefaultCredentials; } set { _client.UseDefaultCredentials = value; } }
        public string UserAgent { get { return _client.UserAgent; } set { _client.UserAgent = value; } }

        #endregion

        #region Methods
        /// <summary>
        /// Cancels the underlying request; a pending Begin operation still completes, and its End
        /// call throws a WebException.
        /// </summary>
        public void Abort()
        {
            _client.Abort();
        }

        /// <summary>
        /// Each AddRange overload adds a range to the request's Range header, for example
        /// AddRange(100, 199) yields "bytes=100-199"; the string overloads use the given unit
        /// instead of bytes.
        /// </summary>
        public void AddRange(int range)
        {
            _client.AddRange(range);
        }

        public void AddRange(long range)
        {
            _client.AddRange(range);
        }

        public void AddRange(int from, int to)
        {
            _client.AddRange(from, to);
        }

        public void AddRange(long from, long to)
        {
            _client.AddRange(from, to);
        }

        public void AddRange(string rangeSpecifier, int range)
        {
            _client.AddRange(rangeSpecifier, range);
        }

        public void AddRange(string rangeSpecifier, long range)
        {
            _client.AddRange(rangeSpecifier, range);
        }

        public void AddRange(string rangeSpecifier, int from, int to)
        {
            _client.AddRange(rangeSpecifier, from, to);
        }

        public void AddRange(string rangeSpecifier, long from, long to)
        {
            _client.AddRange(rangeSpecifier, from, to);
        }

        /// <summary>
        /// The IAsyncResult returned here must be passed to the matching End method, which finishes
        /// the operation.
        /// </summary>
        public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            return _client.BeginGetRequestStream(callback, state);
        }

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return _client.BeginGetResponse(callback, state);
        }

        /// <summary>
        /// Goes through the same cache as GetRequestStream, so the sync, async and Begin/End paths
        /// all share one IStream wrapper.
        /// </summary>
        public IStream EndGetRequestStream(IAsyncResult asyncResult)
        {
            return GetWrappedResult(_client.EndGetRequestStream(asyncResult));
        }

        /// <summary>
        /// The out context comes straight from HttpWebRequest and is not wrapped.
        /// </summary>
        public IStream EndGetRequestStream(IAsyncResult asyncResult, out System.Net.TransportContext context)
        {
            return GetWrappedResult(_client.EndGetRequestStream(asyncResult, out context));
        }

        public IWebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            return GetWrappedResult(_client.EndGetResponse(asyncResult));
        }

        public IStream GetRequestStream()
        {
            return GetWrappedResult(_client.GetRequestStream());
        }

        /// <summary>
        /// No ConfigureAwait is applied, so the wrapping runs on the captured context when one
        /// exists.
        /// </summary>
        public async Task<IStream> GetRequestStreamAsync()
        {
            return GetWrappedResult(await _client.GetRequestStreamAsync());
        }

        public IWebResponse GetResponse()
        {
            // HttpWebRequest raises error status codes as a WebException, so they never arrive
            // here as a wrapped response.
            return GetWrappedResult(_client.GetResponse());
        }

        public async Task<IWebResponse> GetResponseAsync()
        {
            return GetWrappedResult(await _client.GetResponseAsync());
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The cast assumes an http or https address; WebRequest.Create returns other request types
        /// for other schemes, and those make the cast throw InvalidCastException.
        /// </summary>
        public FxHttpWebRequestWrapper(string requestUrlString)
            : base()
        {
            _client = (HttpWebRequest)WebRequest.Create(requestUrlString);
        }

        public FxHttpWebRequestWrapper(Uri requestUrl)
            : base()
        {
            _client = (HttpWebRequest)WebRequest.Create(requestUrl);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Wraps only the first non-null stream. A null argument leaves the cache unset and returns
        /// whatever is cached, which is null until a stream arrives. Every later call returns the
        /// cached wrapper, even when a different stream is passed.
        /// </summary>
        private IStream GetWrappedResult(System.IO.Stream reqStream)
        {
            if (reqStream != null && _clientReqStream == null)
            {
                _clientReqStream = new FxStreamWrapper(reqStream);
            }

            return _clientReqStream;
        }

        /// <summary>
        /// Follows the same caching rule as the stream overload: the first non-null WebResponse is
        /// wrapped in FxHttpWebResponseWrapper and reused afterwards.
        /// </summary>
        private IWebResponse GetWrappedResult(WebResponse resp)
        {
            if (resp != null && _clientResp == null)
            {
                _clientResp = new FxHttpWebResponseWrapper(resp);
            }

            return _clientResp;
        }
        #endregion
    }
}
