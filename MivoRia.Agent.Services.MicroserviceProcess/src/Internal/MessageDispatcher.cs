using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    /// <summary>
    /// Routes each message by destination address to an output channel, caching one channel per
    /// address. The cache is seeded from the provider's already-open output channels.
    /// </summary>
    internal class MessageDispatcher
        : IMessageDispatcher
    {
        /// <summary>
        /// Concurrent dictionary, so reads and writes may overlap across threads. Through
        /// IDictionary, Add still throws on a duplicate key.
        /// </summary>
        private IDictionary <MicroserviceAddress, IMessageChannel> _outputChannelTable = new ConcurrentDictionary <MicroserviceAddress, IMessageChannel> ();

        private IMessagingProvider _MessagingProvider { get; set; }

        public void DeliverMessage (IMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof (message));

            // The first message to an unknown address opens and caches an Operations channel,
            // which later messages to that address reuse.
            if (!_outputChannelTable.TryGetValue (message.Destination, out var channel))
            {
                channel = OpenOperationsChannel (message.Destination);
            }

            channel.PostMessage (message);
        }

        /// <summary>
        /// The table is built once, here. Channels the provider opens afterwards enter it only when
        /// a message for their address arrives.
        /// </summary>
        public MessageDispatcher (IMessagingProvider messagingProvider)
        {
            _MessagingProvider = messagingProvider ?? throw new ArgumentNullException (nameof (messagingProvider));

            BuildChannelTable (messagingProvider);
        }

        public virtual IMessageChannel OpenOperationsChannel (MicroserviceAddress destination)
        {
            // Rejected before a channel named after the invalid address can be opened.
            if (destination == MicroserviceAddress.Invalid)
                throw new ArgumentException ("Invalid microservice address: " + destination.Value + ".", nameof (destination));

            var returnValue = _MessagingProvider.OpenChannel ($"{destination.Value}.{StandardChannels.Operations}", ChannelDirectionFlags.Output);

            // The indexer replaces any existing entry for this address.
            _outputChannelTable [destination] = returnValue;

            return returnValue;
        }

        private void BuildChannelTable (IMessagingProvider messagingProvider)
        {
            if (messagingProvider == null)
                throw new ArgumentNullException (nameof (messagingProvider));

            // Only Output-direction channels named Operations or Output qualify, at most one per
            // address, or the build fails.
            foreach (var channel in messagingProvider.ActiveChannels)
            {
                // Here we need to build the routable endpoints. It's local endpoints that are important, not remote ones.
                // Thus, we look for 'output'-type channels with valid names. The valid names are made up of a service address
                // prefix, followed by the channel type name (in most cases) which is 'Output' for us here.

                // NOTE: Unexpected condition here. Integrity check says this shouldn't happen.
                // If it does, things are going to go off badly.

                if (channel == null)
                    throw new InvalidOperationException ("INTEGRITY FAILURE - null channel in ActiveChannels list.");

                // We're only concerned with the local action channels.

                if (!channel.Flags.HasFlag (ChannelDirectionFlags.Output))
                    continue;

                var (channelType, microserviceName) = TemporaryRecoverChannelIdAndAddressFromChannelName (channel.Name);

                if (channelType != StandardChannels.Operations && channelType != StandardChannels.Output)
                    continue;

                // Checked before Add so a duplicate fails with a message naming both channels.
                if (_outputChannelTable.TryGetValue (microserviceName, out var existingChannel))
                    throw new InvalidOperationException ($"INTEGRITY FAILURE - an Output-style channel for component "  +
                                                         $"'{microserviceName}' is already in the channel table ({existingChannel.Name}). " +
                                                          "Attempting to add '" + channel.Name + "' to the table. Make certain that there is no more than 1 of each " +
                                                          "'Operations(Output)' or 'Output(Output)'channel open per message destination component.");

                _outputChannelTable.Add (microserviceName, channel);
            }
        }

        /// <summary>
        /// Expects "&lt;address&gt;.&lt;channel&gt;": "svc.Output" gives (Output, "svc"). A name
        /// without a dot throws IndexOutOfRangeException, an unknown channel part makes Enum.Parse
        /// throw, and text after a second dot is ignored.
        /// </summary>
        private (StandardChannels channel, MicroserviceAddress address) TemporaryRecoverChannelIdAndAddressFromChannelName (string channelName)
        {
            var separated = channelName.Split ('.');

            var channel = (StandardChannels)Enum.Parse (typeof (StandardChannels), separated [1]);

            var componentName = separated [0];

            var address = new MicroserviceAddress (componentName);

            return (channel, address);
        }
    }
}
