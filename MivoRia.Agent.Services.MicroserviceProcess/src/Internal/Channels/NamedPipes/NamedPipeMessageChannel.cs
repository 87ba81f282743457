using Autofac;
using MivoRia.Agent.Services.Messages.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    /// <summary>
    /// One-direction message channel over a pipe named after the channel. Input channels run a pipe
    /// server and hand decoded messages to Receiver. Output channels queue posted messages and
    /// drain them on background workers, opening one pipe connection per message.
    /// </summary>
    internal class NamedPipeMessageChannel : IMessageChannel, IDisposable
    {
        private ChannelDirectionFlags _channelDirections;

        private Task _inputPipeTask;

        private ConcurrentQueue<IMessage> _outputQueue;

        private CancellationTokenSource _cancellationToken;

        private int _outputWorkerCount;

        private bool disposedValue;

        private INamedPipeClientFactory _ClientFactory { get; }

        private IReadOnlyDictionary<string, Type> _MessageTypeIdToTypeTable { get; }

        private IReadOnlyDictionary<Type, Type> _MessageTypeToInterfaceTable { get; }

        private INamedPipeMessageChannelPolicy _Policy { get; }

        private ILifetimeScope _Scope { get; }

        private INamedPipeServerFactory _ServerFactory { get; }

        public NamedPipeMessageChannel(string channelName, ChannelDirectionFlags channelDirections,
            INamedPipeMessageChannelPolicy policy, ILifetimeScope globalScope, IMessageReceiver messageReceiver,
            ICancellationToken cancellationToken, INamedPipeClientFactory clientFactory, INamedPipeServerFactory serverFactory)
        {
            // validate arguments
            if (channelName == null)
            {
                throw new ArgumentNullException(nameof(channelName));
            }

            if (string.IsNullOrWhiteSpace(channelName))
            {
                throw new ArgumentException("cannot be an empty or all-whitespace string", nameof(channelName));
            }

            // Input and Output are exclusive, as are Broadcast and PointToPoint. A channel with
            // neither direction neither listens nor accepts posts.
            if (channelDirections.HasFlag(ChannelDirectionFlags.Input) && channelDirections.HasFlag(ChannelDirectionFlags.Output))
            {
                throw new ArgumentException("channelDirections may not set both Input and Output");
            }

            if (channelDirections.HasFlag(ChannelDirectionFlags.Broadcast) && channelDirections.HasFlag(ChannelDirectionFlags.PointToPoint))
            {
                throw new ArgumentException("channelDirections may not set both Broadcast and PointToPoint");
            }

            // initialize object instance fields
            Name = channelName;
            _channelDirections = channelDirections;
            _Policy = policy;
            _Scope = globalScope;
            Receiver = messageReceiver;
            _ClientFactory = clientFactory;
            _ServerFactory = serverFactory;

            // pull type tables from container
            _MessageTypeIdToTypeTable = _Scope.ResolveNamed<IReadOnlyDictionary<string, Type>>("MessageTypeIdToTypeTable");
            // Both tables must be registered under these exact names, or resolution throws here in
            // the constructor.
            _MessageTypeToInterfaceTable = _Scope.ResolveNamed<IReadOnlyDictionary<Type, Type>>("MessageTypeToInterfaceTypeTable");

            // create cancellation token
            _cancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Token);

            // The token is linked to the caller's, so cancelling either the caller's token or this
            // channel (through Dispose) stops the workers and the server.
            try
            {
                // initialize input pipe, if the specified pipe should do so
                if (_channelDirections.HasFlag(ChannelDirectionFlags.Input))
                {
                    // Runs the server on a pool thread so the constructor returns without waiting
                    // for Start.
                    _inputPipeTask = Task.Run(InputPipeProcessing, _cancellationToken.Token);
                }

                if (_channelDirections.HasFlag(ChannelDirectionFlags.Output))
                {
                    // Only output channels get a queue; for other channels it stays null.
                    _outputQueue = new ConcurrentQueue<IMessage>();
                }
            }
            catch (OperationCanceledException canceledEx)
            {
                HandleCanceledException(Name, "canceled in channel initialization", canceledEx);
            }
        }

        public IMessageReceiver Receiver { get; private set; }
        public string Name { get; private set; }
        public ChannelDirectionFlags Flags => _channelDirections;

        /// <summary>
        /// Queues the message and may start a worker, then returns before delivery.
        /// </summary>
        public void PostMessage(IMessage message)
        {
            if (!_channelDirections.HasFlag(ChannelDirectionFlags.Output))
            {
                throw new InvalidOperationException("This is not an output channel.");
            }

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // put message on queue
            _outputQueue?.Enqueue(message);

            // start pipe processors if needed
            if (_outputWorkerCount < _Policy.MaxOutputWorkersCount)
            {
                // Each worker drains the shared queue; the cap comes from policy, with a default
                // of 5.
                Task.Run(OutputPipeProcessing, _cancellationToken.Token);
            }
        }

        // class for wrapping messages as they go out the channel
        // this allows deserialization after type determination on the far end
        private class MessageWrapper
        {
            /// <summary>
            /// On send this is taken from IMessage.TypeId; on receive it is the key into
            /// MessageTypeIdToTypeTable.
            /// </summary>
            public string TypeId { get; set; }

            public string Payload { get; set; }

            public string MessageTypeId => TypeId;
        }

        /// <summary>
        /// Listens on the channel name, which is the same name output channels send to.
        /// </summary>
        protected async Task InputPipeProcessing()
        {
            _ServerFactory.Create().Start(Name, ReceivePipeRawData, _cancellationToken.Token);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Treats each buffer as one complete UTF-8 JSON MessageWrapper. Null or empty buffers are
        /// dropped.
        /// </summary>
        protected void ReceivePipeRawData(byte[] data)
        {
            // don't process messages if shutdown started after dequeue
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (data == null || data.Length == 0) return;

            try
            {
                string rawData = Encoding.UTF8.GetString(data);
                // The type id resolves through the id table. Every concrete type listed there also
                // needs an entry in the interface table, whose indexer throws KeyNotFoundException
                // otherwise. Unknown ids go to HandleInvalidMessage.
                var messageWrapper = JsonConvert.DeserializeObject<MessageWrapper>(rawData);

                // get concrete message type (from type id)
                if (_MessageTypeIdToTypeTable.TryGetValue(messageWrapper.MessageTypeId, out Type concreteDataType))
                {
                    // convert from concrete type to interface type
                    Type dataIface = _MessageTypeToInterfaceTable[concreteDataType];

                    // get the serializer for this message type
                    Type injectionServiceType = typeof(Messages.Serializers.Json.IMessageJsonSerializer<,>)
                            .MakeGenericType
                                (
                                 dataIface, concreteDataType
                                );

                    // use the serializer to deserialize the data
                    var message = (Messages.Serializers.Json.IJsonSerializer)_Scope.Resolve(injectionServiceType);

                    // call receive message handler directly on this thread - long running messages could create problems, so
                    // if you plan to have such processing on a message recepient, have that object internally queue messages
                    // that are too complex for processing speed on this top dispatch thread
                    Receiver.ReceiveMessage((IMessage)message.Deserialize(messageWrapper.Payload));
                }
                else
                {
                    HandleInvalidMessage(Name, $"message type {messageWrapper.MessageTypeId} is unknown.");
                }

            }
            catch (DecoderFallbackException encEx)
            {
                HandleInvalidMessage(Name, "message data not in expected encoding", encEx);
            }
            catch (JsonSerializationException serEx)
            {
                // Only encoding and JSON errors are reported as invalid messages. Exceptions from
                // the container or from Receiver propagate to the caller of this callback.
                HandleInvalidMessage(Name, "message JSON data is malformed or converter(s) missing", serEx);
            }
        }

        /// <summary>
        /// Worker loop: drain the queue, and if this is the last worker to finish, wait one
        /// OutputQueueCheckInterval and loop again when messages arrived meanwhile.
        /// </summary>
        protected async Task OutputPipeProcessing()
        {
            bool continueProcessing = false;

            do
            {
                try
                {
                    // increment worker count
                    Interlocked.Increment(ref _outputWorkerCount);
                    // The increment is inside try so the finally decrement always balances it.
                    _cancellationToken.Token.ThrowIfCancellationRequested();

                    // Each message gets its own client and connection, and SendMessage blocks
                    // until a reader connects.
                    while (_outputQueue.TryDequeue(out IMessage message))
                    {
                        // get concrete interface type
                        Type msgIfaceType = message.GetType().GetInterfaces()
                                                    .Where(msgIface => msgIface != typeof(IMessage))
                                                    .First();

                        // get the serializer for this message type
                        Type injectionServiceType = typeof(Messages.Serializers.Json.IMessageJsonSerializer<,>)
                                .MakeGenericType
                                    (
                                     msgIfaceType, message.GetType()
                                    );

                        // serialize message data
                        var serializer = (Messages.Serializers.Json.IJsonSerializer)_Scope.Resolve(injectionServiceType);
                        // The serializer is keyed on the first interface other than IMessage. A
                        // message type should implement exactly one such interface, since the
                        // order of GetInterfaces is unspecified.
                        string payload = serializer.Serialize(message);
                        // The wire format is the wrapper JSON plus the terminator, e.g.
                        // {"TypeId":"x","Payload":"..."}\r\n, with Payload as an escaped JSON
                        // string.
                        string serData = JsonConvert.SerializeObject(new MessageWrapper { TypeId = message.TypeId.Value, Payload = payload })
                            + _Policy.MessageTerminator;

                        // get pipe client
                        var client = _ClientFactory.Create();

                        // SendMessage() blocks until pipe connection has succeeded (or is cancelled... see cancellationToken)
                        var data = Encoding.UTF8.GetBytes(serData);

                        // Connect failures and cancellation are absorbed inside SendMessage, so
                        // the check below is what stops the loop on cancellation.
                        client.SendMessage(Name, data, _cancellationToken.Token);

                        _cancellationToken.Token.ThrowIfCancellationRequested();
                    }
                }
                catch (OperationCanceledException canceledEx)
                {
                    HandleCanceledException(Name, "canceled in output pipe processing", canceledEx);
                }
                finally
                {
                    // decrement worker count
                    int concurrentWorkers = Interlocked.Decrement(ref _outputWorkerCount);
                    // Only the worker that brings the count to 0 lingers; the others end
                    // immediately.
                    continueProcessing = !_cancellationToken.IsCancellationRequested && concurrentWorkers == 0;
                    if (continueProcessing)
                    {
                        // if queue empty, then add slight pause while checking again before closing worker
                        try
                        {
                            // With the default 1-second interval, the worker checks the queue once
                            // more after a second. Comparing IsEmpty to false also ends the loop
                            // when Dispose has nulled the queue.
                            await Task.Delay(_Policy.OutputQueueCheckInterval, _cancellationToken.Token);
                            continueProcessing = _outputQueue?.IsEmpty == false;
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

        // call when canceled exceptions occur; this can be overridden in inherited classes to implement extra handling
        protected virtual void HandleCanceledException(string pipeName, string message, OperationCanceledException canceledEx)
        {

        }

        // call when invalid messages are received; this can be overridden in inherited classes to implement extra handling
        protected virtual void HandleInvalidMessage(string pipeName, string message, Exception ex = null)
        {
        }

        #region IDispose implementation

        /// <summary>
        /// Cancels first so workers, the server and pending sends stop, then drops queued messages
        /// without sending them.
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
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
