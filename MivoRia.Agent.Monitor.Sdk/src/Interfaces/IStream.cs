using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// A stream handed out by the host (System.IO.Stream-shaped). Streams passed back to the host,
    /// e.g. as the inner stream of a TLS stream, must come from the host.
    /// </summary>
    public interface IStream : IDisposable
    {
        bool CanRead { get; }
        bool CanSeek { get; }
        bool CanTimeout { get; }
        bool CanWrite { get; }
        /// <summary>
        /// As with Stream, check CanSeek before using Length, Position, Seek or SetLength.
        /// </summary>
        long Length { get; }
        long Position { get; set; }
        /// <summary>
        /// These timeouts apply only where CanTimeout is true.
        /// </summary>
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }

        void Close();
        void CopyTo(IStream destination);
        void CopyTo(IStream destination, int bufferSize);
        Task CopyToAsync(IStream destination);
        Task CopyToAsync(IStream destination, int bufferSize);
        Task CopyToAsync(IStream destination, int bufferSize, CancellationToken cancellationToken);
        void Flush();
        Task FlushAsync();
        Task FlushAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns the number of bytes read, which may be less than count; 0 means the end of the
        /// stream.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);
        Task<int> ReadAsync(byte[] buffer, int offset, int count);
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
        /// <summary>
        /// Returns -1 at the end of the stream, otherwise a value from 0 to 255.
        /// </summary>
        int ReadByte();
        long Seek(long offset, SeekOrigin origin);
        void SetLength(long value);
        void Write(byte[] buffer, int offset, int count);
        Task WriteAsync(byte[] buffer, int offset, int count);
        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
        void WriteByte(byte value);
    }

    public interface INetworkStream : IStream
    {
        /// <summary>
        /// Tells only whether bytes are waiting now; false does not mean the peer has finished
        /// sending.
        /// </summary>
        bool DataAvailable { get; }

        /// <summary>
        /// Waits up to timeout milliseconds for pending data to be sent, then closes.
        /// </summary>
        void Close(int timeout);
    }

    public interface IAuthenticatedStream : IStream
    {
        bool IsAuthenticated { get; }
        bool IsEncrypted { get; }
        bool IsMutuallyAuthenticated { get; }
        bool IsServer { get; }
        bool IsSigned { get; }
        /// <summary>
        /// Tells whether disposing this stream leaves the host stream below it open.
        /// </summary>
        bool LeaveInnerStreamOpen { get; }
    }

    public interface ISslStream : IAuthenticatedStream
    {
        bool CheckCertRevocationStatus { get; }
        CipherAlgorithmType CipherAlgorithm { get; }
        int CipherStrength { get; }
        HashAlgorithmType HashAlgorithm { get; }
        int HashStrength { get; }
        ExchangeAlgorithmType KeyExchangeAlgorithm { get; }
        int KeyExchangeStrength { get; }
        X509Certificate LocalCertificate { get; }
        X509Certificate RemoteCertificate { get; }
        SslProtocols SslProtocol { get; }
        TransportContext TransportContext { get; }

        void AuthenticateAsClient(string targetHost);
        /// <summary>
        /// This overload also sets the client certificates, the allowed protocols and whether
        /// revocation is checked; targetHost must match the server certificate's name for default
        /// validation to pass.
        /// </summary>
        void AuthenticateAsClient(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation);
        Task AuthenticateAsClientAsync(string targetHost);
        Task AuthenticateAsClientAsync(string targetHost, X509CertificateCollection clientCertificates, SslProtocols enabledSslProtocols, bool checkCertificateRevocation);
        /// <summary>
        /// Writes the whole array.
        /// </summary>
        void Write(byte[] buffer);
    }

    /// <summary>The timeouts of a client's socket.</summary>
    public interface ISocket
    {
        /// <summary>
        /// In milliseconds, as with Socket.
        /// </summary>
        int ReceiveTimeout { get; set; }
        int SendTimeout { get; set; }
    }
}
