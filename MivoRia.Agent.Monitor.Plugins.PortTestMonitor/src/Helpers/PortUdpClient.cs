/*
 * UDP version of the port client, built on a raw datagram Socket. Connect only fixes the default
 * remote endpoint, so it always returns an empty connect result with no handshake or timing. Send
 * and Receive ignore the cancellation token and block until the socket timeouts set by SetTimeouts
 * expire. Receive trims the result to the bytes actually received, and Dispose releases the
 * socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System.Linq;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    internal class PortUdpClient : PortClientBase
    {        
        private Socket _client;

        public PortUdpClient(ISocketServicesProvider socketServicesProvider)
        {
            _client = new Socket(SocketType.Dgram, ProtocolType.Udp);
        }

        protected override void SetTimeouts(PortMonitorTestSessionPolicy sessionPolicy)
        {
            _client.SendTimeout = (int)sessionPolicy.SendAndReceiveTimeout;
            _client.ReceiveTimeout = (int)sessionPolicy.SendAndReceiveTimeout;
        }
               
        protected override ClientConnectResult Connect(string hostName, IPEndPoint endpoint, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            // For a datagram socket this sets the default destination and source filter; no
            // packets are exchanged.
            _client.Connect(endpoint);
            return ClientConnectResult.Create();
        }

        protected override ClientSendResult Send(byte[] data, CancellationToken cancellationToken)
        {
            // The whole array goes out as one datagram, and its length is reported as the number
            // of bytes sent.
            _client.Send(data, SocketFlags.None);
            return ClientSendResult.Create().With(data.Length, null);
        }

        protected override Tuple<int, byte[]> Receive(byte[] buffer, CancellationToken cancellationToken)
        {
            var resultCount = _client.Receive(buffer);
            // The copy holds only the received bytes; for example, a 1024-byte buffer that
            // receives 12 bytes yields a 12-byte array with count 12.
            var result = buffer.Take(resultCount).ToArray();
            return Tuple.Create(result.Length, result);
        }

        protected override bool DataAvailable() 
        {
            return _client.Available > 0;
        }

        public override void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
