/*
 * Fetches one BGP report over a TCP connection. It sends a single NUL-terminated text command
 * naming the prefix and policy limits. It reads the reply in chunks until the peer closes or a
 * chunk ends with a NUL byte, then decodes the collected bytes as a string. Cancellation is
 * re-raised as OperationCanceledException, while connection, send and read failures become
 * BgpConnectionErrorException carrying the underlying message. Each call opens and closes its own
 * connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Helpers
{
    internal class RaiClient : IBgpClient
    {
        /// <summary>
        /// 65536 bytes sets the client's receive buffer and, through ReceiveBufferSize, the size of
        /// each read chunk.
        /// </summary>
        private static readonly Bytes BufferSize = new(65536);
        /// <summary>
        /// 30000 ms is the socket send and receive timeout; ReadTimeout, 5000 ms, bounds each
        /// individual read in the loop below.
        /// </summary>
        private static readonly Milliseconds ClientTimeout = new(30000);
        private static readonly Milliseconds ReadTimeout = new(5000);

        /// <summary>
        /// A chunk whose last byte is 0 ends the reply; a 0 elsewhere inside a chunk does not.
        /// </summary>
        private const byte DataTerminator = 0;

        private const string Slash = "/";

        private readonly ISocketServicesProvider _socketsProvider;
        private readonly ILog _logger;

        public RaiClient(ISocketServicesProvider socketsProvider, ILog logger)
        {
            _socketsProvider = socketsProvider;
            _logger = logger;
        }

        public string Get(BgpMonitorTestSessionPolicy policy, Uri prefix, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                string response = null;
                using (ITcpClient tcpClient = CreateTcpClient())
                {
                    // Extract the hostname and path from the URL
                    string path = prefix.AbsolutePath == "/" ? string.Empty : prefix.AbsolutePath;
                    string request = $"monitor {prefix.Host}{path} {(long)policy.TestId} {policy.MaxSubnetsPerPeer} {policy.MaxEventsPerPeer} {(int)policy.Verbosity}\0";

                    byte[] requestBuffer = Encoding.UTF8.GetBytes(request);

                    // Connect to the specified SourceUrl (hostname:port)
                    tcpClient.ConnectAsync(policy.SourceUrl.Host, policy.SourceUrl.Port).Wait(cancellationToken);

                    using (INetworkStream stream = tcpClient.GetStream())
                    {
                        // Wait with the token throws OperationCanceledException on cancellation,
                        // while a failed write arrives wrapped in an AggregateException and is
                        // unwrapped in the handler below.
                        stream.WriteAsync(requestBuffer, 0, requestBuffer.Length, cancellationToken).Wait(cancellationToken);
                        stream.FlushAsync(cancellationToken).Wait(cancellationToken);

                        _logger.Debug($"Sent request to {policy.SourceUrl}: {request}");

                        // Sized from ReceiveBufferSize, which CreateTcpClient set to 65536.
                        byte[] responseBuffer = new byte[tcpClient.ReceiveBufferSize];
                        int receivedBytes = 0;

                        using (MemoryStream memoryStream = new())
                        {
                            while (true)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                int bytes = 0;
                                bool timedOut = false;
                                try
                                {
                                    using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                                    {
                                        // The linked source cancels on either the caller's token
                                        // or the 5000 ms per-read limit; the catch tells the two
                                        // apart through cancellationToken.
                                        cts.CancelAfter((int)ReadTimeout);

                                        Task<int> task = stream.ReadAsync(responseBuffer, 0, responseBuffer.Length, cts.Token);
                                        task.Wait(cts.Token);
                                        bytes = task.Result;

                                        // Running total used only to decide whether a later
                                        // timeout counts as an error.
                                        receivedBytes += bytes;
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    // A read that times out before any data, without caller
                                    // cancellation, is swallowed and the loop reads again;
                                    // a timeout after data has arrived is an error.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        throw;
                                    }
                                    
                                    if (receivedBytes > 0)
                                    {
                                        // Caught by the general handler at the end and turned into
                                        // a BgpConnectionErrorException.
                                        throw new TimeoutException($"Read timed out after {receivedBytes} bytes from {policy.SourceUrl}");
                                    }

                                    timedOut = true;
                                }

                                // Zero bytes from a completed read means the connection closed;
                                // timeouts before any data keep the loop going until the caller
                                // cancels.
                                if (bytes == 0 && !timedOut)
                                {
                                    break; // Connection closed
                                }

                                if (bytes != 0)
                                {
                                    // The terminator byte is written too, so it is part of the
                                    // decoded response.
                                    memoryStream.WriteAsync(responseBuffer, 0, bytes, cancellationToken).Wait(cancellationToken);

                                    if (responseBuffer[bytes - 1] == DataTerminator)
                                    {
                                        break;
                                    }
                                }
                            }

                            // Closed before decoding, since nothing more is read from the
                            // connection.
                            tcpClient.Close();

                            memoryStream.Position = 0;
                            // StreamReader decodes as UTF-8 unless a byte order mark says
                            // otherwise, matching the UTF-8 request encoding.
                            using (StreamReader reader = new(memoryStream))
                            {

                                Task<string> task = reader.ReadToEndAsync();
                                task.Wait(cancellationToken);
                                response = task.Result;
                            }
                        }
                        //explicitly deallocate responseBuffer:
                        responseBuffer = null;
                    }

                    return response;
                }
            }
            catch (AggregateException ag)
            {
                // Flatten collects nested aggregates so the first real cause is examined, such as
                // a socket error from ConnectAsync.
                Exception exception = ag.Flatten().InnerExceptions.FirstOrDefault();
                if (exception != null)
                {
                    // Cancellation wrapped by a task is unwrapped and re-thrown so callers see
                    // OperationCanceledException, not a connection error.
                    if (exception is OperationCanceledException)
                    {
                        throw exception;
                    }

                    _logger.Debug($"Unexpected exception for {policy.SourceUrl} with {prefix}", exception);
                    throw new BgpConnectionErrorException(exception.Message);
                }
            }
            catch (OperationCanceledException)
            {
                // Re-thrown before the general handler, which would otherwise turn cancellation
                // into a connection error.
                throw;
            }
            catch (Exception ex)
            {
                _logger.Debug($"Unexpected RAI client exception for {policy.SourceUrl} with {prefix}", ex);
                throw new BgpConnectionErrorException(ex.Message);
            }

            // Reached only when an AggregateException carried no inner exception.
            _logger.Debug($"Unknown RAI client exception for {policy.SourceUrl} with {prefix}");
            throw new Exception($"Unknown RAI client exception: {policy.SourceUrl}");
        }

        private ITcpClient CreateTcpClient()
        {
            // Each call makes a fresh client from the provider supplied at construction.
            ITcpClient tcpClient = _socketsProvider.CreateTcpClient();

            tcpClient.SendTimeout = (int)ClientTimeout;
            tcpClient.ReceiveBufferSize = (int)BufferSize;
            tcpClient.ReceiveTimeout = (int)ClientTimeout;
            // Disables Nagle's algorithm so the small request is sent without a coalescing delay.
            tcpClient.NoDelay = true;

            return tcpClient;
        }
    }
}
