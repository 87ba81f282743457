using System;
using System.Net;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// Provides an HTTP-specific implementation of the System.Net.WebResponse class.
    /// </summary>
    internal class FxHttpWebResponseWrapper : IHttpWebResponse
    {
        #region Member field(s)
        /// <summary>
        /// Null once disposed; every member except Dispose then throws NullReferenceException.
        /// </summary>
        private HttpWebResponse _response;
        private IStream _responseStream;
        #endregion

        #region Private property(s)
        /// <summary>
        /// Disposal is tracked by the response field itself, so no separate flag is kept.
        /// </summary>
        private bool _IsDisposed
        {
            get
            {
                return _response == null;
            }
        }
        #endregion

        #region IHttpWebResponse resources
        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.ContentLength.
        /// </summary>
        public long ContentLength
        {
            get
            {
                return _response.ContentLength;
            }
            set
            {
                _response.ContentLength = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.ContentType.
        /// </summary>
        public string ContentType
        {
            get
            {
                return _response.ContentType;
            }
            set
            {
                _response.ContentType = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.Headers.
        /// </summary>
        public WebHeaderCollection Headers => _response.Headers;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.IsFromCache.
        /// </summary>
        public bool IsFromCache => _response.IsFromCache;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.IsMutuallyAuthenticated.
        /// </summary>
        public bool IsMutuallyAuthenticated => _response.IsMutuallyAuthenticated;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.ResponseUri.
        /// </summary>
        public Uri ResponseUri => _response.ResponseUri;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.SupportsHeaders.
        /// </summary>
        public bool SupportsHeaders => _response.SupportsHeaders;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.Close.
        /// </summary>
        public void Close() => _response.Close();

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.GetResponseStream.
        /// </summary>
        public IStream GetResponseStream()
        {
            System.IO.Stream responseStream = _response.GetResponseStream();

            // The stream is wrapped once; later calls return the first wrapper even if the
            // response hands back a different stream.
            if (responseStream != null && _responseStream == null)
                _responseStream = new FxStreamWrapper(responseStream);

            return _responseStream;
        }
        #endregion

        #region IHttpWebResponse implementation
        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.CharacterSet.
        /// </summary>
        public string CharacterSet => _response.CharacterSet;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.ContentEncoding.
        /// </summary>
        public string ContentEncoding => _response.ContentEncoding;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.Cookies.
        /// </summary>
        public CookieCollection Cookies
        {
            get
            {
                return _response.Cookies;
            }
            set
            {
                _response.Cookies = value;
            }
        }

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.LastModified.
        /// </summary>
        public DateTime LastModified => _response.LastModified;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.Method.
        /// </summary>
        public string Method => _response.Method;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.ProtocolVersion.
        /// </summary>
        public Version ProtocolVersion => _response.ProtocolVersion;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.Server.
        /// </summary>
        public string Server => _response.Server;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.StatusCode.
        /// </summary>
        public HttpStatusCode StatusCode => _response.StatusCode;

        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.StatusDescription.
        /// </summary>
        public string StatusDescription => _response.StatusDescription;
        #endregion

        #region GetResponseHeader method(s)
        /// <summary>
        /// For a description of this member, see System.Net.HttpWebResponse.GetResponseHeader.
        /// </summary>
        public string GetResponseHeader(string headerName) => _response.GetResponseHeader(headerName);
        #endregion

        #region Dispose method(s)
        public void Dispose()
        {
            Dispose(true); // as a public-facing API, we want this to clean up managed and unmanaged resources

            // Take this object off the finalization queue
            // and prevent finalization code for this object from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources 
                if (disposing)
                {
                    // Only the response is disposed; the stream wrapper is just dropped, since the
                    // response owns the stream.
                    _response.Dispose();
                    _response = null;
                    _responseStream = null;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the FxHttpWebResponseWrapper class
        /// that wraps an HTTP response.
        /// </summary>
        /// <param name="response">A System.Net.WebResponse instance representing the HTTP response.</param>
        public FxHttpWebResponseWrapper(WebResponse response)
        {
            // A response that is not an HttpWebResponse makes this cast throw
            // InvalidCastException.
            _response = (HttpWebResponse)response;
        }
        #endregion
    }
}
