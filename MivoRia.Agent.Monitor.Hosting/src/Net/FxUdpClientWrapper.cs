/*
 * Adapts a UdpClient to IUdpClient, forwarding sending, receiving, multicast membership and socket
 * options one to one. The constructor picks a dual-mode IPv6 client or a default-constructed one
 * from the flag it is given. The Client property lazily wraps and caches the underlying socket.
 * Dispose disposes the UdpClient and clears both fields; a null _client marks the wrapper
 * disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	internal class FxUdpClientWrapper : IUdpClient
	{
		private UdpClient _client;
		private ISocket _clientSocket;

		private bool IsDisposed
		{
			get { return _client == null; }
		}

		public int Available
		{
			get { return _client.Available; }
		}

		/// <summary>
		/// The getter wraps the UdpClient's socket once and caches it. When the UdpClient holds no
		/// socket, null is returned and nothing is cached.
		/// </summary>
		public ISocket Client
		{
			get
			{
				if (_clientSocket == null &&
					_client.Client != null)
					_clientSocket = new FxSocketWrapper(_client.Client);

				return _clientSocket;
			}

			// The value must implement ISocketImpl so its raw Socket can be handed to the
			// UdpClient; any other ISocket throws ArgumentException. Null clears both the cached
			// wrapper and the UdpClient's socket.
			set
			{
				Socket clientSocket = null;
				if (value != null)
				{
					ISocketImpl clientSocketImpl = value as ISocketImpl;
					if (clientSocketImpl == null)
						throw new ArgumentException(
							"value object does not implement the internal ISocketImpl interface");

					clientSocket = clientSocketImpl.Socket;
				}
				_clientSocket = value;
				_client.Client = clientSocket;
			}
		}

		public bool DontFragment
		{
			get { return _client.DontFragment; }
			set { _client.DontFragment = value; }
		}

		public bool EnableBroadcast
		{
			get { return _client.EnableBroadcast; }
			set { _client.EnableBroadcast = value; }
		}

		public bool ExclusiveAddressUse
		{
			get { return _client.ExclusiveAddressUse; }
			set { _client.ExclusiveAddressUse = value; }
		}

		public bool MulticastLoopback
		{
			get { return _client.MulticastLoopback; }
			set { _client.MulticastLoopback = value; }
		}

		/// <summary>
		/// The IP time to live stamped on outgoing unicast datagrams.
		/// </summary>
		public short Ttl
		{
			get { return _client.Ttl; }
			set { _client.Ttl = value; }
		}
		public void AllowNatTraversal(bool allowed) => _client.AllowNatTraversal(allowed);

		public IAsyncResult BeginReceive(AsyncCallback requestCallback, object state) =>
			_client.BeginReceive(requestCallback, state);
		public IAsyncResult BeginSend(byte[] datagram, int bytes, AsyncCallback requestCallback, object state) =>
			_client.BeginSend(datagram, bytes, requestCallback, state);
		public IAsyncResult BeginSend(byte[] datagram, int bytes, IPEndPoint endPoint, AsyncCallback requestCallback, object state) =>
			_client.BeginSend(datagram, bytes, endPoint, requestCallback, state);
		public IAsyncResult BeginSend(byte[] datagram, int bytes, string hostname, int port, AsyncCallback requestCallback, object state) =>
			_client.BeginSend(datagram, bytes, hostname, port, requestCallback, state);
		public void Close() => _client.Close();
		/// <summary>
		/// Connecting fixes a default remote host, so the Send overloads without an endpoint go
		/// there. After that, the UdpClient rejects endpoint overloads aimed at a different host.
		/// </summary>
		public void Connect(IPEndPoint endPoint) => _client.Connect(endPoint);
		public void Connect(string hostname, int port) => _client.Connect(hostname, port);
		public void Connect(IPAddress addr, int port) => _client.Connect(addr, port);
		public void DropMulticastGroup(IPAddress multicastAddr) => _client.DropMulticastGroup(multicastAddr);
		public void DropMulticastGroup(IPAddress multicastAddr, int ifindex) => _client.DropMulticastGroup(multicastAddr, ifindex);
		/// <summary>
		/// remoteEP is overwritten with the sender of the datagram that completed the receive.
		/// </summary>
		public byte[] EndReceive(IAsyncResult asyncResult, ref IPEndPoint remoteEP) => _client.EndReceive(asyncResult, ref remoteEP);
		public int EndSend(IAsyncResult asyncResult) => _client.EndSend(asyncResult);
		public void JoinMulticastGroup(IPAddress multicastAddr) => _client.JoinMulticastGroup(multicastAddr);
		public void JoinMulticastGroup(IPAddress multicastAddr, IPAddress localAddress) => _client.JoinMulticastGroup(multicastAddr, localAddress);
		public void JoinMulticastGroup(IPAddress multicastAddr, int timeToLive) => _client.JoinMulticastGroup(multicastAddr, timeToLive);
		public void JoinMulticastGroup(int ifindex, IPAddress multicastAddr) => _client.JoinMulticastGroup(ifindex, multicastAddr);
		/// <summary>
		/// Blocks until a datagram arrives, then fills remoteEP with its sender.
		/// </summary>
		public byte[] Receive(ref IPEndPoint remoteEP) => _client.Receive(ref remoteEP);

		public Task<UdpReceiveResult> ReceiveAsync() => _client.ReceiveAsync();
		/// <summary>
		/// Returns the number of bytes sent. bytes counts from the start of dgram: with a 64-byte
		/// array and bytes set to 10, only the first 10 bytes are sent.
		/// </summary>
		public int Send(byte[] dgram, int bytes) => _client.Send(dgram, bytes);
		public int Send(byte[] dgram, int bytes, IPEndPoint endPoint) => _client.Send(dgram, bytes, endPoint);
		public int Send(byte[] dgram, int bytes, string hostname, int port) => _client.Send(dgram, bytes, hostname, port);
		public Task<int> SendAsync(byte[] datagram, int bytes) => _client.SendAsync(datagram, bytes);
		public Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint) => _client.SendAsync(datagram, bytes, endPoint);
		public Task<int> SendAsync(byte[] datagram, int bytes, string hostname, int port) => _client.SendAsync(datagram, bytes, hostname, port);
		public void Dispose() => Dispose(true);

		/// <summary>
		/// A repeated call finds _client null and returns at once. The cached socket wrapper is
		/// dropped so it is not handed out after the UdpClient is disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					_client.Dispose();
					_client = null;
					_clientSocket = null;
				}
			}
		}

		/// <summary>
		/// In IPv6 mode, DualMode lets the one socket exchange datagrams with IPv4 peers through
		/// IPv4-mapped addresses; otherwise the default UdpClient constructor is used.
		/// </summary>
		public FxUdpClientWrapper(bool isIPv6Node)
		{
			if (isIPv6Node)
			{
				_client = new UdpClient(AddressFamily.InterNetworkV6);
				_client.Client.DualMode = true;
			}
			else
			{
				_client = new UdpClient();
			}
		}

	}
}
