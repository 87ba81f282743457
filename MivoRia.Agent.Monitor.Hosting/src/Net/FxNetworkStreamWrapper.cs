/*
 * Exposes a NetworkStream through INetworkStream, reusing FxStreamWrapper's forwarding members and
 * adding DataAvailable and a timed Close.
 */
using System.Net.Sockets;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
	internal class FxNetworkStreamWrapper : FxStreamWrapper, INetworkStream
	{
		private NetworkStream NetStream
		{
			get { return (NetworkStream) Stream; }
		}

		#region INetworkStream impl

		public bool DataAvailable
		{
			get { return NetStream.DataAvailable; }
		}
		public void Close(int timeout) => NetStream.Close(timeout);
		#endregion
		/// <summary>
		/// Passing the stream to the base constructor leaves it unowned, so disposing this wrapper
		/// never disposes the NetworkStream.
		/// </summary>
		public FxNetworkStreamWrapper(NetworkStream stream) : base(stream)
		{
		}

	}
}
