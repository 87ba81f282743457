using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Linux.Sockets
{
    /// <summary>
    /// Linux transport: each attempt opens a new Unix domain stream socket, connects to a path
    /// built from policy prefix, name and suffix, writes the bytes and closes it.
    /// </summary>
    internal class SocketClient : ITransportClient
    {
        protected ISocketTransportPolicy Policy { get; }

        public SocketClient(ISocketTransportPolicy policy)
        {
            Policy = policy;
        }

        public void SendMessage(string endpointName, IReadOnlyList<byte> messageBytes, CancellationToken cancellationToken)
        {
            if (null == endpointName)
            {
                throw new ArgumentNullException(nameof(endpointName));
            }

            if (String.IsNullOrWhiteSpace(endpointName))
            {
                throw new ArgumentException("cannot be empty or all-whitespace string", nameof(endpointName));
            }

            if (messageBytes == null)
            {
                throw new ArgumentNullException(nameof(messageBytes));
            }

            if (messageBytes.Count == 0)
            {
                throw new ArgumentException("cannot be zero-length array", nameof(messageBytes));
            }

            // Blocks the calling worker until the send, including all retries and waits, has
            // finished or the token is canceled.
            SendMessageAsync(endpointName, messageBytes, cancellationToken).Wait(cancellationToken);
        }

        protected void ConnectSocket(Socket socket, string endpointName, CancellationToken cancellationToken)
        {
            // For example, a prefix of "/tmp/" and suffix of ".sock" with endpoint "x" gives
            // "/tmp/x.sock".
            string socketEndpointPath = Policy.EndpointPathPrefix + endpointName + Policy.EndpointPathSuffix;
            var socketEndpoint = new UnixDomainSocketEndPoint(socketEndpointPath);

            try
            {
                socket.ConnectAsync(socketEndpoint).Wait(cancellationToken);
            }
            catch (OperationCanceledException ex)
            {
                throw new OperationCanceledException(
                    $"Socket client connect to endpoint {endpointName} operation cancelled", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException(
                    $"Endpoint {endpointName} is already in use or socket client cannot connect", ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new InvalidOperationException(
                    $"Socket client requires sufficient permissions to access endpoint {endpointName}", ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    $"Socket client encountered unknown error when connecting to endpoint {endpointName}", ex);
            }
        }

        protected async Task SendMessageAsync(string endpointName, IReadOnlyList<byte> messageBytes,
            CancellationToken cancellationToken)
        {
            int maxNumRetries = Policy.MaxRetries;
            int currentAttempt = 1;
            bool shouldRetry = false;

            // With MaxRetries of 3, a listener that never appears gets 3 attempts with a delay
            // after each failure, after which the message is dropped without an exception to the
            // caller.
            do
            {
                try
                {
                    using (Socket socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                    {
                        ConnectSocket(socket, endpointName, cancellationToken);

                        using (var stream = new NetworkStream(socket))
                            await WriteMessageAsync(stream, messageBytes, endpointName, cancellationToken);
                    }

                    shouldRetry = false;
                }
                catch (OperationCanceledException canceledEx)
                {
                    // The thread that sends messages will cancel this token in its catch clause
                    // after tearing down the send channel, so do nothing here and let the thread
                    // die quietly. We only need to wrap canceled operations for the caller and leave
                    // it up to them to filter out these particular runtime exceptions.
                    HandleCanceledException(endpointName,
                        "Client is cleanly shutting down because its write operation was canceled", canceledEx);
                    shouldRetry = false;
                }
                catch (InvalidOperationException invalidOpEx)
                {
                    // Client couldn't send. It's possible that the remote endpoint isn't listening,
                    // in which case this will throw. Retry as configured by the policy.
                    HandleInvalidOperationException(endpointName,
                        $"Socket client failed to send message: Attempt {currentAttempt} of {Policy.MaxRetries}",
                        invalidOpEx);
                    shouldRetry = true;
                }

                if (shouldRetry)
                {
                    try
                    {
                        await Task.Delay((int)Policy.DelayBetweenRetries, cancellationToken);
                        currentAttempt++;
                    }
                    catch (OperationCanceledException canceledEx)
                    {
                        // The thread that sends messages will cancel this token in its catch clause
                        // after tearing down the send channel, so do nothing here and let the thread
                        // die quietly. We only need to wrap canceled operations for the caller and leave
                        // it up to them to filter out these particular runtime exceptions.
                        HandleCanceledException(endpointName,
                            "Client is cleanly shutting down because its wait before retry operation was canceled",
                            canceledEx);
                        shouldRetry = false;
                    }
                }
            }
            while (currentAttempt <= maxNumRetries & shouldRetry);
        }

        protected async Task WriteMessageAsync(NetworkStream stream, IReadOnlyList<byte> messageBytes,
            string endpointName, CancellationToken cancellationToken)
        {
            try
            {
                // Send message to endpoint client
                await stream.WriteAsync(messageBytes.ToArray(), 0, messageBytes.Count, cancellationToken);
            }
            catch (OperationCanceledException canceledEx)
            {
                throw new OperationCanceledException($"Socket client write message operation cancelled", canceledEx);
            }
            catch (Exception unknownEx)
            {
                throw new InvalidOperationException(
                    $"Socket client encountered unknown error during message send to endpoint {endpointName}",
                    unknownEx);
            }
        }

        protected virtual void HandleCanceledException(string endpointName, string message,
            OperationCanceledException canceledEx) { }

        protected virtual void HandleInvalidOperationException(string endpointName, string message,
            InvalidOperationException invalidOpEx) { }
    }
}
