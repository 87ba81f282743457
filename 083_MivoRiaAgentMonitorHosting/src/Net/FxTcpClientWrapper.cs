/*
 * Adapts System.Net.Sockets.TcpClient to the ITcpClient interface by forwarding settings, connect
 * calls and Close directly to one TcpClient created in the constructor. The socket and network
 * stream are handed out as FxSocketWrapper and FxNetworkStreamWrapper objects. Each is built on
 * first request and cached, so later calls return the same wrapper. Setting Client takes a wrapper
 * back, unwraps it through ISocketImpl and installs the inner socket. Dispose releases the
 * TcpClient and drops both cached wrappers, and a null _client is what marks the object disposed.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
   /// <summary>
   /// A compatibility wrapper for <see cref="System.Net.Sockets.TcpClient"/> that allows
   /// the code to use the <see cref="ITcpClient"/> interface rather than a type defined
   /// in one specific .NET Framework version.
   /// </summary>
   internal class FxTcpClientWrapper : ITcpClient
   {
      /// <summary>
      /// The wrapped client, set by the constructor and nulled only by Dispose.
      /// </summary>
      private System.Net.Sockets.TcpClient _client;
      /// <summary>
      /// Caches of the wrappers around the client's socket and stream, kept so that repeated
      /// property reads or GetStream calls return the same objects.
      /// </summary>
      private ISocket _clientSocket;
      private INetworkStream _clientStream;

      private bool IsDisposed { get { return _client == null; } }

      #region ITcpClient implementation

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
            // The wrapper is built lazily from the client's current socket and then cached. While
            // the TcpClient has no socket this returns null, and the next read tries again.
            if (_clientSocket == null && _client.Client != null)
               _clientSocket = new FxSocketWrapper(_client.Client);

            return _clientSocket;
            }

         set
            {
            // Null is accepted and clears both the cached wrapper and the client's socket. Any
            // other value must expose its inner Socket through ISocketImpl, or ArgumentException
            // is thrown before anything changes.
            System.Net.Sockets.Socket implValue = null;
            if (value != null)
               {
               ISocketImpl valueImpl = value as ISocketImpl;
               if (valueImpl == null)
                  throw new ArgumentException("value object does not implement the internal ISocketImpl interface");

               implValue = valueImpl.Socket;
               }

            // The cache and the client are updated together, so the getter returns exactly the
            // wrapper that was assigned instead of building a new one.
            _clientSocket = value;
            _client.Client = implValue;

            return;
            }
         }

      public bool Connected
         {
         get
            {
            return _client.Connected;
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

      public System.Net.Sockets.LingerOption LingerState
         {
         get
            {
            return _client.LingerState;
            }

         set
            {
            _client.LingerState = value;
            }
         }

      public bool NoDelay
         {
         get
            {
            return _client.NoDelay;

            }

         set
            {
            _client.NoDelay = value;
            }
         }

      public int ReceiveBufferSize
         {
         get
            {
            return _client.ReceiveBufferSize;
            }

         set
            {
            _client.ReceiveBufferSize = value;
            }
         }

      public int ReceiveTimeout
         {
         get
            {
            return _client.ReceiveTimeout;
            }

         set
            {
            _client.ReceiveTimeout = value;
            }
         }

      public int SendBufferSize
         {
         get
            {
            return _client.SendBufferSize;
            }

         set
            {
            _client.SendBufferSize = value;
            }
         }

      public int SendTimeout
         {
         get
            {
            return _client.SendTimeout;
            }

         set
            {
            _client.SendTimeout = value;
            }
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

      public void Close()
         {
         _client.Close();
         return;
         }

      public void Connect(IPEndPoint remoteEP)
         {
         _client.Connect(remoteEP);
         return;
         }

      public void Connect(IPAddress[] ipAddresses, int port)
         {
         _client.Connect(ipAddresses, port);
         return;
         }

      public void Connect(string hostname, int port)
         {
         _client.Connect(hostname, port);
         return;
         }

      public void Connect(IPAddress address, int port)
         {
         _client.Connect(address, port);
         return;
         }

      public Task ConnectAsync(IPAddress address, int port)
         {
         return _client.ConnectAsync(address, port);
         }

      public Task ConnectAsync(string host, int port)
         {
         return _client.ConnectAsync(host, port);
         }

      public Task ConnectAsync(IPAddress[] addresses, int port)
         {
         return _client.ConnectAsync(addresses, port);
         }

      public void EndConnect(IAsyncResult asyncResult)
         {
         _client.EndConnect(asyncResult);
         return;
         }

      public INetworkStream GetStream()
         {
         // TcpClient.GetStream throws when the client is not connected, so the wrapper is created
         // only on the first call made after connecting. Later calls return that same wrapper.
         var clientStramImpl = _client.GetStream();
         if (clientStramImpl != null && _clientStream == null)
            {
            _clientStream = new FxNetworkStreamWrapper(clientStramImpl);
            }
         return _clientStream;
         }
      #endregion

      #region IDisposable methods

      protected virtual void Dispose(bool disposing)
         {
         if (!IsDisposed)
            {
            // With disposing true, the TcpClient is disposed, which also closes its socket and
            // stream, and then every field is nulled. After that IsDisposed is true and further
            // calls return early. A false argument does nothing.
            if (disposing)
               {
               ((IDisposable)_client).Dispose();
               _client = null;

               _clientSocket = null;
               _clientStream = null;
               }
            }

         return;
         }

      public void Dispose()
         {
         Dispose(true);
         }
      #endregion

      #region Constructors

      /// <summary>
      /// True for isIPv6Node gives an IPv6 client with DualMode set, so one socket can also reach
      /// IPv4 hosts through IPv4-mapped addresses. False gives the default IPv4 client.
      /// </summary>
      public FxTcpClientWrapper(bool isIPv6Node)
         {
         if (isIPv6Node)
            {
            _client = new System.Net.Sockets.TcpClient(System.Net.Sockets.AddressFamily.InterNetworkV6);
            _client.Client.DualMode = true;
            }
         else
            {
            _client = new System.Net.Sockets.TcpClient();
            }

         return;
         }
      #endregion
   }
}
