using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>A TCP client handed out by the host (System.Net.Sockets.TcpClient-shaped).</summary>
    public interface ITcpClient : IDisposable
    {
        int Available { get; }
        /// <summary>
        /// Exposes only the socket's timeouts, not the full socket.
        /// </summary>
        ISocket Client { get; set; }
        bool Connected { get; }
        bool ExclusiveAddressUse { get; set; }
        LingerOption LingerState { get; set; }
        bool NoDelay { get; set; }
        int ReceiveBufferSize { get; set; }
        int ReceiveTimeout { get; set; }
        int SendBufferSize { get; set; }
        int SendTimeout { get; set; }

        void Close();
        void Connect(IPEndPoint remoteEP);
        /// <summary>
        /// The overloads mirror TcpClient, so one host client serves hostname, single-address and
        /// multi-address connects.
        /// </summary>
        void Connect(IPAddress[] ipAddresses, int port);
        void Connect(string hostname, int port);
        void Connect(IPAddress address, int port);
        Task ConnectAsync(IPAddress address, int port);
        Task ConnectAsync(string host, int port);
        Task ConnectAsync(IPAddress[] addresses, int port);
        /// <summary>
        /// The returned stream comes from the host, so it may serve as the inner stream of a TLS
        /// stream; a wrapper around it may not.
        /// </summary>
        INetworkStream GetStream();
    }

    /// <summary>A UDP client handed out by the host (System.Net.Sockets.UdpClient-shaped).</summary>
    public interface IUdpClient : IDisposable
    {
        int Available { get; }
        ISocket Client { get; set; }
        bool DontFragment { get; set; }
        bool EnableBroadcast { get; set; }
        short Ttl { get; set; }

        void Close();
        void Connect(IPEndPoint endPoint);
        void Connect(string hostname, int port);
        void Connect(IPAddress addr, int port);
        byte[] Receive(ref IPEndPoint remoteEP);
        Task<UdpReceiveResult> ReceiveAsync();
        /// <summary>
        /// bytes is how many bytes of dgram to send, counted from its first byte.
        /// </summary>
        int Send(byte[] dgram, int bytes);
        int Send(byte[] dgram, int bytes, IPEndPoint endPoint);
        int Send(byte[] dgram, int bytes, string hostname, int port);
        Task<int> SendAsync(byte[] datagram, int bytes);
        Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint);
    }
}
