/*
 * Wraps native OpenSSL calls for a curl SSL context: it installs a certificate verify callback
 * that turns each certificate into PEM text and asks a managed handler whether to accept it, and
 * passes OCSP status settings and responses through. The verify handler and the OCSP callback are
 * held in fields of this instance, so one wrapper serves one handler at a time and must stay alive
 * while contexts using it can call back.
 */
using MivoRia.CurlSharp;
using System;
using System.Linq;
using System.Data;
using System.Text;
using static MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl.NativeMethods;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Interfaces = MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl
{
    internal class OpenSslWrapper : Interfaces.IOpenSslWrapper
    {
        private readonly ILog _logger;
        private Interfaces.ServerCertificateValidationHandler _onVerifyCert;
        /// <summary>
        /// Built once in the constructor and kept in a field so the delegate passed to native code
        /// stays reachable and is not collected while OpenSSL holds its pointer.
        /// </summary>
        private readonly VerifyCertCallback _ptrOnVerifyCertThunk;
        [AllowNull]
        private OcspStatusCallback _ocspCb;
        public OpenSslWrapper(ILoggerServices loggerServices)
        {
            ILog logger;
            
            logger = loggerServices?.GetLogger(this.GetType());

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }

            this._logger = logger;

            _ptrOnVerifyCertThunk = OnVerifyCertThunk;
        }
        public void SslCtxSetVerify(CurlSslContext ctx, SslVerifyMode mode, Interfaces.ServerCertificateValidationHandler callback)
        {
            // The handler is stored before the thunk is installed; a later call replaces it for
            // every context already using this wrapper.
            this._onVerifyCert = callback;

            SSL_CTX_set_verify(ctx.Context, (int)mode, _ptrOnVerifyCertThunk);
        }
        public void SslCtxSetTlsextStatusType(nint ctx, int type)
        {
            SSL_CTX_set_tlsext_status_type(ctx, type);
        }

        public void SslCtxSetTlsextStatusCb(CurlSslContext ctx, OcspStatusCallback callback)
        {
            // Kept in a field for the same reason as the verify thunk: otherwise only native code
            // refers to the callback.
            this._ocspCb = callback;
            SSL_CTX_set_tlsext_status_cb(ctx.Context, callback); 
        }

        public int SslGetTlsextStatusOcspResp(nint ssl, out byte[] resp)
        {
            return SSL_get_tlsext_status_ocsp_resp(ssl, out resp);
        }

        private int OnVerifyCertThunk(int ok, nint store)
        {
            // OpenSSL reads a return of 1 as accept and 0 as reject; the incoming ok flag is not
            // used, so the handler alone decides, given the PEM text, chain depth and error code.
            int isSuccess = 1;

            try
            {
                IntPtr x509Cert = IntPtr.Zero;
                string certificatePem = null;
                int depth = -1;
                int openSslError = -1;

                x509Cert = X509_STORE_CTX_get_current_cert(store);
                depth = X509_STORE_CTX_get_error_depth(store);
                openSslError = X509_STORE_CTX_get_error(store);

                certificatePem = X509ToPem(x509Cert);

                isSuccess = this._onVerifyCert(certificatePem, depth, (OpenSslError)openSslError) ? 1 : 0;
            }
            catch (Exception ex)
            {
                const string ERROR_MESSAGE = "Exception in openssl verify callback.";

                this._logger.Error($"{nameof(OpenSslWrapper)}.{nameof(OnVerifyCertThunk)}: {ERROR_MESSAGE}{Environment.NewLine}{ex}");

                // This runs inside a native callback, so an exception must not cross back through
                // OpenSSL's stack frames; the certificate is rejected instead.
                isSuccess = 0;
            }

            return isSuccess;
        }

        private string ReadCertificatePem(IntPtr bio)
        {
            StringBuilder pem = new StringBuilder();
            
            // The buffer is sized from the total bytes written to the fresh memory BIO, so one
            // read takes the whole PEM.
            int bioWritten = (int)BIO_number_written(bio);
            byte[] buffer = new byte[bioWritten];
            
            int cBytes = BIO_read(bio, buffer, buffer.Length);
            if (cBytes < 0)
            {
                return null;
            }

            pem.Append(System.Text.Encoding.ASCII.GetString(buffer, 0, cBytes));

            return pem.ToString();
        }

        private string X509ToPem(IntPtr cert)
        {
            //when no certificate is presented
            if (IntPtr.Zero == cert)
            {
                return null;
            }

            // Every path after the BIO is created frees it, and each failure returns null just as
            // the no-certificate case does.
            IntPtr mem = BIO_new(BIO_s_mem());
            if (IntPtr.Zero == mem)
            {
                return null;
            }

            if (0 == PEM_write_bio_X509(mem, cert))
            {
                BIO_free(mem);
                return null;
            }
            string pem = ReadCertificatePem(mem);

            BIO_free(mem);

            return pem;
        }
    }
}
