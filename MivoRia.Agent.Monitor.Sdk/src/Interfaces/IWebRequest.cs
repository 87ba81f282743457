using System;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>An HTTP request (System.Net.WebRequest-shaped).</summary>
    public interface IWebRequest
    {
        string ConnectionGroupName { get; set; }
        /// <summary>
        /// The size of the request body; set it before the request stream is taken.
        /// </summary>
        long ContentLength { get; set; }
        string ContentType { get; set; }
        ICredentials Credentials { get; set; }
        WebHeaderCollection Headers { get; set; }
        TokenImpersonationLevel ImpersonationLevel { get; set; }
        string Method { get; set; }
        bool PreAuthenticate { get; set; }
        IWebProxy Proxy { get; set; }
        Uri RequestUri { get; }
        /// <summary>
        /// In milliseconds, and it covers getting the response and the request stream;
        /// ReadWriteTimeout covers reads and writes on those streams.
        /// </summary>
        int Timeout { get; set; }
        bool UseDefaultCredentials { get; set; }

        void Abort();
        /// <summary>
        /// Each Begin call pairs with its End call, which returns the result and rethrows any
        /// failure of the operation.
        /// </summary>
        IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state);
        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);
        IStream EndGetRequestStream(IAsyncResult asyncResult);
        IWebResponse EndGetResponse(IAsyncResult asyncResult);
        IStream GetRequestStream();
        Task<IStream> GetRequestStreamAsync();
        IWebResponse GetResponse();
        Task<IWebResponse> GetResponseAsync();
    }

    /// <summary>An HTTP request of the host's own HTTP stack (HttpWebRequest-shaped).</summary>
    public interface IHttpWebRequest : IWebRequest
    {
        string Accept { get; set; }
        bool AllowAutoRedirect { get; set; }
        DecompressionMethods AutomaticDecompression { get; set; }
        CookieContainer CookieContainer { get; set; }
        /// <summary>
        /// Sets the Host header sent, apart from RequestUri.
        /// </summary>
        string Host { get; set; }
        bool KeepAlive { get; set; }
        /// <summary>
        /// Used only while AllowAutoRedirect is true.
        /// </summary>
        int MaximumAutomaticRedirections { get; set; }
        Version ProtocolVersion { get; set; }
        int ReadWriteTimeout { get; set; }
        string Referer { get; set; }
        string UserAgent { get; set; }
    }

    /// <summary>An HTTP response (System.Net.WebResponse-shaped).</summary>
    public interface IWebResponse : IDisposable
    {
        long ContentLength { get; }
        string ContentType { get; }
        bool IsFromCache { get; }
        bool IsMutuallyAuthenticated { get; }
        Uri ResponseUri { get; }
        bool SupportsHeaders { get; }

        /// <summary>
        /// Close or dispose every response, or its connection stays held.
        /// </summary>
        void Close();
        IStream GetResponseStream();
    }

    public interface IHttpWebResponse : IWebResponse
    {
        WebHeaderCollection Headers { get; }
        string CharacterSet { get; }
        string ContentEncoding { get; }
        CookieCollection Cookies { get; }
        DateTime LastModified { get; }
        string Method { get; }
        Version ProtocolVersion { get; }
        string Server { get; }
        HttpStatusCode StatusCode { get; }
        string StatusDescription { get; }

        string GetResponseHeader(string headerName);
    }
}
