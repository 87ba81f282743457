using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Synthetic.Library.Policies;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{    
    /// <summary>
    /// Basic Unix Domain socket server class
    /// </summary>
    internal class DomainSocketServer : IDomainSocketServer
    {
        #region Constructor

        public DomainSocketServer(IFileSystem fileSystem,
                                  ILegacySocketPolicy legacySocketPolicy,
                                  ILogger log)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            LegacySocketPolicy = legacySocketPolicy ?? throw new ArgumentNullException(nameof(legacySocketPolicy));
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        #endregion

        #region Properties

        IFileSystem FileSystem { get; }
        ILegacySocketPolicy LegacySocketPolicy { get; }
        ILogger Log { get; }

        #endregion
        
        #region Public Methods

        public void Start(string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            if (endpointName == null)
                throw new ArgumentNullException(nameof(endpointName));
            
            if (string.IsNullOrWhiteSpace(endpointName))
                throw new ArgumentException("Cannot be empty or all-whitespace string", nameof(endpointName));

            if (dataReceiverFn == null)
                throw new ArgumentNullException(nameof(dataReceiverFn));

            // The accept loop only ends through this token, so a token that can never be cancelled
            // would keep the listener running for the life of the process.
            if (!cancellationToken.CanBeCanceled)
                throw new ArgumentException("Must be cancellable, else server will never successfully terminate",
                                            nameof(cancellationToken));

            // A socket file left from an earlier run would make Bind fail with an address-in-use
            // error, so it is removed before the listener starts.
            if (FileSystem.File.Exists(GetEndpointFilePath(endpointName)))
                FileSystem.File.Delete(GetEndpointFilePath(endpointName));

            // Start returns at once; bind and listen errors surface only in the log written by
            // StartSocketAsync, never to the caller.
            Task.Run(async () =>
            {
                await StartSocketAsync(endpointName, dataReceiverFn, cancellationToken);
            }, cancellationToken);

        }

        #endregion

        #region Private Members

        /// <summary>
        /// Socket shim that a connected domain socket can use to endpointName its data
        /// </summary>
        /// <param name="acceptedConnection"></param>
        /// <param name="endpointName"></param>
        /// <param name="dataReceiverFn"></param>
        /// <param name="cancellationToken"></param>
        [ExcludeFromCodeCoverage]
        protected void ReceiveMessage(Socket acceptedConnection, string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            // Each connection is handled on its own task so one slow sender does not hold up the
            // accept loop.
            Task.Run(async () =>
            {
                try
                {
                    using (acceptedConnection)
                    using (var stream = new NetworkStream(acceptedConnection))
                    {
                        // The read ends only when the peer closes its side or the token is
                        // cancelled, so one connection carries exactly one message.
                        var messageData = await ReadDataAsync(stream, cancellationToken);
                        
                        //
                        // It is important that we throw here, because external data is not yet received
                        //
                        cancellationToken.ThrowIfCancellationRequested();
                        // The receiver runs only after the whole stream has been read and
                        // cancellation has been checked, so it never sees partial data.
                        SafeCallDataReceiverHandler(messageData, dataReceiverFn, endpointName);
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.From().Info(endpointName + " - Socket server's read or dispatch operation was canceled");
                }
                catch (Exception ex)
                {
                    Log.From().Error(endpointName + " - Socket server's read or dispatch operation encountered unknown exception - " + ex.Message);
                }
                
            }, cancellationToken);
        }

        /// <summary>
        /// Read off a stream until cancellationToken is cancelled
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        protected async Task<byte[]> ReadDataAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            using (var messageDataStream = new MemoryStream())
            {
                // Capacity only presizes the buffer; a stream longer than this still grows it, so
                // this is not a cap on message size.
                messageDataStream.Capacity = LegacySocketPolicy.MaxSocketStreamCapacity;
                // Copies until end of stream, in chunks of StreamBufferSize bytes.
                await stream.CopyToAsync(messageDataStream, LegacySocketPolicy.StreamBufferSize, cancellationToken);
                return messageDataStream.ToArray();
            }
        }

        /// <summary>
        /// Continually attempt to read the stream of the given socket and call the Dispatch function when data is
        /// available.
        /// </summary>
        /// <param name="endpointName"></param>
        /// <param name="dataReceiverFn"></param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <remarks></remarks>
        [ExcludeFromCodeCoverage]
        protected async Task StartSocketAsync(string endpointName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken)
        {
            var completeEndPoint = GetEndpointFilePath(endpointName);

            try
            {
                using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                {
                    // .NET's own Unix endpoint: Mono.Posix's UnixEndPoint throws on accepting a client whose socket has no file name
                    var endpoint = new UnixDomainSocketEndPoint(completeEndPoint);

                    // On cancellation the listening socket is closed so the pending AcceptAsync
                    // stops waiting; the log line is written whether or not the socket was
                    // connected.
                    cancellationToken.Register(() =>
                    {
                        if (socket != null && socket.Connected)
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }

                        socket.Close();

                        Log.From().Info("Shutting down socket endpoint " + completeEndPoint);
                    });

                    // Bind creates the socket file at the endpoint path, which is why Start
                    // deletes any old file first.
                    socket.Bind(endpoint);

                    Log.From().Info(string.Format("Socket server starting with active listening connection limit: {0}",
                        LegacySocketPolicy.MaxPendingConnectionsQueueLength));
                    
                    // tell the kernel how much of a backlog there can be for the listening socket.
                    socket.Listen(LegacySocketPolicy.MaxPendingConnectionsQueueLength);                    
                    
                    // Each pass waits for one connection and hands it off without awaiting its
                    // read, so accepts go on while earlier messages are still being read.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // blocking call - listening for incoming connections - waiting
                        // ReSharper disable once AccessToDisposedClosure
                        var acceptedConnection = await socket.AcceptAsync();
                        
                        ReceiveMessage(acceptedConnection, endpointName, dataReceiverFn, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.From().Info("Socket server's read operation was cancelled");
            }
            catch (SocketException ex)
            {
                Log.From().Error("Socket server encountered a connection error - " + ex.Message);
            }
            catch (SecurityException ex)
            {
                Log.From().Error("Socket server requires sufficient permissions to access socket endpoint - " + ex.Message);
            }
            catch (Exception ex)
            {
                Log.From().Error("Socket server encountered unknown error when creating or reading from an endpoint - " + ex.Message);
            }
        }

        /// <summary>
        /// Protect any user-supplied delegate from hose-ing the whole show
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="dataReceiverFn"></param>
        /// <param name="endpointName"></param>
        [ExcludeFromCodeCoverage]
        protected void SafeCallDataReceiverHandler(byte[] messageData, Action<byte[]> dataReceiverFn, string endpointName)
        {
            // Any exception from the caller's delegate is logged and swallowed so it cannot end
            // the connection task.
            try
            {
                dataReceiverFn(messageData);
            }
            catch (Exception ex)
            {
                Log.From().Error(endpointName + " - Socket server's data receiver threw unexpected exception - " + ex.Message);
            }
        }

        // Helpers

        string GetEndpointFilePath(string endpointName)
        {
            // Example: a prefix "/tmp/", name "agent" and suffix ".sock" give "/tmp/agent.sock".
            return $"{LegacySocketPolicy.EndpointPathPrefix}{endpointName}{LegacySocketPolicy.EndpointPathSuffix}";
        }

        #endregion
    }
}
