/*
 * Builds an SslStream over the raw stream inside another wrapper and exposes its authentication
 * calls and negotiated-session properties through ISslStream. Each constructor unwraps the inner
 * IStream to its underlying Stream and creates the SslStream with whatever options were given. It
 * then installs that SslStream with SetStream as an owned stream. Callers first authenticate as
 * client or server, in synchronous, task-based or Begin/End form. The cipher, hash, key exchange,
 * certificate and protocol properties then describe the session that step negotiated.
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	internal class FxSslStreamWrapper : FxAuthenticatedStreamWrapper, ISslStream
	{
		/// <summary>
		/// Casts the stored stream back to SslStream. The constructors install only an SslStream
		/// and SetStream refuses a second one, so the cast holds until Dispose clears the stream to
		/// null.
		/// </summary>
		private SslStream SecureStream
		{
			get { return (SslStream)Stream; }
		}
		#region ISslStream impl
		/// <summary>
		/// Reflects the checkCertificateRevocation flag given to the authenticate call.
		/// </summary>
		public bool CheckCertRevocationStatus
		{
			get { return SecureStream.CheckCertRevocationStatus; }
		}
		public CipherAlgorithmType CipherAlgorithm
		{
			get { return SecureStream.CipherAlgorithm; }
		}

		public int CipherStrength
		{
			get { return SecureStream.CipherStrength; }
		}

		public HashAlgorithmType HashAlgorithm
		{
			get { return SecureStream.HashAlgorithm; }
		}

		public int HashStrength
		{
			get { return SecureStream.HashStrength; }
		}

		public ExchangeAlgorithmType KeyExchangeAlgorithm
		{
			get { return SecureStream.KeyExchangeAlgorithm; }
		}

		public int KeyExchangeStrength
		{
			get { return SecureStream.KeyExchangeStrength; }
		}

		public X509Certificate LocalCertificate
		{
			get { return SecureStream.LocalCertificate; }
		}

		public X509Certificate RemoteCertificate
		{
			get { return SecureStream.RemoteCertificate; }
		}

		public SslProtocols SslProtocol
		{
			get { return SecureStream.SslProtocol; }
		}

		public System.Net.TransportContext TransportContext
		{
			get { return SecureStream.TransportContext; }
		}
		/// <summary>
		/// The single-argument client form uses SslStream defaults for client certificates,
		/// protocols and revocation checking. targetHost is matched against the name on the server
		/// certificate.
		/// </summary>
		public void AuthenticateAsClient(string targetHost) => SecureStream.AuthenticateAsClient(targetHost);
		public void AuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
		{			
			SecureStream.AuthenticateAsClient(targetHost, clientCertificates, enabledSslProtocols, checkCertificateRevocation);
		}

		public Task AuthenticateAsClientAsync(string targetHost) => SecureStream.AuthenticateAsClientAsync(targetHost);
		public Task AuthenticateAsClientAsync(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
		{
			return SecureStream.AuthenticateAsClientAsync(targetHost, clientCertificates, enabledSslProtocols,
				checkCertificateRevocation);
		}

		/// <summary>
		/// The short server overloads do not ask the client for a certificate. The server
		/// certificate must carry its private key for the handshake to succeed.
		/// </summary>
		public void AuthenticateAsServer(X509Certificate serverCertificate)
		{
			SecureStream.AuthenticateAsServer(serverCertificate);
		}

		public void AuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired,
			SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
		{
			SecureStream.AuthenticateAsServer(serverCertificate, clientCertificateRequired, enabledSslProtocols,
				checkCertificateRevocation);
		}

		public Task AuthenticateAsServerAsync(X509Certificate serverCertificate)
		{
			return SecureStream.AuthenticateAsServerAsync(serverCertificate);
		}

		public Task AuthenticateAsServerAsync(X509Certificate serverCertificate, bool clientCertificateRequired,
			SslProtocols enabledSslProtocols, bool checkCertificateRevocation)
		{
			return SecureStream.AuthenticateAsServerAsync(serverCertificate, clientCertificateRequired,
				enabledSslProtocols, checkCertificateRevocation);
		}

		/// <summary>
		/// Follows the APM pattern: each Begin call must be matched by the corresponding End call
		/// with the returned IAsyncResult to complete the handshake and surface its exceptions.
		/// </summary>
		public IAsyncResult BeginAuthenticateAsClient(string targetHost, AsyncCallback asyncCallback, object asyncState)
		{
			return SecureStream.BeginAuthenticateAsClient(targetHost, asyncCallback, asyncState);
		}

		public IAsyncResult BeginAuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates,
			SslProtocols enabledSslProtocols, bool checkCertificateRevocation, AsyncCallback asyncCallback,
			object asyncState)
		{
			return SecureStream.BeginAuthenticateAsClient(targetHost, clientCertificates, enabledSslProtocols,
				checkCertificateRevocation, asyncCallback, asyncState);
		}

		public IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, AsyncCallback asyncCallback,
			object asyncState)
		{
			return SecureStream.BeginAuthenticateAsServer(serverCertificate, asyncCallback, asyncState);
		}

		public IAsyncResult BeginAuthenticateAsServer(X509Certificate serverCertificate, bool clientCertificateRequired,
			SslProtocols enabledSslProtocols,
			bool checkCertificateRevocation, AsyncCallback asyncCallback, object asyncState)
		{
			return SecureStream.BeginAuthenticateAsServer(serverCertificate, clientCertificateRequired,
				enabledSslProtocols,
				checkCertificateRevocation, asyncCallback, asyncState);
		}
		public void EndAuthenticateAsClient(IAsyncResult asyncResult) => SecureStream.EndAuthenticateAsClient(asyncResult);
		public void EndAuthenticateAsServer(IAsyncResult asyncResult) => SecureStream.EndAuthenticateAsServer(asyncResult);
		/// <summary>
		/// Writes the whole buffer through the SslStream, so the bytes are encrypted before they
		/// reach the inner stream.
		/// </summary>
		public void Write(byte[] buffer) => SecureStream.Write(buffer);
		#endregion
		/// <summary>
		/// The one-argument SslStream constructor leaves leaveInnerStreamOpen false, so disposing
		/// the SslStream also closes the inner stream.
		/// </summary>
		public FxSslStreamWrapper(IStream innerStream) 
		{
			// Throws InvalidCastException when innerStream does not implement IStreamImpl; the
			// SslStream must sit on the raw Stream, not on the interface.
			IStreamImpl streamImpl = GetStreamImpl(innerStream);			
			var sslStream = new SslStream(streamImpl.Stream);
			// takeOwnership true marks the SslStream as owned, the flag FxStreamWrapper.Dispose
			// checks before disposing the stream.
			SetStream(sslStream, true);
		}

		public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen) 
		{
			var streamImpl = GetStreamImpl(innerStream);
			// With leaveInnerStreamOpen true, the inner wrapper stays usable after the SslStream
			// is disposed and remains the caller's to dispose.
			var sslStream = new SslStream(streamImpl.Stream, leaveInnerStreamOpen);
			SetStream(sslStream, true);
		}

		public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback)
		{
			var streamImpl = GetStreamImpl(innerStream);
			// A non-null callback decides whether the remote certificate is accepted, in place of
			// the default rejection of any policy errors.
			var sslStream = new SslStream(streamImpl.Stream, leaveInnerStreamOpen, userCertificateValidationCallback);
			SetStream(sslStream, true);
		}

		public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback,
			LocalCertificateSelectionCallback userCertificateSelectionCallback)
		{
			var streamImpl = GetStreamImpl(innerStream);
			var sslStream = new SslStream(streamImpl.Stream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback);
			SetStream(sslStream, true);
		}

		public FxSslStreamWrapper(IStream innerStream, bool leaveInnerStreamOpen,
			RemoteCertificateValidationCallback userCertificateValidationCallback,
			LocalCertificateSelectionCallback userCertificateSelectionCallback,
			EncryptionPolicy encryptionPolicy)
		{
			var streamImpl = GetStreamImpl(innerStream);
			// encryptionPolicy decides whether sessions without encryption are required, allowed
			// or refused.
			var sslStream = new SslStream(streamImpl.Stream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback, encryptionPolicy);
			SetStream(sslStream, true);
		}

		/// <summary>
		/// A plain cast: a null innerStream passes through and then fails when its Stream is read.
		/// Any IStream that lacks IStreamImpl throws InvalidCastException.
		/// </summary>
		private static IStreamImpl GetStreamImpl(IStream innerStream)
		{
			return (IStreamImpl)innerStream;
		}
	}
}
