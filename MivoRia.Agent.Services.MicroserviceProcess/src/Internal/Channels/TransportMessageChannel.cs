/*
 * Carries messages in one direction over a named transport. An input channel starts a transport
 * server whose callback, ReceivePipeRawData, deserializes each received block of bytes and passes
 * every message to Receiver. An output channel queues posted messages, and worker tasks drain the
 * queue, serializing each message alone and sending it through a newly created transport client.
 * The number of workers is held in the interlocked _outputWorkerCount, which PostMessage raises
 * before starting a worker and each worker lowers when its pass over the queue ends. All
 * background work watches one linked cancellation source, and Dispose cancels it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Serializers.Json;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Channels;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels
{
    internal class TransportMessageChannel : IMessageChannel, IDisposable
    {
        private class MessageWrapper
        {
            public string TypeId { get; set; }
            public string Payload { get; set; }

            public string MessageTypeId
            {
                get { return TypeId; }
            }
        }

        private ChannelDirectionFlags _channelDirections;
        private ITransportClientFactory _ClientFactory { get; }
        private Task _inputPipeTask;
        private IReadOnlyDictionary<string, Type> _MessageTypeIdToTypeTable { get; }
        private IReadOnlyDictionary<Type, Type> _MessageTypeToInterfaceTable { get; }
        private ConcurrentQueue<IMessage> _outputQueue;
        /// <summary>
        /// Counts output workers that are running or idling. It is changed only through
        /// Interlocked, so PostMessage and workers on other threads see the same value.
        /// </summary>
        private int _outputWorkerCount = 0;
        private INamedPipeMessageChannelPolicy _ChannelPolicy { get; }
        private bool disposedValue = false;
        private ILifetimeScope _Scope { get; }
        /// <summary>
        /// Linked to the caller's token, so either that token or Dispose signals the server, the
        /// workers and their idle waits. Dispose sets this field to null.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        private ITransportServerFactory _ServerFactory { get; }
        private IMessageJsonSerializer _Serializer { get; }

        public IMessageReceiver Receiver { get; private set; }
        public string Name { get; private set; }
        public ChannelDirectionFlags Flags => _channelDirections;

        public TransportMessageChannel(
            string channelName,
            ChannelDirectionFlags channelDirections,
            INamedPipeMessageChannelPolicy channelPolicy,
            ILifetimeScope globalScope,
            IMessageReceiver messageReceiver,
            ICancellationToken cancellationToken,
            ITransportClientFactory clientFactory,
            ITransportServerFactory serverFactory,
            IMessageJsonSerializer serializer)
        {
            if (null == channelName)
            {
                throw new ArgumentNullException("channelName");
            }

            if (String.IsNullOrWhiteSpace(channelName))
            {
                throw new ArgumentException("cannot be an empty or all-whitespace string", "channelName");
            }

            // A channel may not be both input and output, nor both broadcast and point-to-point.
            // These checks run before any state is stored. A channel with neither Input nor Output
            // passes them but then starts no server and creates no queue.
            if (channelDirections.HasFlag(ChannelDirectionFlags.Input) && channelDirections.HasFlag(ChannelDirectionFlags.Output))
            {
                throw new ArgumentException("channelDirections may not set both Input and Output");
            }
            if (channelDirections.HasFlag(ChannelDirectionFlags.Broadcast) && channelDirections.HasFlag(ChannelDirectionFlags.PointToPoint))
            {
                throw new ArgumentException("channelDirections may not set both Broadcast and PointToPoint");
            }

            Name = channelName;
            _channelDirections = channelDirections;
            _ChannelPolicy = channelPolicy;
            _Scope = globalScope;
            Receiver = messageReceiver;
            _ClientFactory = clientFactory;
            _ServerFactory = serverFactory;
            _Serializer = serializer;

            // Both tables come from named registrations in the given scope. If a registration is
            // missing, Autofac throws here and construction fails.
            _MessageTypeIdToTypeTable = globalScope.ResolveNamed<IReadOnlyDictionary<string, Type>>("MessageTypeIdToTypeTable");
            _MessageTypeToInterfaceTable = globalScope.ResolveNamed<IReadOnlyDictionary<Type, Type>>("MessageTypeToInterfaceTypeTable");
            _cancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Token);

            try
            {
                if (_channelDirections.HasFlag(ChannelDirectionFlags.Input))
                {
                    // Only input channels listen. The receive callback passed to the server is
                    // ReceivePipeRawData.
                    _inputPipeTask = Task.Run(InputPipeProcessing, _cancellationToken.Token);
                }
                if (_channelDirections.HasFlag(ChannelDirectionFlags.Output))
                {
                    _outputQueue = new ConcurrentQueue<IMessage>();
                }
            }
            catch (OperationCanceledException canceledEx)
            {
                HandleCanceledException(Name, "canceled in channel initialization", canceledEx);
            }
        }

        /// <summary>
        /// Creates a server from the factory and starts it under the channel name.
        /// NamedPipeServer.Start returns once its wait for a client has begun, so this task
        /// completes at once while the server's callbacks go on delivering data.
        /// </summary>
        protected async Task InputPipeProcessing()
        {
            _ServerFactory.Create().Start(Name, ReceivePipeRawData, _cancellationToken.Token);
            await Task.CompletedTask;
            return;
        }

        /// <summary>
        /// Handles one complete block of bytes from the server. The serializer returns a list, so a
        /// block may hold several messages, and they reach Receiver in list order. Blocks that
        /// arrive after cancellation, and null or empty blocks, are dropped.
        /// </summary>
        protected void ReceivePipeRawData(byte[] data)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if ((data?.Length ?? 0) == 0)
            {
                return;
            }

            try
            {
                IReadOnlyList<IMessage> messages = _Serializer.Deserialize(data);

                foreach (IMessage message in messages)
                {
                    Receiver.ReceiveMessage(message);
                }
            }
            catch (InvalidDataException invalidDataEx)
            {
                // Only malformed data is reported here. Any other exception, including one thrown
                // by Receiver, leaves this method, and NamedPipeServer reports it through its own
                // HandleUnknownException.
                HandleInvalidMessage(Name, "message data is malformed", invalidDataEx);
            }
        }

        /// <summary>
        /// Drains the output queue and then decides whether to stay on as the idle poller. After
        /// the worker count is decremented, only the worker that brings it to zero, and only while
        /// cancellation has not been requested, waits OutputQueueCheckInterval and drains the queue
        /// again. Every other worker exits.
        /// </summary>
        protected async Task OutputPipeProcessing()
        {
            bool continueProcessing = false;

            do
            {
                try
                {
                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    while (_outputQueue.TryDequeue(out var message))
                    {
                        // Each message is serialized inside a list of one, so every send carries a
                        // single message, and each send uses a newly created client.
                        IReadOnlyList<byte> messagesBytes = _Serializer.Serialize(new List<IMessage>() { message });
                        ITransportClient client = _ClientFactory.Create();

                        if (_ChannelPolicy.EnableLogging)
                            HandleOutboundMessageSent(Name, messagesBytes.Count, message, message.MessageId);

                        // This call blocks the worker until the client returns. The token check
                        // after it stops the drain between two messages once cancellation has been
                        // requested.
                        client.SendMessage(Name, messagesBytes, _cancellationToken.Token);
                        _cancellationToken.Token.ThrowIfCancellationRequested();
                    }
                }
                catch (OperationCanceledException canceledEx)
                {
                    HandleCanceledException(Name, "canceled in output pipe processing", canceledEx);
                }
                finally
                {
                    // The decrement always runs, even after cancellation, so the count stays
                    // balanced with the increment made in PostMessage or before an idle wait.
                    var workerCountAtCompletion = Interlocked.Decrement(ref _outputWorkerCount);
                    // Example: two workers are counted. The first to finish gets 1 from the
                    // decrement and exits; the second gets 0 and stays to poll. The null check
                    // covers a channel that has already been disposed.
                    continueProcessing = (_cancellationToken != null && !_cancellationToken.IsCancellationRequested && (workerCountAtCompletion == 0));

                    if (continueProcessing)
                    {
                        try
                        {
                            // The idle worker counts itself while it waits, so a worker started
                            // meanwhile finds a count above zero when it finishes and exits.
                            Interlocked.Increment(ref _outputWorkerCount);
                            await Task.Delay(_ChannelPolicy.OutputQueueCheckInterval, _cancellationToken.Token);
                        }
                        catch (OperationCanceledException canceledEx)
                        {
                            HandleCanceledException(Name, "canceled in output pipe message-check processing", canceledEx);
                            continueProcessing = false;
                        }
                    }
                }

            } while (continueProcessing);
        }

        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx)
        {
            // Do nothing.
        }

        protected virtual void HandleInvalidMessage(string pipeName, string message, Exception ex = null) { }

        /// <summary>
        /// Method used to handle logging when a message is enqueued for sending.
        /// The base method does nothing. This implementation is provided overridden
        /// in some derived classes.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="queueSize">Number of outbound messages enqueued for delivery on this channel.</param>
        /// <param name="message">The outbound message.</param>
        /// <param name="messageId">The unique ID of the message.</param>
        protected virtual void HandleOutboundMessageEnqueued(string channelName, int queueSize, IMessage message, UniqueMessageId messageId) { }


        /// <summary>
        /// Method used to handle logging when a message is sent (e.g. dequeued and ready for transmission).
        /// The base method does nothing. This implementation is provided overridden
        /// in some derived classes.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="byteCount">Byte count of the serialized message.</param>
        /// <param name="message">The outbound message.</param>
        /// <param name="messageId">The unique ID of the message.</param>
        protected virtual void HandleOutboundMessageSent(string channelName, int byteCount, IMessage message, UniqueMessageId messageId) { }

        /// <summary>
        /// Queues the message first, then tries to reserve a worker slot by comparing the
        /// incremented count with MaxOutputWorkersCount. If the limit is reached, the increment is
        /// undone and the message is left for a worker that already exists. Example with the
        /// default limit of 5: a post that raises the count to any value from 1 to 4 starts a
        /// worker, and a post that raises it to 5 starts none.
        /// </summary>
        public void PostMessage(IMessage message)
        {
            if (!_channelDirections.HasFlag(ChannelDirectionFlags.Output))
            {
                throw new InvalidOperationException("This is not an output channel.");
            }
            if (null == message)
            {
                throw new ArgumentNullException("message");
            }

            _outputQueue?.Enqueue(message);            
            
            if(_ChannelPolicy.EnableLogging)
                HandleOutboundMessageEnqueued(Name, _outputQueue.Count, message, message.MessageId);

            int workerCountAtStart = Interlocked.Increment(ref _outputWorkerCount);

            if (workerCountAtStart < _ChannelPolicy.MaxOutputWorkersCount)
            {
                Task.Run(OutputPipeProcessing, _cancellationToken.Token);
            }
            else
            {
                Interlocked.Decrement(ref _outputWorkerCount);
            }
        }

        /// <summary>
        /// Cancels the linked source first, which signals the workers, their idle waits and the
        /// server's token. It then drops the input task reference and clears the queue, so messages
        /// still waiting are discarded. Calls after the first do nothing because of disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _cancellationToken.Cancel();
                    _cancellationToken.Dispose();
                    _cancellationToken = null;
                    _inputPipeTask = null;
                    _outputQueue?.Clear();
                    _outputQueue = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}
