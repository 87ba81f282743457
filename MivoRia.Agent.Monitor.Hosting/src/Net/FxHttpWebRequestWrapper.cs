using System;
using System.Net;
using System.Threading.Tasks;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// Provides an HTTP-specific implementation of the System.Net.WebRequest.
    /// </summary>
    internal class FxHttpWebRequestWrapper : IHttpWebRequest
    {
        #region Member fields
        /// <summary>
        /// The underlying request; every property and method here passes straight through to it.
        /// </summary>
        private HttpWebRequest _client;
        /// <summary>
        /// The request stream is wrapped once and the same wrapper is returned on every later call.
        /// </summary>
        private IStream _clientReqStream;
        /// <summary>
        /// The response is wrapped once and the same wrapper is returned on every later call.
        /// </summary>
        private IWebResponse _clientResp;
        #endregion

        #region IHttpWebRequest resources
        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Accept.
        /// </summary>
        public string Accept
        {
            get
            {
                return _client.Accept;
            }
            set
            {
                _client.Accept = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Address.
        /// </summary>
        public Uri Address => _client.Address;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AllowAutoRedirect.
        /// </summary>
        public bool AllowAutoRedirect
        {
            get
            {
                return _client.AllowAutoRedirect;
            }
            set
            {
                _client.AllowAutoRedirect = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AllowReadStreamBuffering.
        /// </summary>
        public bool AllowReadStreamBuffering
        {
            get
            {
                return _client.AllowReadStreamBuffering;
            }
            set
            {
                _client.AllowReadStreamBuffering = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AllowWriteStreamBuffering.
        /// </summary>
        public bool AllowWriteStreamBuffering
        {
            get
            {
                return _client.AllowWriteStreamBuffering;
            }
            set
            {
                _client.AllowWriteStreamBuffering = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AuthenticationLevel.
        /// </summary>
        public System.Net.Security.AuthenticationLevel AuthenticationLevel
        {
            get
            {
                return _client.AuthenticationLevel;
            }
            set
            {
                _client.AuthenticationLevel = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AutomaticDecompression.
        /// </summary>
        public DecompressionMethods AutomaticDecompression
        {
            get
            {
                return _client.AutomaticDecompression;
            }
            set
            {
                _client.AutomaticDecompression = value;
            }

        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.CachePolicy.
        /// </summary>
        public System.Net.Cache.RequestCachePolicy CachePolicy
        {
            get
            {
                return _client.CachePolicy;
            }
            set
            {
                _client.CachePolicy = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ClientCertificates.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509CertificateCollection ClientCertificates
        {
            get
            {
                return _client.ClientCertificates;
            }
            set
            {
                _client.ClientCertificates = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Connection.
        /// </summary>
        public string Connection
        {
            get
            {
                return _client.Connection;
            }
            set
            {
                _client.Connection = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ConnectionGroupName.
        /// </summary>
        public string ConnectionGroupName
        {
            get
            {
                return _client.ConnectionGroupName;
            }
            set
            {
                _client.ConnectionGroupName = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ContentLength.
        /// </summary>
        public long ContentLength
        {
            get
            {
                return _client.ContentLength;
            }
            set
            {
                _client.ContentLength = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ContentType.
        /// </summary>
        public string ContentType
        {
            get
            {
                return _client.ContentType;
            }
            set
            {
                _client.ContentType = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ContinueDelegate.
        /// </summary>
        public HttpContinueDelegate ContinueDelegate
        {
            get
            {
                return _client.ContinueDelegate;
            }
            set
            {
                _client.ContinueDelegate = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ContinueTimeout.
        /// </summary>
        public int ContinueTimeout
        {
            get
            {
                return _client.ContinueTimeout;
            }
            set
            {
                _client.ContinueTimeout = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.CookieContainer.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                return _client.CookieContainer;
            }
            set
            {
                _client.CookieContainer = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Credentials.
        /// </summary>
        public ICredentials Credentials
        {
            get
            {
                return _client.Credentials;
            }
            set
            {
                _client.Credentials = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Date.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _client.Date;
            }
            set
            {
                _client.Date = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.DefaultCachePolicy.
        /// </summary>
        public System.Net.Cache.RequestCachePolicy DefaultCachePolicy => HttpWebRequest.DefaultCachePolicy;


        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.DefaultMaximumErrorResponseLength.
        /// </summary>
        public int DefaultMaximumErrorResponseLength => HttpWebRequest.DefaultMaximumErrorResponseLength;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.DefaultMaximumResponseHeadersLength.
        /// </summary>
        public int DefaultMaximumResponseHeadersLength => HttpWebRequest.DefaultMaximumResponseHeadersLength;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Expect.
        /// </summary>
        public string Expect
        {
            get
            {
                return _client.Expect;
            }
            set
            {
                _client.Expect = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.HaveResponse.
        /// </summary>
        public bool HaveResponse => _client.HaveResponse;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Headers.
        /// </summary>
        public WebHeaderCollection Headers
        {
            get
            {
                return _client.Headers;
            }
            set
            {
                _client.Headers = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Host.
        /// </summary>
        public string Host
        {
            get
            {
                return _client.Host;
            }
            set
            {
                _client.Host = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.IfModifiedSince.
        /// </summary>
        public DateTime IfModifiedSince
        {
            get
            {
                return _client.IfModifiedSince;
            }
            set
            {
                _client.IfModifiedSince = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ImpersonationLevel.
        /// </summary>
        public System.Security.Principal.TokenImpersonationLevel ImpersonationLevel
        {
            get
            {
                return _client.ImpersonationLevel;
            }
            set
            {
                _client.ImpersonationLevel = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.KeepAlive.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return _client.KeepAlive;
            }
            set
            {
                _client.KeepAlive = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.MaximumAutomaticRedirections.
        /// </summary>
        public int MaximumAutomaticRedirections
        {
            get
            {
                return _client.MaximumAutomaticRedirections;
            }
            set
            {
                _client.MaximumAutomaticRedirections = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.MaximumResponseHeadersLength.
        /// </summary>
        public int MaximumResponseHeadersLength
        {
            get
            {
                return _client.MaximumResponseHeadersLength;
            }
            set
            {
                _client.MaximumResponseHeadersLength = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.MediaType.
        /// </summary>
        public string MediaType
        {
            get
            {
                return _client.MediaType;
            }
            set
            {
                _client.MediaType = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Method.
        /// </summary>
        public string Method
        {
            get
            {
                return _client.Method;
            }
            set
            {
                _client.Method = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Pipelined.
        /// </summary>
        public bool Pipelined
        {
            get
            {
                return _client.Pipelined;
            }
            set
            {
                _client.Pipelined = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.PreAuthenticate.
        /// </summary>
        public bool PreAuthenticate
        {
            get
            {
                return _client.PreAuthenticate;
            }
            set
            {
                _client.PreAuthenticate = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ProtocolVersion.
        /// </summary>
        public Version ProtocolVersion
        {
            get
            {
                return _client.ProtocolVersion;
            }
            set
            {
                _client.ProtocolVersion = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Proxy.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return _client.Proxy;
            }
            set
            {
                _client.Proxy = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ReadWriteTimeout.
        /// </summary>
        public int ReadWriteTimeout
        {
            get
            {
                return _client.ReadWriteTimeout;
            }
            set
            {
                _client.ReadWriteTimeout = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Referer.
        /// </summary>
        public string Referer
        {
            get
            {
                return _client.Referer;
            }
            set
            {
                _client.Referer = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.RequestUri.
        /// </summary>
        public Uri RequestUri => _client.RequestUri;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.SendChunked.
        /// </summary>
        public bool SendChunked
        {
            get
            {
                return _client.SendChunked;
            }
            set
            {
                _client.SendChunked = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ServerCertificateValidationCallback.
        /// </summary>
        public System.Net.Security.RemoteCertificateValidationCallback ServerCertificateValidationCallback
        {
            get
            {
                return _client.ServerCertificateValidationCallback;
            }
            set
            {
                _client.ServerCertificateValidationCallback = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.ServicePoint.
        /// </summary>
        public ServicePoint ServicePoint => _client.ServicePoint;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.SupportsCookieContainer.
        /// </summary>
        public bool SupportsCookieContainer => _client.SupportsCookieContainer;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Timeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                return _client.Timeout;
            }
            set
            {
                _client.Timeout = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.TransferEncoding.
        /// </summary>
        public string TransferEncoding
        {
            get
            {
                return _client.TransferEncoding;
            }
            set
            {
                _client.TransferEncoding = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.UnsafeAuthenticatedConnectionSharing.
        /// </summary>
        public bool UnsafeAuthenticatedConnectionSharing
        {
            get
            {
                return _client.UnsafeAuthenticatedConnectionSharing;
            }
            set
            {
                _client.UnsafeAuthenticatedConnectionSharing = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.UseDefaultCredentials.
        /// </summary>
        public bool UseDefaultCredentials
        {
            get
            {
                return _client.UseDefaultCredentials;
            }
            set
            {
                _client.UseDefaultCredentials = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.UserAgent.
        /// </summary>
        public string UserAgent
        {
            get
            {
                return _client.UserAgent;
            }
            set
            {
                _client.UserAgent = value;
            }
        }
        #endregion

        #region For IHttpWebRequest invocations
        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.Abort.
        /// </summary>
        public void Abort() => _client.Abort();

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(int range) => _client.AddRange(range);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(long range) => _client.AddRange(range);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(int from, int to) => _client.AddRange(from, to);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(long from, long to) => _client.AddRange(from, to);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(string rangeSpecifier, int range) => _client.AddRange(rangeSpecifier, range);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(string rangeSpecifier, long range) => _client.AddRange(rangeSpecifier, range);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(string rangeSpecifier, int from, int to) => _client.AddRange(rangeSpecifier, from, to);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.AddRange.
        /// </summary>
        public void AddRange(string rangeSpecifier, long from, long to) => _client.AddRange(rangeSpecifier, from, to);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.BeginGetRequestStream.
        /// </summary>
        public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state) => _client.BeginGetRequestStream(callback, state);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.BeginGetResponse.
        /// </summary>
        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state) => _client.BeginGetResponse(callback, state);

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.EndGetRequestStream.
        /// </summary>
        public IStream EndGetRequestStream(IAsyncResult asyncResult) => GetWrappedResult(_client.EndGetRequestStream(asyncResult));

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.EndGetRequestStream.
        /// </summary>
        public IStream EndGetRequestStream(IAsyncResult asyncResult, out TransportContext context) => GetWrappedResult(_client.EndGetRequestStream(asyncResult, out context));

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.EndGetResponse.
        /// </summary>
        public IWebResponse EndGetResponse(IAsyncResult asyncResult) => GetWrappedResult(_client.EndGetResponse(asyncResult));

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.GetRequestStream.
        /// </summary>
        public IStream GetRequestStream() => GetWrappedResult(_client.GetRequestStream());

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.GetRequestStream.
        /// </summary>
        public IStream GetRequestStream(out TransportContext context) 
        { 
            return GetWrappedResult(_client.GetRequestStream(out context)); 
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.GetRequestStreamAsync.
        /// </summary>
        public async Task<IStream> GetRequestStreamAsync()
        {
            System.IO.Stream stream = await _client.GetRequestStreamAsync();
            return GetWrappedResult(stream);
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.GetResponse.
        /// </summary>
        public IWebResponse GetResponse() => GetWrappedResult(_client.GetResponse());

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebRequest.GetResponseAsync.
        /// </summary>
        public async Task<IWebResponse> GetResponseAsync()
        {
            System.Net.WebResponse resp = await _client.GetResponseAsync();
            return GetWrappedResult(resp);
        }
        #endregion

        #region For IHttpWebRequest initialization
        #region Constructors
        public FxHttpWebRequestWrapper(string requestUrlString)
        {
            // WebRequest.Create returns an HttpWebRequest only for http and https addresses; any
            // other scheme makes this cast throw InvalidCastException.
            _client = (HttpWebRequest)WebRequest.Create(requestUrlString);
        }

        public FxHttpWebRequestWrapper(Uri requestUrl)
        {
            // Same cast as the string constructor; a URI with a non-HTTP scheme throws here.
            _client = (HttpWebRequest)WebRequest.Create(requestUrl);
        }
        #endregion
        #endregion

        #region Private routines
        /// <summary>
        /// Only the first non-null stream is wrapped; a different stream returned by a later call
        /// is ignored, and the first wrapper is returned instead.
        /// </summary>
        private IStream GetWrappedResult(System.IO.Stream reqStream) 
        { 
            // A null stream with nothing wrapped yet returns null.
            if (reqStream != null && _clientReqStream == null)
                _clientReqStream = new FxStreamWrapper(reqStream);

            return _clientReqStream;
        }
            
        /// <summary>
        /// Only the first non-null response is wrapped; later responses from the same request are
        /// not wrapped and the first wrapper is returned.
        /// </summary>
        private IWebResponse GetWrappedResult(System.Net.WebResponse resp)
        {
            if (resp != null && _clientResp == null)
                _clientResp = new FxHttpWebResponseWrapper(resp);

            return _clientResp;
        }
        #endregion
    }
}
