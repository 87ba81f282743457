/*
 * Opens and closes message channels for the current operating system. OpenChannel resolves a
 * channel from the container scope, keyed by the OS type id, and records it in ActiveChannelTable.
 * CloseChannel removes a recorded channel and disposes it. The table is concurrent, so channels
 * can be opened and closed from several threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Messaging;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels
{
    internal class TransportMessagingProvider : IMessagingProvider2
    {
        private IContainerScopeProvider _container;
        private IOperatingSystemInfo _osInfo;

        /// <summary>
        /// Table of IMessageChannel instances with unique names. Newly opened channel instances
        /// go into this table before being returned to the caller so that subsequent channel requests
        /// can be checked to ensure that the client service hasn't unintentionally recreated the same
        /// channel redundantly. Closed channels are removed from this table.
        /// </summary>
        protected ConcurrentDictionary<IMessageChannel, bool> ActiveChannelTable { get; } = new ConcurrentDictionary<IMessageChannel, bool>();

        public TransportMessagingProvider(IContainerScopeProvider container, IOperatingSystemInfo osInfo)
        {
            _container = container;
            _osInfo = osInfo;
        }

        /// <summary>
        /// Returns a snapshot list of the keys, so a list already handed out does not change when
        /// channels are later opened or closed.
        /// </summary>
        public IReadOnlyList<IMessageChannel> ActiveChannels { get => ActiveChannelTable.Keys.ToList(); }

        public virtual IMessageChannel OpenChannel(string channelName, ChannelDirectionFlags channelDirections)
        {
            // The key is the OS type id as a string. The name and the directions are passed as
            // typed parameters, which Autofac matches by type to the channel's constructor.
            IMessageChannel channel = _container.GlobalScope.ResolveKeyed<IMessageChannel>(
                _osInfo.TypeId.ToString(), new TypedParameter(typeof(string), channelName), new TypedParameter(channelDirections.GetType(), channelDirections));

            // The table is keyed by the channel object itself, so this check compares instances by
            // the channel's own equality, not by name.
            if (!ActiveChannelTable.TryAdd(channel, true))
            {
                throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE! The channel with the name \"{channelName}\" is already open and present in the internal {nameof(ActiveChannelTable)} "
                    + $"dictionary. This indicates there is one or more programming errors with message channel usage.");
            }

            return channel;
        }

        public virtual void CloseChannel(IMessageChannel channel)
        {
            if (null == channel)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // A channel that is unknown or already closed is not disposed. Removal comes before
            // Dispose, so the channel has left the table even if Dispose throws.
            if (!ActiveChannelTable.TryRemove(channel, out var found))
            {
                throw new System.IO.InvalidDataException($"INTERNAL INTEGRITY FAILURE! Attempting to close unknown channel \"{channel.Name}\" that does not exist in the internal {nameof(ActiveChannelTable)} dictionary. "
                    + $"This indicates there is one or more programming errors with message channel usage.");
            }

            channel.Dispose();
        }
    }
}
