/*
 * Plain TCP client that implements the PortClientBase hooks on top of an ITcpClient created by the
 * socket services provider. Connect opens the connection, then calls the virtual GetDataStream and
 * keeps the stream it returns in _dataStream. Send, Receive and DataAvailable throw
 * NotSupportedException until Connect has stored a stream. A subclass can override GetDataStream
 * to wrap the raw stream, and the rest of the class then works on that wrapped stream. The
 * asynchronous stream calls are made blocking with Wait.
 */
using System;
using System.Net;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    internal class PortTcpClient : PortClientBase
    {
        private ITcpClient _client;
        private IStream _dataStream;

        public PortTcpClient(ISocketServicesProvider socketServicesProvider)
        {
            _client = socketServicesProvider.CreateTcpClient();
        }

        protected override void SetTimeouts(PortMonitorTestSessionPolicy sessionPolicy)
        {
            // The policy timeout is cast to int for the client's timeout properties. The read
            // buffer size is applied in the same step.
            _client.SendTimeout = (int)sessionPolicy.SendAndReceiveTimeout;
            _client.ReceiveBufferSize = sessionPolicy.ReadBufferSize;
            _client.ReceiveTimeout = (int)sessionPolicy.SendAndReceiveTimeout;
        }

        protected override ClientConnectResult Connect(string hostName, IPEndPoint endpoint, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {   
            // The connect call itself cannot be cancelled, so the token is checked only after it
            // returns and before the stream is set up.
            _client.Connect(endpoint);
            cancellationToken.ThrowIfCancellationRequested();
            var r = GetDataStream(_client, hostName, sessionPolicy, cancellationToken);
            // This may be null when a subclass reports a failure, which leaves the client unusable
            // for Send and Receive.
            _dataStream = r.Item2;
            return r.Item1;
        }

        protected override ClientSendResult Send(byte[] data, CancellationToken cancellationToken)
        {
            if (_dataStream == null)
            {
                throw new NotSupportedException("Data stream was not initialized. Call Connect before sending.");
            }
            
            // The write and the flush are each awaited with the token, so a cancellation surfaces
            // as an exception here. On success the full input length is reported as sent.
            _dataStream.WriteAsync(data, 0, data.Length, cancellationToken).Wait(cancellationToken);
            _dataStream.FlushAsync(cancellationToken).Wait(cancellationToken);
                        
            return ClientSendResult.Create().With(data.Length, null);
        }

        protected override Tuple<int, byte[]> Receive(byte[] buffer, CancellationToken cancellationToken)
        {            
            if (_dataStream == null)
            {
                throw new NotSupportedException("Data stream was not initialized. Call Connect before receiving.");
            }

            // The caller's buffer is returned untrimmed; only the first task.Result bytes are
            // valid.
            var task = _dataStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
            task.Wait(cancellationToken);
            return Tuple.Create(task.Result, buffer);
        }

        protected override bool DataAvailable()
        {
            if (_dataStream == null)
            {
                throw new NotSupportedException("Data stream was not initialized. Call Connect before checking if client has available data.");
            }

            // This counts bytes waiting on the underlying client, not data already decoded by a
            // wrapping stream such as the SSL one.
            return _client.Available > 0;
        }

        /// <summary>
        /// By default the raw network stream is used and the connect result carries no message or
        /// timing.
        /// </summary>
        protected virtual Tuple<ClientConnectResult, IStream> GetDataStream(ITcpClient client, string hostName, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
            => Tuple.Create(ClientConnectResult.Create(), (IStream)client.GetStream());

        public override void Dispose()
        {
            // Both references are cleared after disposal, so a second Dispose call does nothing.
            _client?.Dispose();
            _dataStream?.Dispose();
            _client = null;
            _dataStream = null;
        }
    }
}
