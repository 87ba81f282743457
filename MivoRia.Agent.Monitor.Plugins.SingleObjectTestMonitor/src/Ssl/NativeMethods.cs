/*
 * Declares P/Invoke bindings to OpenSSL functions, all resolved from the library named by DLLNAME,
 * for inspecting TLS certificates and stapled OCSP responses. A caller registers a
 * VerifyCertCallback on an SSL context, and inside it reads the current certificate, error and
 * depth through the X509_STORE_CTX functions. The BIO functions let a certificate be written as
 * PEM into memory and read back into a managed buffer. Three wrappers turn the generic
 * SSL_CTX_ctrl, SSL_CTX_callback_ctrl and SSL_ctrl entry points into OCSP status-request
 * operations using the control codes declared below.
 */
using System;
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl
{
    internal class NativeMethods
    {
        /// <summary>
        /// Every DllImport here looks its entry point up by name in this library, so the OpenSSL
        /// functions must be reachable through it at run time.
        /// </summary>
        private const string DLLNAME = "libcurl";
        // These constants are from OpenSSL headers: openssl/tls1.h
        private const int SSL_CTRL_SET_TLSEXT_STATUS_REQ_CB           = 63;
        private const int SSL_CTRL_GET_TLSEXT_STATUS_REQ_OCSP_RESP    = 70;
        private const int SSL_CTRL_SET_TLSEXT_STATUS_REQ_TYPE         = 65;

        /// <summary>
        /// Native code keeps only a function pointer to the delegate, so the caller must hold a
        /// reference to the delegate instance for as long as the context can call it, or the
        /// garbage collector may reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int VerifyCertCallback(int ok, IntPtr x509_store_ctx);

        /// <summary>
        /// Sets the trust policy callback from the ssl context
        /// </summary>
        /// <param name="ctx">OpenSSL SSL context object.</param>
        /// <param name="mode"></param>
        /// <param name="callback">A verify callback action. The <see cref="VerifyCertCallback"/> delegate.</param>
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_CTX_set_verify(IntPtr ctx, int mode, VerifyCertCallback callback);

        /// <summary>
        /// Meant to be called inside a verify callback with the store context it was given; the
        /// returned certificate pointer is not freed by this class.
        /// </summary>
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_STORE_CTX_get_current_cert(IntPtr x509_store_ctx);

        /// <summary>
        /// The same lifetime rule as VerifyCertCallback applies once the pointer from
        /// GetFunctionPointerForDelegate has been handed to OpenSSL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int OcspStatusCallback(IntPtr ssl, IntPtr arg);

        // Generic SSL_CTX_ctrl
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CTX_ctrl(IntPtr ctx, int cmd, long larg, IntPtr parg);

        // Generic callback control (set CB)
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CTX_callback_ctrl(IntPtr ctx, int cmd, IntPtr fp);

        // SSL_get0_stapled_ocsp_resp: get stapled OCSP response for the peer's certificate
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_ctrl(IntPtr ssl, int cmd, long larg, out IntPtr parg);

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_STORE_CTX_get_error(IntPtr x509_store_ctx);

        /// <summary>
        /// Depth 0 is the peer's own certificate, and higher values move up the chain toward the
        /// root.
        /// </summary>
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_STORE_CTX_get_error_depth(IntPtr x509_store_ctx);

        /// <summary>
        /// Used with BIO_s_mem to create a memory BIO; after PEM_write_bio_X509 fills it,
        /// BIO_number_written gives the size of buffer BIO_read needs, and BIO_free releases it.
        /// </summary>
        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BIO_new(IntPtr type);

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BIO_s_mem();

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PEM_write_bio_X509(IntPtr bp, IntPtr x);

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BIO_free(IntPtr bio);

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BIO_read(IntPtr b, byte[] buf, int len);

        [DllImport(DLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BIO_number_written(IntPtr bio);

        // Wrapper to set status type
        public static int SSL_CTX_set_tlsext_status_type(IntPtr ctx, int type)
        {
            // The status type goes through the long argument, and no pointer argument is needed,
            // so IntPtr.Zero is passed.
            return SSL_CTX_ctrl(ctx, SSL_CTRL_SET_TLSEXT_STATUS_REQ_TYPE, type, IntPtr.Zero);
        }

        // Wrapper to set callback
        public static int SSL_CTX_set_tlsext_status_cb(IntPtr ctx, OcspStatusCallback callback)
        {
            // Call into OpenSSL to register the OCSP callback
            return SSL_CTX_callback_ctrl(ctx, SSL_CTRL_SET_TLSEXT_STATUS_REQ_CB, Marshal.GetFunctionPointerForDelegate(callback));
        }

        // Wrapper to retrieve OCSP response
        public static int SSL_get_tlsext_status_ocsp_resp(IntPtr ssl, out byte[] resp)
        {
            // OpenSSL returns the response length and sets parg to a buffer that the SSL object
            // still owns.
            var len = SSL_ctrl(ssl, SSL_CTRL_GET_TLSEXT_STATUS_REQ_OCSP_RESP, 0, out IntPtr parg);
            // With no stapled response the length is not positive or the pointer is null, so the
            // caller gets a null array and -1.
            if (len <= 0 || parg == IntPtr.Zero)
            {
                resp = null;
                return -1;
            }

            // Copying into a managed array lets the bytes outlive the native buffer; a 1500-byte
            // response becomes a 1500-byte array and a result of 1500.
            resp = new byte[len];
            Marshal.Copy(parg, resp, 0, len);
            return len;
        }

    } // class NativeMethods
}
