/*
 * Holds a framework Socket behind ISocket, forwarding its timeouts and exposing the raw socket
 * only through ISocketImpl.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Net.Sockets;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    class FxSocketWrapper : ISocket, ISocketImpl
    {
        private Socket _socket;
        /// <summary>
        /// This is an explicit implementation, so the raw Socket can only be reached by casting to
        /// ISocketImpl.
        /// </summary>
        Socket ISocketImpl.Socket { get { return _socket; } }
        public int ReceiveTimeout { get { return _socket.ReceiveTimeout; } set { _socket.ReceiveTimeout = value; } }
        public int SendTimeout { get { return _socket.SendTimeout; } set { _socket.SendTimeout = value; } }
        #region Constructors
        public FxSocketWrapper(Socket socket)
        {
            _socket = socket;
        }
        #endregion
    }
}
