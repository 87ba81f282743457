/*
 * Wraps a raw Socket so its send and receive timeouts are reachable through ISocket. The explicit
 * ISocketImpl member hands the same Socket back to the client wrappers that reassign it.
 */
using System.Net.Sockets;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	internal class FxSocketWrapper : ISocket, ISocketImpl
	{
		private Socket _socket;

		/// <summary>
		/// The explicit implementation keeps the raw Socket off the public ISocket surface; the
		/// Client setters of the TCP and UDP wrappers read it here.
		/// </summary>
		Socket ISocketImpl.Socket
		{
			get { return _socket; }
		}

		#region ISocket impl
		public int ReceiveTimeout
		{
			get { return _socket.ReceiveTimeout; }
			set { _socket.ReceiveTimeout = value; }
		}

		public int SendTimeout
		{
			get { return _socket.SendTimeout; }
			set { _socket.SendTimeout = value; }
		}
		#endregion

		public FxSocketWrapper(Socket socket)
		{
			_socket = socket;

		}
		
	}
}
