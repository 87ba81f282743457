/*
 * Adapts a TcpClient to ITcpClient and chooses at construction between a dual-mode IPv6 client and
 * a default-constructed one. The socket and network stream are wrapped lazily and cached in fields
 * the first time Client or GetStream is read, so repeated reads return the same wrapper objects.
 * Dispose disposes the TcpClient and clears all three fields; a null _client marks the wrapper
 * disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	internal class FxTcpClientWrapper : ITcpClient
	{
		private TcpClient _client;
		private ISocket _clientSocket;
		private INetworkStream _clientStream;

		private bool IsDisposed
		{
			get { return _client == null; }
		}
		public int Available
		{
			get { return _client.Available; }
		}

		/// <summary>
		/// Wraps the TcpClient's socket on first read and caches the wrapper. If the TcpClient
		/// holds no socket, the getter returns null without caching.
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

			// Accepts only a value that implements ISocketImpl, such as FxSocketWrapper, because
			// TcpClient needs the raw Socket; any other ISocket throws ArgumentException. Null
			// clears both the cached wrapper and the TcpClient's socket.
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

		public bool Connected
		{
			get { return _client.Connected; }
		}

		public bool ExclusiveAddressUse
		{
			get { return _client.ExclusiveAddressUse; }
			set { _client.ExclusiveAddressUse = value; }
		}

		public LingerOption LingerState
		{
			get { return _client.LingerState; }
			set { _client.LingerState = value; }
		}

		public bool NoDelay
		{
			get { return _client.NoDelay; }
			set { _client.NoDelay = value; }
		}

		public int ReceiveBufferSize
		{
			get { return _client.ReceiveBufferSize; }
			set { _client.ReceiveBufferSize = value; }
		}

		public int ReceiveTimeout
		{
			get { return _client.ReceiveTimeout; }
			set { _client.ReceiveTimeout = value; }
		}

		public int SendBufferSize
		{
			get { return _client.SendBufferSize; }
			set { _client.SendBufferSize = value; }
		}

		public int SendTimeout
		{
			get { return _client.SendTimeout; }
			set { _client.SendTimeout = value; }
		}
		public IAsyncResult BeginConnect(IPAddress address, int port, AsyncCallback requestCallback, object state)
		{
			return _client.BeginConnect(address, port, requestCallback, state);
		}

		public IAsyncResult BeginConnect(string host, int port, AsyncCallback requestCallback, object state)
		{
			return _client.BeginConnect(host, port, requestCallback, state);
		}

		public IAsyncResult BeginConnect(IPAddress[] addresses, int port, AsyncCallback requestCallback, object state)
		{
			return _client.BeginConnect(addresses, port, requestCallback, state);
		}
		public void Close() => _client.Close();
		public void Connect(IPEndPoint remoteEP) => _client.Connect(remoteEP);
		public void Connect(IPAddress[] ipAddresses, int port) => _client.Connect(ipAddresses, port);
		public void Connect(string hostname, int port) => _client.Connect(hostname, port);

		public void Connect(IPAddress address, int port) => _client.Connect(address, port);

		public Task ConnectAsync(IPAddress address, int port) => _client.ConnectAsync(address, port);

		public Task ConnectAsync(string host, int port) => _client.ConnectAsync(host, port);

		public Task ConnectAsync(IPAddress[] addresses, int port) => _client.ConnectAsync(addresses, port);
		public void EndConnect(IAsyncResult asyncResult) => _client.EndConnect(asyncResult);

		/// <summary>
		/// TcpClient.GetStream throws when the client is not connected. Otherwise the first stream
		/// is wrapped and cached, and later calls return that same wrapper.
		/// </summary>
		public INetworkStream GetStream()
		{
			NetworkStream clientStream = _client.GetStream();
			// The stream wrapper does not own the NetworkStream, so it stays with the TcpClient
			// and is released when the TcpClient is disposed.
			if (clientStream != null && _clientStream == null)
				_clientStream = new FxNetworkStreamWrapper(clientStream);

			return _clientStream;
		}

		/// <summary>
		/// Later calls see _client null and return at once. Clearing the cached wrappers stops them
		/// from being handed out after the TcpClient is gone.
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
					_clientStream = null;
				}
			}
		}

		public void Dispose() => Dispose(true);

		/// <summary>
		/// With isIPv6Node true, the socket is created for IPv6, and DualMode lets it also reach
		/// IPv4 peers through IPv4-mapped addresses.
		/// </summary>
		public FxTcpClientWrapper(bool isIPv6Node)
		{
			if (isIPv6Node)
			{
				_client = new TcpClient(AddressFamily.InterNetworkV6);
				_client.Client.DualMode = true;
			}
			else
			{
				_client = new TcpClient();
			}
		}
	}
}
