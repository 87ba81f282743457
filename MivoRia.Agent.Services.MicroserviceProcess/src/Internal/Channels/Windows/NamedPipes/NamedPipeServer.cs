/*
 * Receives whole messages over a local named pipe, with one server instance per client connection.
 * Start creates an inbound pipe server and waits asynchronously for a client. ClientConnected
 * first starts the next instance through the factory so another client can connect, then begins
 * reading. Each ReceivedData callback appends the bytes to MessageStream and reads again, until a
 * zero-length read shows the client has closed its end; the collected bytes then go to
 * DataReceiverFn and the instance disposes itself. Failures dispose the instance and are reported
 * through virtual handlers rather than thrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO.Pipes;
using System.IO;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes
{
    internal class NamedPipeServer : ITransportServer, IDisposable
    {
        /// <summary>
        /// Collects every byte read from one connection. A message ends only when the client
        /// closes, so its size is bounded by memory, not by the read buffer.
        /// </summary>
        protected MemoryStream MessageStream { get; private set; } = new MemoryStream();
        protected ITransportServerFactory Factory { get; }
        protected INamedPipeMessageChannelPolicy ChannelPolicy { get; }
        /// <summary>
        /// Passed to every instance started after a connection, so canceling it stops the chain of
        /// new servers.
        /// </summary>
        protected CancellationToken CancellationToken { get; private set; }
        protected Action<byte[]> DataReceiverFn { get; private set; }
        protected string PipeName { get; private set; }
        protected NamedPipeServerStream Server { get; private set; }
        private bool _IsDisposed { get; set; }

        public NamedPipeServer(ITransportServerFactory factory, INamedPipeMessageChannelPolicy channelPolicy)
        {
            Factory = factory;
            ChannelPolicy = channelPolicy;
        }

        /// <summary>
        /// Returns once the asynchronous wait has begun. Connecting, reading and delivery all
        /// happen later, on callback threads.
        /// </summary>
        public virtual void Start(string pipeName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            if (null == pipeName)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (String.IsNullOrWhiteSpace(pipeName))
            {
                throw new ArgumentException("cannot be empty or all-whitespace string", nameof(pipeName));
            }

            if (dataReceiverFn == null)
            {
                throw new ArgumentNullException(nameof(dataReceiverFn));
            }

            try
            {
                PipeName = pipeName;
                DataReceiverFn = dataReceiverFn;
                CancellationToken = cancellationToken;
                CancellationToken.ThrowIfCancellationRequested();

                // Allowing the maximum number of instances lets several servers share the pipe
                // name, which the restart in ClientConnected needs. Byte mode carries no message
                // boundaries, which is why a message is framed by reading until the client closes.
                Server = new NamedPipeServerStream(
                                                    pipeName: pipeName,
                                                    direction: PipeDirection.In,
                                                    maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
                                                    transmissionMode: PipeTransmissionMode.Byte,
                                                    options: PipeOptions.WriteThrough | PipeOptions.Asynchronous);

                Server.BeginWaitForConnection(callback: ClientConnected, state: null);
            }
            catch (OperationCanceledException canceledEx)
            {
                // Expected when the container is stopping.
                Dispose();
                HandleCanceledException(pipeName, "Canceled during pipe server begin connection", canceledEx);
            }
        }

        /// <summary>
        /// Calls after the first do nothing. Clearing the fields drops the references to the
        /// stream, the pipe and the receiver.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    MessageStream?.Dispose();
                    Server?.Dispose();
                    DataReceiverFn = null;
                    MessageStream = null;
                    Server = null;
                }

                _IsDisposed = true;
            }
        }

        public virtual void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }

        /// <summary>
        /// Each read gets a new buffer, passed as the async state, so ReceivedData copies from the
        /// exact buffer that read filled.
        /// </summary>
        protected void BeginRead()
        {
            var buffer = new byte[this.ChannelPolicy.MaxPipeReadBufferSize];
            Server.BeginRead(buffer, offset: 0, count: buffer.Length, callback: this.ReceivedData, state: buffer);
        }

        /// <summary>
        /// Starts the next server before finishing this connection so the pipe name keeps a
        /// listener. Because this comes before EndWaitForConnection, a replacement is started even
        /// if this connection then fails.
        /// </summary>
        protected void ClientConnected(IAsyncResult result)
        {
            if (_IsDisposed)
            {
                // This is called on a background thread after the pipe server
                // has been disposed and there is nothing to work with. This is
                // expected when the container is shutting down.
                HandleDisposedException(PipeName, "This object disposed before pipe server connect completion", null);
                return;
            }

            if (!CancellationToken.IsCancellationRequested) StartNewServer(PipeName, DataReceiverFn, CancellationToken);

            try
            {
                Server.EndWaitForConnection(result);
                CancellationToken.ThrowIfCancellationRequested();
                BeginRead();
            }
            catch (OperationCanceledException canceledEx)
            {
                Dispose();
                HandleCanceledException(PipeName, "Canceled during pipe server connect completion and begin read", canceledEx);
            }
            catch (ObjectDisposedException objDispEx)
            {
                Dispose();
                HandleDisposedException(PipeName, "Disposed during pipe server connect completion and begin read", objDispEx);
            }
            catch (Exception unknownEx)
            {
                Dispose();
                HandleUnknownException(PipeName, "Failed during pipe server connect completion and begin read", unknownEx);
            }
        }

        /// <summary>
        /// Example with the default 81920-byte buffer and a 200000-byte message: if each read fills
        /// the buffer, three reads return data (81920, 81920 and 36160 bytes), and then a read of
        /// zero delivers all 200000 bytes at once.
        /// </summary>
        protected void ReceivedData(IAsyncResult result)
        {
            try
            {
                int count = Server.EndRead(result);
                CancellationToken.ThrowIfCancellationRequested();

                if (count > 0)
                {
                    var buffer = (byte[])result.AsyncState;
                    MessageStream.Write(buffer, offset: 0, count: count);
                    BeginRead();
                }
                else
                {
                    // ToArray copies the collected bytes, so the receiver gets its own array
                    // before Dispose releases MessageStream.
                    SafeCallDataReceiverHandler(MessageStream.ToArray());
                    this.Dispose();
                }
            }
            catch (OperationCanceledException canceledEx)
            {
                Dispose();
                HandleCanceledException(PipeName, "Canceled during pipe reading", canceledEx);
            }
            catch (ObjectDisposedException objDispEx)
            {
                Dispose();
                HandleDisposedException(PipeName, "Disposed during pipe reading", objDispEx);
            }
            catch (Exception unknownEx)
            {
                Dispose();
                HandleUnknownException(PipeName, "Failed during pipe reading", unknownEx);
            }
        }

        /// <summary>
        /// Exceptions from the receiver are reported and not rethrown, so ReceivedData goes on to
        /// dispose this instance normally.
        /// </summary>
        protected void SafeCallDataReceiverHandler(byte[] messageData)
        {
            try
            {
                DataReceiverFn(messageData);
            }
            catch (Exception unknownEx)
            {
                HandleUnknownException(PipeName, "data receiver threw unexpected exception", unknownEx);
            }
        }

        /// <summary>
        /// Only ObjectDisposedException is handled here. If the token is canceled, the new
        /// instance's Start handles that itself.
        /// </summary>
        protected void StartNewServer(string pipeName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            try
            {
                Factory.Create().Start(pipeName, dataReceiverFn, cancellationToken);
            }
            catch (ObjectDisposedException ex)
            {
                // This should not generally occur given how receiver lifetime is managed within the channel.
                HandleDisposedException(pipeName, "Container likely disposed", ex);
            }
        }

        /// <summary>
        /// The base handlers are empty; derived classes can override them to log.
        /// </summary>
        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx) { }
        protected virtual void HandleDisposedException(string pipeName, string message, ObjectDisposedException objDispEx) { }
        protected virtual void HandleUnknownException(string pipeName, string message, Exception unknownEx) { }
    }
}
