using System;

using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl;

using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IOpenSslWrapper
    {
        /// <summary>
        /// The callback gets each certificate with its depth in the chain and the OpenSSL verify
        /// result; its return value decides whether that certificate is accepted.
        /// </summary>
        void SslCtxSetVerify(CurlSslContext ctx, SslVerifyMode mode, ServerCertificateValidationHandler callback);

        /// <summary>
        /// Wrapper for openssl: SSL_CTX_set_tlsext_status_type
        /// </summary>
        void SslCtxSetTlsextStatusType(nint ctx, int type);

        /// <summary>
        /// Wrapper for openssl: SSL_CTX_set_tlsext_status_cb
        /// </summary>
        void SslCtxSetTlsextStatusCb(CurlSslContext ctx,
            NativeMethods.OcspStatusCallback callback);

        /// <summary>
        /// Wrapper for openssl: SSL_get_tlsext_status_ocsp_resp
        /// </summary>
        int SslGetTlsextStatusOcspResp(nint ssl, out byte[] resp);
    }
}
