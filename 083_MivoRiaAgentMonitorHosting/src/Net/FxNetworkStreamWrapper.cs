/*
 * Extends the general stream wrapper with the members only a NetworkStream has, reaching them by
 * casting the base Stream back to the NetworkStream given to the constructor.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Net.Sockets;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    class FxNetworkStreamWrapper : FxStreamWrapper, INetworkStream
    {
        #region Properties

        private NetworkStream NetStream { get { return (NetworkStream)Stream; } }

        public bool DataAvailable { get { return NetStream.DataAvailable; } }

        #endregion
        /// <summary>
        /// Waits up to timeout milliseconds for pending data to be sent, then closes.
        /// </summary>
        public void Close(int timeout)
        {
            NetStream.Close(timeout);
        }

        #region Constructors
        public FxNetworkStreamWrapper(NetworkStream stream)
            : base(stream)
        { }
        #endregion
    }
}
