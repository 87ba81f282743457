/*
 * Takes one terminator-ended message per client from an inbound named pipe and passes its bytes to
 * a callback. Start opens a pipe instance and waits for a client. When a client connects,
 * ClientConnected first has the factory start a fresh server on the same pipe name, so the next
 * client can connect, and then begins reading. ReceivedData adds each chunk to MessageStream until
 * a chunk ends with the terminator bytes, hands over the whole buffer and disposes this instance.
 * Cancellation, failure or an empty read also disposes the instance and calls an overridable hook,
 * and each hook does nothing here.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal class NamedPipeServer : INamedPipeServer, IDisposable
    {
        /// <summary>
        /// Static, so every server in the process shares it; the first server built sets it from
        /// its own policy's encoding and terminator.
        /// </summary>
        private static byte[] MessageTerminatorBytes { get; set; }

        public NamedPipeServer(INamedPipeServerFactory factory, INamedPipeMessageChannelPolicy policy)
        {
            Factory = factory;
            Policy = policy;

            // The null check means later servers reuse the bytes already computed.
            if (MessageTerminatorBytes == null)
            {
                MessageTerminatorBytes = System.Text.Encoding.GetEncoding(Policy.MessageEncoding).GetBytes(Policy.MessageTerminator);
            }
        }

        // if this server has been disposed
        private bool _IsDisposed =>
            MessageStream == null && Server == null;

        protected CancellationToken CancellationToken { get; private set; }

        protected Action<byte[]> DataReceiverFn { get; private set; }
        protected INamedPipeServerFactory Factory { get; }

        // accumulates external messages coming in, and gets converted into individual messages for transfer to channel receiver(s)
        protected MemoryStream MessageStream { get; private set; } = new MemoryStream();

        // holds the name of the pipe opened on this server, for cleanup exception handling purposes
        protected string PipeName { get; private set; }

        protected INamedPipeMessageChannelPolicy Policy { get; }

        // holds the pipe server (if one exists), for cleanup
        protected NamedPipeServerStream Server { get; private set; }

        /// <summary>
        /// Each call opens a new pipe instance for one client; up to the system maximum may wait on
        /// one name at once.
        /// </summary>
        public virtual void Start(string pipeName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            if (pipeName == null)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (string.IsNullOrWhiteSpace(pipeName))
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
                // In only, byte mode and asynchronous, so the Begin/End calls below run on
                // callbacks instead of blocking Start.
                Server = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                                                            PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                Server.BeginWaitForConnection(ClientConnected, null);
            }
            catch (OperationCanceledException canceledEx)
            {
                Dispose();
                // Cancellation before the wait begins leaves no pipe open, and no further server
                // is started.
                HandleCanceledException(pipeName, "Canceled during pipe server begin connection", canceledEx);
            }
        }

        /// <summary>
        /// Setting both streams to null is what _IsDisposed tests, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    MessageStream?.Dispose();
                    Server?.Dispose();

                    MessageStream = null;
                    Server = null;
                }
            }
        }

        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Each read gets a fresh buffer of the policy's size, passed as the async state so that
        /// ReceivedData can get it back.
        /// </summary>
        protected void BeginRead()
        {
            var data = new byte[Policy.MaxPipeReadBufferSize];
            Server.BeginRead(data, 0, data.Length, ReceivedData, data);
        }

        protected void ClientConnected(IAsyncResult result)
        {
            // A connection callback can arrive after Dispose; it is reported and nothing else is
            // touched.
            if (_IsDisposed)
            {
                HandleDisposedException(PipeName, "This object disposed before pipe server connect completion", null);
                return;
            }

            // if another server hasn't been restarted by a cancellation
            if (!CancellationToken.IsCancellationRequested) { StartNewServer(); }

            try
            {
                // end this connection
                Server.EndWaitForConnection(result);
                // The replacement server is already running, so cancelling here only ends this
                // instance.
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

        protected void ReceivedData(IAsyncResult result)
        {
            try
            {
                // Zero bytes means the client closed the pipe before a terminator arrived.
                Int32 dataSize = Server.EndRead(result);
                CancellationToken.ThrowIfCancellationRequested();

                if (dataSize > 0)
                {
                    byte[] data = (byte[])result.AsyncState;
                    MessageStream.Write(data, 0, dataSize);
                    int termBufferSize = MessageTerminatorBytes.Length;
                    // Only the tail of the current chunk is checked. For example, with a 2-byte
                    // terminator and a 10-byte read, endIdx is 8 and bytes 8 and 9 are compared.
                    // With a 1-byte read, endIdx is -1, so reading continues.
                    int endIdx = dataSize - termBufferSize;
                    bool continueReading = endIdx < 0;

                    if (!continueReading)
                    {
                        // The bytes handed over are the whole accumulated stream, including the
                        // terminator itself.
                        continueReading = !new ArraySegment<byte>(data, endIdx, termBufferSize).SequenceEqual(MessageTerminatorBytes);
                        if (!continueReading)
                        {
                            // call the data processor and hand off the stream data
                            SafeCallDataReceiverHandler(MessageStream.ToArray());

                            // once full message received, this object is done forever
                            Dispose();
                        }
                    }

                    // Reading goes on while the terminator has not been seen, so the message keeps
                    // growing in MessageStream.
                    if (continueReading) BeginRead();
                }
                else
                {
                    // The partial message in MessageStream is dropped along with the stream.
                    Dispose();
                    HandleNoDataReceived(PipeName, $"no data read from pipe, terminating server");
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
        /// Exceptions from the receiver go to the hook instead of escaping, so ReceivedData still
        /// disposes this instance afterwards.
        /// </summary>
        protected void SafeCallDataReceiverHandler(byte[] messageData)
        {
            try
            {
                DataReceiverFn(messageData);
            }
            catch (Exception e)
            {
                HandleUnknownException(PipeName, "data receiver threw unexpected exception", e);
            }
        }

        // reusable flow for server restarts
        protected void StartNewServer()
        {
            try
            {
                // The new server shares this one's pipe name, receiver and cancellation token, so
                // every server started in this way stops together.
                Factory.Create().Start(PipeName, DataReceiverFn, CancellationToken);
            }
            // this will occur during container shutdown, occuring when a disposed container is used to create a new container
            catch (ObjectDisposedException objDispEx)
            {
                HandleDisposedException(PipeName, "Container likely disposed", objDispEx);
            }
        }

        /// <summary>
        /// These four hooks are empty; a subclass overrides them to log or react, and each one is
        /// called after the instance is disposed or while it is being disposed.
        /// </summary>
        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx) { }

        protected virtual void HandleDisposedException(string pipeName, string message, ObjectDisposedException objDispEx) { }

        protected virtual void HandleNoDataReceived(string pipeName, string message) { }

        protected virtual void HandleUnknownException(string pipeName, string message, Exception unknownEx) { }
    }
}
