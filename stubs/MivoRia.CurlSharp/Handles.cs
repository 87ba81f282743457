// Replaces MivoRia.CurlSharp's small handle types (CurlSlist, CurlSslContext, CurlShare, CurlHttpMultiPartForm) and its
// callback delegates, over Debian's libcurl4.
using System;
using System.Text;

namespace MivoRia.CurlSharp
{
    public delegate int CurlWriteCallback(byte[] buf, int size, int nmemb, object extraData);

    public delegate int CurlHeaderCallback(byte[] buf, int size, int nmemb, object extraData);

    public delegate int CurlReadCallback(byte[] buf, int size, int nmemb, object extraData);

    public delegate void CurlDebugCallback(CurlInfoType infoType, string message, int size, object extraData);

    public delegate int CurlProgressCallback(object extraData, double dlTotal, double dlNow, double ulTotal, double ulNow);

    public delegate CurlCode CurlSslContextCallback(CurlSslContext ctx, object extraData);

    public delegate CurlIoError CurlIoctlCallback(CurlIoCommand command, object extraData);

    /// <summary>
    /// A libcurl string list (curl_slist); libcurl copies each appended string.
    /// </summary>
    public sealed class CurlSlist : IDisposable
    {
        public CurlSlist() { }

        internal CurlSlist(IntPtr handle) => Handle = handle;

        internal IntPtr Handle { get; private set; }

        public void Append(string text) => Handle = NativeMethods.curl_slist_append(Handle, Encoding.UTF8.GetBytes(text + "\0"));

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                NativeMethods.curl_slist_free_all(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The OpenSSL SSL_CTX handed to CURLOPT_SSL_CTX_FUNCTION.
    /// </summary>
    public sealed class CurlSslContext
    {
        internal CurlSslContext(IntPtr context) => Context = context;

        public IntPtr Context { get; }
    }

    /// <summary>
    /// A libcurl share handle (curl_share_init).
    /// </summary>
    public sealed class CurlShare : IDisposable
    {
        public CurlShare() => Handle = NativeMethods.curl_share_init();

        internal IntPtr Handle { get; private set; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                NativeMethods.curl_share_cleanup(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A libcurl multipart form (CURLOPT_HTTPPOST list); the plug-in only passes it through, so it starts and stays empty.
    /// </summary>
    public sealed class CurlHttpMultiPartForm : IDisposable
    {
        internal IntPtr Handle { get; private set; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                NativeMethods.curl_formfree(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
