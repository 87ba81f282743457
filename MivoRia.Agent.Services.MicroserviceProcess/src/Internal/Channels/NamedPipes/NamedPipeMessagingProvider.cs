/*
 * Opens message channels by resolving IMessageChannel from the container's global scope. The name
 * and direction flags are passed as typed parameters, matched by type to the channel constructor's
 * string and ChannelDirectionFlags arguments, while the container supplies the rest. Each opened
 * channel is added to a list exposed read-only as ActiveChannels, and nothing here ever removes
 * one.
 */
using Autofac;
using Autofac.Core;
using MivoRia.Agent.Foundation.Container;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal class NamedPipeMessagingProvider : IMessagingProvider
    {
        public NamedPipeMessagingProvider(IContainerScopeProvider container)
        {
            _container = container;
        }

        private IContainerScopeProvider _container;
        private List<IMessageChannel> _activeChannelsList = new List<IMessageChannel>();
        public IReadOnlyList<IMessageChannel> ActiveChannels => _activeChannelsList;

        public IMessageChannel OpenChannel(string channelName, ChannelDirectionFlags channelDirections)
        {
            var channel = _container.GlobalScope.Resolve<IMessageChannel>(new Parameter[]
            {
                new TypedParameter(typeof(string), channelName),
                new TypedParameter(channelDirections.GetType(), channelDirections)
            });

            _activeChannelsList.Add(channel);
            return channel;
        }
    }
}
