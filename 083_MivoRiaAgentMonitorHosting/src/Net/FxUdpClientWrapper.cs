/*
 * Adapts System.Net.Sockets.UdpClient to the IUdpClient interface by forwarding option, send,
 * receive, connect and multicast calls straight to a single UdpClient made in the constructor. Its
 * socket is exposed as an FxSocketWrapper that is built on first read and cached. A wrapper
 * assigned to Client is unwrapped through ISocketImpl, and its inner socket goes into the
 * UdpClient. Dispose releases the UdpClient and drops the cached wrapper, and a null _client is
 * what marks the object disposed.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// A compatibility wrapper for <see cref="System.Net.Sockets.UdpClient"/> that allows
    /// the code to use the <see cref="IUdpClient"/> interface rather than a type defined
    /// in one specific .NET Framework version.
    /// </summary>
    internal class FxUdpClientWrapper : IUdpClient
    {
        /// <summary>
        /// Set by the constructor and nulled by Dispose.
        /// </summary>
        private System.Net.Sockets.UdpClient _client;
        /// <summary>
        /// The cached socket wrapper, so repeated reads of Client return one object.
        /// </summary>
        private ISocket _clientSocket;

        private bool IsDisposed { get { return _client == null; } }

        #region IUdpClient implementation

        public int Available
        {
            get
            {
                return _client.Available;
            }
        }

        public ISocket Client
        {
            get
            {
                // Wraps the UdpClient's current socket on first read. If that socket is null, this
                // returns null and the next read tries again.
                if (_clientSocket == null && _client.Client != null)
                    _clientSocket = new FxSocketWrapper(_client.Client);

                return _clientSocket;
            }

            set
            {
                // A null value clears both the cache and the client's socket. A non-null value
                // that does not implement ISocketImpl throws ArgumentException before either field
                // changes.
                System.Net.Sockets.Socket implValue = null;
                if (value != null)
                {
                    ISocketImpl valueImpl = value as ISocketImpl;
                    if (valueImpl == null)
                        throw new ArgumentException("value object does not implement the internal ISocketImpl interface");

                    implValue = valueImpl.Socket;
                }

                _clientSocket = value;
                _client.Client = implValue;

                return;
            }
        }

        public bool DontFragment
        {
            get
            {
                return _client.DontFragment;
            }

            set
            {
                _client.DontFragment = value;
            }
        }

        public bool EnableBroadcast
        {
            get
            {
                return _client.EnableBroadcast;
            }

            set
            {
                _client.EnableBroadcast = value;
            }
        }

        public bool ExclusiveAddressUse
        {
            get
            {
                return _client.ExclusiveAddressUse;
            }

            set
            {
                _client.ExclusiveAddressUse = value;
            }
        }

        public bool MulticastLoopback
        {
            get
            {
                return _client.MulticastLoopback;
            }

            set
            {
                _client.MulticastLoopback = value;
            }
        }

        public short Ttl
        {
            get
            {
                return _client.Ttl;
            }

            set
            {
                _client.Ttl = value;
            }
        }

        public void AllowNatTraversal(bool allowed)
        {
            GC.KeepAlive(allowed);
            return;
        }

        public IAsyncResult BeginReceive(AsyncCallback requestCallback, object state)
        {
            return _client.BeginReceive(requestCallback, state);
        }

        /// <summary>
        /// The bytes argument is how many bytes, counted from the start of datagram, are sent. This
        /// overload relies on a default remote host set earlier by Connect.
        /// </summary>
        public IAsyncResult BeginSend(byte[] datagram, int bytes, AsyncCallback requestCallback, object state)
        {
            return _client.BeginSend(datagram, bytes, requestCallback, state);
        }

        public IAsyncResult BeginSend(byte[] datagram, int bytes, IPEndPoint endPoint, AsyncCallback requestCallback, object state)
        {
            return _client.BeginSend(datagram, bytes, endPoint, requestCallback, state);
        }

        public IAsyncResult BeginSend(byte[] datagram, int bytes, string hostname, int port, AsyncCallback requestCallback, object state)
        {
            return _client.BeginSend(datagram, bytes, hostname, port, requestCallback, state);
        }

        public void Close()
        {
            _client.Close();
            return;
        }

        /// <summary>
        /// For UDP, Connect sends no packets. It fixes the default remote host used by the Send
        /// overloads that take no endpoint, and it makes the socket accept datagrams only from that
        /// host.
        /// </summary>
        public void Connect(IPEndPoint endPoint)
        {
            _client.Connect(endPoint);
            return;
        }

        public void Connect(string hostname, int port)
        {
            _client.Connect(hostname, port);
            return;
        }

        public void Connect(IPAddress addr, int port)
        {
            _client.Connect(addr, port);
            return;
        }

        public void DropMulticastGroup(IPAddress multicastAddr)
        {
            _client.DropMulticastGroup(multicastAddr);
            return;
        }

        public void DropMulticastGroup(IPAddress multicastAddr, int ifindex)
        {
            _client.DropMulticastGroup(multicastAddr, ifindex);
        }

        /// <summary>
        /// Completes a BeginReceive: it returns the datagram's bytes and overwrites remoteEP with
        /// the sender's endpoint.
        /// </summary>
        public byte[] EndReceive(IAsyncResult asyncResult, ref IPEndPoint remoteEP)
        {
            return _client.EndReceive(asyncResult, ref remoteEP);
        }

        public int EndSend(IAsyncResult asyncResult)
        {
            return _client.EndSend(asyncResult);
        }

        public void JoinMulticastGroup(IPAddress multicastAddr)
        {
            _client.JoinMulticastGroup(multicastAddr);
            return;
        }

        public void JoinMulticastGroup(IPAddress multicastAddr, IPAddress localAddress)
        {
            _client.JoinMulticastGroup(multicastAddr, localAddress);
            return;
        }

        /// <summary>
        /// The timeToLive argument limits how many router hops the multicast datagrams travel.
        /// </summary>
        public void JoinMulticastGroup(IPAddress multicastAddr, int timeToLive)
        {
            _client.JoinMulticastGroup(multicastAddr, timeToLive);
            return;
        }

        /// <summary>
        /// This interface-index form serves IPv6 groups, where the interface is chosen by index
        /// rather than by local address.
        /// </summary>
        public void JoinMulticastGroup(int ifindex, IPAddress multicastAddr)
        {
            _client.JoinMulticastGroup(ifindex, multicastAddr);
            return;
        }

        /// <summary>
        /// Blocks until one datagram arrives, then returns its bytes and sets remoteEP to the
        /// sender. Under DualMode an IPv4 sender appears as an IPv4-mapped IPv6 endpoint.
        /// </summary>
        public byte[] Receive(ref IPEndPoint remoteEP)
        {
            return _client.Receive(ref remoteEP);
        }

        public Task<System.Net.Sockets.UdpReceiveResult> ReceiveAsync()
        {
            return _client.ReceiveAsync();
        }

        /// <summary>
        /// Sends the first bytes bytes of dgram to the default remote host set by Connect and
        /// returns how many bytes were sent.
        /// </summary>
        public int Send(byte[] dgram, int bytes)
        {
            return _client.Send(dgram, bytes);
        }

        public int Send(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            return _client.Send(dgram, bytes, endPoint);
        }

        public int Send(byte[] dgram, int bytes, string hostname, int port)
        {
            return _client.Send(dgram, bytes, hostname, port);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes)
        {
            return _client.SendAsync(datagram, bytes);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint)
        {
            return _client.SendAsync(datagram, bytes, endPoint);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes, string hostname, int port)
        {
            return _client.SendAsync(datagram, bytes, hostname, port);
        }
        #endregion

        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call with disposing true does work: it disposes the UdpClient, closing
        /// its socket, and nulls both fields so later calls see IsDisposed and return. A false
        /// argument changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    ((IDisposable)_client).Dispose();
                    _client = null;

                    _clientSocket = null;
                }
            }

            return;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// True for isIPv6Node creates an IPv6 client with DualMode on, so the same socket can send
        /// to and receive from IPv4 peers through IPv4-mapped addresses. False creates the default
        /// IPv4 client.
        /// </summary>
        public FxUdpClientWrapper(bool isIPv6Node)
        {
            if (isIPv6Node)
            {
                _client = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetworkV6);
                _client.Client.DualMode = true;
            }
            else
            {
                _client = new System.Net.Sockets.UdpClient();
            }

            return;
        }
        #endregion
    }
}
