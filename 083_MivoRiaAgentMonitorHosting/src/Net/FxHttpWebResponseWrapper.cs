/*
 * Exposes a framework HTTP response through IHttpWebResponse by forwarding each member to the
 * HttpWebResponse passed to the constructor. The body stream is wrapped once and cached. Dispose
 * releases the response and drops both references, and the null response field is what marks the
 * wrapper as disposed.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.IO;
using System.Net;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    internal class FxHttpWebResponseWrapper : IHttpWebResponse
    {
        #region Fields

        private HttpWebResponse _response;
        /// <summary>
        /// Disposal is tracked by nulling _response rather than by a separate flag, so no member
        /// other than Dispose may be called afterwards.
        /// </summary>
        private bool _IsDisposed { get { return _response == null; } }

        private IStream _responseStream;

        #endregion

        #region Properties
        public long ContentLength { get { return _response.ContentLength; } set { _response.ContentLength = value; } }
        public string ContentType { get { return _response.ContentType; } set { _response.ContentType = value; } }
        public WebHeaderCollection Headers { get { return _response.Headers; } }
        public bool IsFromCache { get { return _response.IsFromCache; } }
        public bool IsMutuallyAuthenticated { get { return _response.IsMutuallyAuthenticated; } }
        public Uri ResponseUri { get { return _response.ResponseUri; } }
        public bool SupportsHeaders { get { return _response.SupportsHeaders; } }

        #endregion

        #region Methods
        public void Close()
        {
            _response.Close();
        }

        /// <summary>
        /// Wraps the body stream on the first call and returns that wrapper on every later call
        /// until Dispose clears it.
        /// </summary>
        public IStream GetResponseStream()
        {
            Stream fxStream = _response.GetResponseStream(); 
            if (fxStream != null && _responseStream == null)
            {
                _responseStream = new FxStreamWrapper(fxStream);
            }

            return _responseStream;
        }

        public string CharacterSet { get { return _response.CharacterSet; } }
        public string ContentEncoding { get { return _response.ContentEncoding; } }
        public CookieCollection Cookies { get { return _response.Cookies; } set { _response.Cookies = value; } }
        public DateTime LastModified { get { return _response.LastModified; } }
        public string Method { get { return _response.Method; } }
        public Version ProtocolVersion { get { return _response.ProtocolVersion; } }
        public string Server { get { return _response.Server; } }
        public HttpStatusCode StatusCode { get { return _response.StatusCode; } }
        public string StatusDescription { get { return _response.StatusDescription; } }
        #endregion
        public string GetResponseHeader(string headerName)
        {
            return _response.GetResponseHeader(headerName);
        }

        #region Dispose Functions
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything; with disposing false the method does nothing.
        /// A second Dispose is a no-op because _response is already null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    _response.Dispose();
                    _response = null;
                    _responseStream = null;
                }
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// A WebResponse that is not an HttpWebResponse makes this cast throw InvalidCastException.
        /// </summary>
        public FxHttpWebResponseWrapper(WebResponse response)
        {
            _response = (HttpWebResponse)response;
        }

        #endregion
    }
}
