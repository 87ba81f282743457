/*
 * Sends one serialized message over a local named pipe. SendMessage validates its arguments,
 * ConnectPipe opens an outbound client stream and waits for the server, and SafeWriteMessage
 * starts an asynchronous write. Its callback, WriteDone, completes the write, waits for the pipe
 * to drain and disposes the client. Connect and write failures are not thrown; each one disposes
 * the object and is reported through the virtual Handle methods. After disposal, SendMessage
 * throws ObjectDisposedException, so an instance carries a single message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Pipes;
using System.IO;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes
{
    internal class NamedPipeClient : ITransportClient, IDisposable
    {
        /// <summary>
        /// The dot names the local machine as the pipe server.
        /// </summary>
        private const string LocalMachine = ".";

        protected NamedPipeClientStream Client { get; private set; }
        protected string PipeName { get; private set; }
        protected INamedPipeMessageChannelPolicy Policy { get; }
        private bool _IsDisposed { get; set; }

        public NamedPipeClient(INamedPipeMessageChannelPolicy policy)
        {
            Policy = policy;
        }

        /// <summary>
        /// Returns once the write has started, not when it completes. Only argument errors and use
        /// after disposal reach the caller as exceptions.
        /// </summary>
        public void SendMessage(string pipeName, IReadOnlyList<byte> messageBytes, CancellationToken cancellationToken)
        {
            if (_IsDisposed)
                throw new ObjectDisposedException(nameof(NamedPipeClient), "client for pipe name '" + pipeName + "' already disposed");

            if (null == pipeName)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (String.IsNullOrWhiteSpace(pipeName))
            {
                throw new ArgumentException("cannot be empty or all-whitespace string", nameof(pipeName));
            }

            if (messageBytes == null)
            {
                throw new ArgumentNullException(nameof(messageBytes));
            }

            if (messageBytes.Count == 0)
            {
                throw new ArgumentException("cannot be zero-length array", nameof(messageBytes));
            }

            // A failed connect returns false, so nothing is written and the caller sees no
            // exception.
            if (ConnectPipe(pipeName, cancellationToken))
                SafeWriteMessage(messageBytes.ToArray(), cancellationToken);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    Client?.Dispose();
                    Client = null;
                }

                _IsDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }

        /// <summary>
        /// PipeName is stored before connecting so that handlers called later, from the write
        /// callback, can name the pipe.
        /// </summary>
        protected bool ConnectPipe(string pipeName, CancellationToken cancellationToken)
        {
            bool result = false;

            try
            {
                PipeName = pipeName;
                cancellationToken.ThrowIfCancellationRequested();

                // The stream is opened for output only, with asynchronous I/O, to match the
                // callback-based write in SafeWriteMessage.
                Client = new NamedPipeClientStream(
                                            serverName: LocalMachine,
                                            pipeName: pipeName,
                                            direction: PipeDirection.Out,
                                            options: PipeOptions.WriteThrough | PipeOptions.Asynchronous);

                // Blocks the calling thread until the server accepts the connection or the token
                // is canceled. A connect failure arrives wrapped in an AggregateException by Wait
                // and is caught by the general handler below.
                Client.ConnectAsync(cancellationToken).Wait(cancellationToken);
                result = true;
            }
            catch (OperationCanceledException canceledEx)
            {
                // Clean-up and set status.
                this.Dispose();
                HandleCanceledException(pipeName, "Canceled during pipe connect", canceledEx);
            }
            catch (Exception unknownEx)
            {
                // Clean-up and set status.
                this.Dispose();
                HandleUnknownException(pipeName, "Error during pipe connect", unknownEx);
            }

            return result;
        }

        /// <summary>
        /// Starts the write and returns. The client is disposed here only if starting the write
        /// fails; otherwise WriteDone disposes it.
        /// </summary>
        protected void SafeWriteMessage(byte[] messageBytes, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                Client.BeginWrite(messageBytes, 0, messageBytes.Length, new AsyncCallback(WriteDone), null);
            }
            catch (OperationCanceledException canceledEx)
            {
                // Clean-up and set status.
                Dispose();
                HandleCanceledException(PipeName, "Canceled during message sending", canceledEx);
            }
            catch (IOException ioEx)
            {
                // Clean-up and set status.
                Dispose();
                HandleBrokenPipeException(PipeName, "Remote pipe listener disconnected before data written", ioEx);
            }
            catch (Exception unknownEx)
            {
                // Clean-up and set status.
                Dispose();
                HandleUnknownException(PipeName, "Error during message sending", unknownEx);
            }
        }

        /// <summary>
        /// Runs on a callback thread when the write finishes. The finally block disposes the stream
        /// whether or not the write and drain succeeded, and closing the client end is what lets
        /// NamedPipeServer's read loop see a zero-length read and end the message.
        /// </summary>
        protected void WriteDone(IAsyncResult result)
        {
            try
            {
                Client.EndWrite(result);

                // Ensure written data is delivered. This runs in the write callback
                // so that it doesn't block the thread that started the write.
                Client.WaitForPipeDrain();
            }
            catch (IOException ioEx)
            {
                // Set status and log. Note the exception is expected and
                // will not be rethrown.
                HandleBrokenPipeException(PipeName, "Remote pipe listener disconnected during asynchronous message sending", ioEx);
            }
            catch (Exception unknownEx)
            {
                HandleUnknownException(PipeName, "Error during message sending completion", unknownEx);
            }
            finally
            {
                // Clean-up.
                Dispose();
            }
        }

        /// <summary>
        /// The base handlers are empty, so failures are absorbed without a trace unless a derived
        /// class overrides them.
        /// </summary>
        protected virtual void HandleBrokenPipeException(string pipeName, string message, System.IO.IOException ioEx) { }
        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx) { }
        protected virtual void HandleUnknownException(string pipeName, string message, Exception unknownEx) { }
    }
}
