/*
 * Wraps a framework SslStream around the raw stream of another IStream and exposes it as
 * ISslStream. Each constructor unwraps the inner IStream through IStreamImpl, builds the SslStream
 * and hands it to the base class with SetStream; every member then reaches it through the
 * SecureStream cast. Callers authenticate first, as client or server, in sync, Task-based or
 * Begin/End form, and only then read the negotiated properties or exchange data. Whether disposing
 * the SslStream also closes the inner stream depends on the leaveInnerStreamOpen flag given to
 * SslStream, while SetStream always receives true.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    class FxSslStreamWrapper : FxAuthenticatedStreamWrapper, ISslStream
    {
        #region Properties

        /// <summary>
        /// This cast holds because every constructor passes an SslStream to SetStream before any
        /// member can run.
        /// </summary>
        private SslStream SecureStream { get { return (SslStream)Stream; } }

        /// <summary>
        /// These properties describe the negotiated session, so they are read only after
        /// authentication has completed.
        /// </summary>
        public bool CheckCertRevocationStatus { get { return SecureStream.CheckCertRevocationStatus; } }
        public CipherAlgorithmType CipherAlgorithm { get { return SecureStream.CipherAlgorithm; } }
        public int CipherStrength { get { return SecureStream.CipherStrength; } }
        public HashAlgorithmType HashAlgorithm { get { return SecureStream.HashAlgorithm; } }
        public int HashStrength { get { return SecureStream.HashStrength; } }
        public ExchangeAlgorithmType KeyExchangeAlgorithm { get { return SecureStream.KeyExchangeAlgorithm; } }
        public int KeyExchangeStrength { get { return SecureStream.KeyExchangeStrength; } }
        public X509Certificate LocalCertificate { get { return SecureStream.LocalCertificate; } }
        public X509Certificate RemoteCertificate { get { return SecureStream.RemoteCertificate; } }
        public SslProtocols SslProtocol { get { return SecureStream.SslProtocol; } }

        #endregion
        #region Methods

        /// <summary>
        /// Default validation compares targetHost with the name in the server certificate; a
        /// mismatch fails the handshake unless a validation callback accepts it.
        /// </summary>
        public void AuthenticateAsClient(string targetHost)
        {
            SecureStream.AuthenticateAsClient(targetHost);
        }

        /// <summary>
        /// Lets the caller choose client certificates, the allowed protocol versions and whether
        /// revocation is checked; that last choice is reported back by CheckCertRevocationStatus.
        /// </summary>
        public void AuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            SecureStream.AuthenticateAsClient(targetHost, clientCertificates, enabledSslProtocols, checkCertificateRevocation);
        }

        public Task AuthenticateAsClientAsync(string targetHost)
        {
            return SecureStream.AuthenticateAsClientAsync(targetHost);
        }

        public Task AuthenticateAsClientAsync(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            return SecureStream.AuthenticateAsClientAsync(targetHost, clientCertificates, enabledSslProtocols, checkCertificateRevocation);
        }

        /// <summary>
        /// The server certificate must carry its private key for the handshake to succeed.
        /// </summary>
        public void AuthenticateAsServer(X509Certificate serverCertificate)
        {
            SecureStream.AuthenticateAsServer(serverCertificate);
        }

        public void AuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            SecureStream.AuthenticateAsServer(serverCertificate, clientCertificateRequired, enabledSslProtocols, checkCertificateRevocation);
        }

        public Task AuthenticateAsServerAsync(X509Certificate serverCertificate)
        {
            return SecureStream.AuthenticateAsServerAsync(serverCertificate);
        }

        public Task AuthenticateAsServerAsync(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
        {
            return SecureStream.AuthenticateAsServerAsync(serverCertificate, clientCertificateRequired, enabledSslProtocols, checkCertificateRevocation);
        }

        /// <summary>
        /// The IAsyncResult returned here must be passed to the matching End call, which rethrows
        /// any handshake failure.
        /// </summary>
        public System.IAsyncResult BeginAuthenticateAsClient(string targetHost, System.AsyncCallback asyncCallback, object asyncState)
        {
            return SecureStream.BeginAuthenticateAsClient(targetHost, asyncCallback, asyncState);
        }

        public System.IAsyncResult BeginAuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation, System.AsyncCallback asyncCallback, object asyncState)
        {
            return SecureStream.BeginAuthenticateAsClient(targetHost, clientCertificates, enabledSslProtocols, checkCertificateRevocation, asyncCallback, asyncState);
        }

        public System.IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, System.AsyncCallback asyncCallback, object asyncState)
        {
            return SecureStream.BeginAuthenticateAsServer(serverCertificate, asyncCallback, asyncState);
        }

        public System.IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired, SslProtocols enabledSslProtocols, bool checkCertificateRevocation, System.AsyncCallback asyncCallback, object asyncState)
        {
            return SecureStream.BeginAuthenticateAsServer(serverCertificate, clientCertificateRequired, enabledSslProtocols, checkCertificateRevocation, asyncCallback, asyncState);
        }

        public void EndAuthenticateAsClient(System.IAsyncResult asyncResult)
        {
            SecureStream.EndAuthenticateAsClient(asyncResult);
        }

        public void EndAuthenticateAsServer(System.IAsyncResult asyncResult)
        {
            SecureStream.EndAuthenticateAsServer(asyncResult);
        }

        /// <summary>
        /// Uses new to hide the base Write(byte[]) rather than overriding it. Only calls made
        /// through this type or ISslStream reach this method; a call through a base-class reference
        /// uses the base version.
        /// </summary>
        public new void Write(byte[] buffer)
        {
            SecureStream.Write(buffer);
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The cast to IStreamImpl throws InvalidCastException when innerStream comes from another
        /// IStream implementation. With no flag given, SslStream closes the inner stream when it is
        /// disposed.
        /// </summary>
        public FxSslStreamWrapper(IStream innerStream)
            : base()
        {
            SslStream sslStreamBase = new SslStream(((IStreamImpl)innerStream).Stream);
            // SetStream always receives true here, regardless of the caller's flag.
            SetStream(sslStreamBase, leaveInnerStreamOpen: true);
        }

        public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen)
            : base()
        {
            // The caller's flag goes to SslStream, where it decides whether disposing the
            // SslStream also closes the inner stream.
            SslStream sslStreamBase = new SslStream(((IStreamImpl)innerStream).Stream, leaveInnerStreamOpen);
            SetStream(sslStreamBase, leaveInnerStreamOpen: true);
        }

        public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback)
            : base()
        {
            // The callback decides whether the remote certificate is accepted, taking the place of
            // the default chain and name checks.
            SslStream sslStreamBase = new SslStream(((IStreamImpl)innerStream).Stream, leaveInnerStreamOpen, userCertificateValidationCallback);
            SetStream(sslStreamBase, leaveInnerStreamOpen: true);
        }

        public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
            : base()
        {
            // The selection callback picks which local certificate to present during the
            // handshake.
            SslStream sslStreamBase = new SslStream(((IStreamImpl)innerStream).Stream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback);
            SetStream(sslStreamBase, leaveInnerStreamOpen: true);
        }

        public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback, EncryptionPolicy encryptionPolicy)
            : base()
        {
            SslStream sslStreamBase = new SslStream(((IStreamImpl)innerStream).Stream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback);
            SetStream(sslStreamBase, leaveInnerStreamOpen: true);
        }

        #endregion

        static IStreamImpl GetStreamImpl(IStream innerStream) => (IStreamImpl)innerStream;
    }
}
