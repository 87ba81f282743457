/*
 * Sends one message over an outbound named pipe on the local machine. SendMessage checks its
 * arguments, then ConnectPipe blocks until a listener accepts or the token is cancelled. If that
 * succeeds, SafeWriteMessage starts an asynchronous write, and its callback WriteDone ends the
 * write, waits for the reader to drain the pipe, and disposes the client. Every failure disposes
 * the instance and goes to overridable handlers that are empty here, so errors are swallowed, not
 * thrown. Once disposed, whether after a completed write or a failure, further SendMessage calls
 * throw ObjectDisposedException.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal class NamedPipeClient : INamedPipeClient, IDisposable
    {
        public NamedPipeClient(INamedPipeMessageChannelPolicy policy)
        {
            Policy = policy;
        }

        /// <summary>
        /// "." tells NamedPipeClientStream to use the local machine.
        /// </summary>
        private const string LocalMachine = ".";

        private bool _IsDisposed { get; set; }

        /// <summary>
        /// Created by ConnectPipe and set to null on dispose; the write callback also uses it, on
        /// another thread.
        /// </summary>
        protected NamedPipeClientStream Client { get; private set; }

        /// <summary>
        /// Kept so that the write step and its callback can name the pipe when they report errors.
        /// </summary>
        protected string PipeName { get; private set; }

        protected INamedPipeMessageChannelPolicy Policy { get; }

        public void SendMessage(string pipeName, byte[] messageBytes, CancellationToken cancellationToken)
        {
            if (_IsDisposed)
            {
                throw new ObjectDisposedException(nameof(NamedPipeClient), $"client for pipe name '{pipeName}' already disposed");
            }

            if (pipeName == null)
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (string.IsNullOrWhiteSpace(pipeName))
            {
                throw new ArgumentException("cannot be empty or all-whitespace string", nameof(pipeName));
            }

            if (messageBytes == null)
            {
                throw new ArgumentNullException(nameof(messageBytes));
            }

            if (messageBytes.Length == 0)
            {
                throw new ArgumentException("cannot be zero-length array", nameof(messageBytes));
            }

            // ConnectPipe() blocks until pipe connection has succeeded (or is cancelled... see cancellationToken)
            if (ConnectPipe(pipeName, cancellationToken))
            {
                SafeWriteMessage(messageBytes, cancellationToken);
            }
        }

        /// <summary>
        /// Idempotent: a second call finds _IsDisposed set and does nothing, and a null Client is
        /// skipped.
        /// </summary>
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
            Dispose(true);
        }

        /// <summary>
        /// Returns true only after a connection; on cancellation or any other error it disposes and
        /// reports, and returns false so SendMessage skips the write.
        /// </summary>
        protected bool ConnectPipe(string pipeName, CancellationToken cancellationToken)
        {
            bool result = false;
            try
            {
                // this will create and connect to a pipe on the local machine
                // if nobody is listening, the pipe will never be created, and
                // this process will just sit and wait until cancellation 
                PipeName = pipeName;
                cancellationToken.ThrowIfCancellationRequested();
                Client = new NamedPipeClientStream(LocalMachine, pipeName, PipeDirection.Out, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                // Task.Wait wraps a fault from the connect task in an AggregateException, so such
                // errors reach the general catch, not a typed one.
                Client.ConnectAsync(cancellationToken).Wait(cancellationToken);
                result = true;
            }
            catch (OperationCanceledException canceledEx)
            {
                Dispose();
                HandleCanceledException(pipeName, "Canceled during pipe connect", canceledEx);
            }
            catch (Exception unknownEx)
            {
                Dispose();
                HandleUnknownException(pipeName, "Error during pipe connect", unknownEx);
            }

            return result;
        }

        /// <summary>
        /// Only starts the write and returns before the bytes are sent; an IOException at this
        /// point means the pipe is already broken.
        /// </summary>
        protected void SafeWriteMessage(byte[] messageBytes, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // treats the message asynchronously, and leaves it to the callback to clean up
                Client.BeginWrite(messageBytes, 0, messageBytes.Length, WriteDone, null);
            }
            catch (OperationCanceledException canceledEx)
            {
                Dispose();
                HandleCanceledException(PipeName, "Canceled during message sending", canceledEx);
            }
            catch (System.IO.IOException ioEx)
            {
                Dispose();
                HandleBrokenPipeException(PipeName, "Remote pipe listener disconnected before data written", ioEx);
            }
            catch (Exception unknownEx)
            {
                Dispose();
                HandleUnknownException(PipeName, "Error during message sending", unknownEx);
            }
        }

        /// <summary>
        /// The finally block disposes the client even when EndWrite succeeds, so the stream stays
        /// open exactly until the write and the drain wait have finished.
        /// </summary>
        protected void WriteDone(IAsyncResult result)
        {
            try
            {
                Client.EndWrite(result);
                Client.WaitForPipeDrain();
            }
            catch (System.IO.IOException ioEx)
            {
                HandleBrokenPipeException(PipeName, "Remote pipe listener disconnected during asynchronous message sending", ioEx);
            }
            catch (Exception unknownEx)
            {
                HandleUnknownException(PipeName, "Error during message sending completion", unknownEx);
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// These three hooks are empty, so failures vanish silently unless a subclass overrides
        /// them.
        /// </summary>
        protected virtual void HandleBrokenPipeException(string pipeName, string message, System.IO.IOException ioEx)
        {
        }

        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx)
        {
        }

        protected virtual void HandleUnknownException(string pipeName, string message, Exception unknownEx)
        {
        }
    }
}
