/*
 * Asks the microservice named by the context to stop. Execute resolves a stop message from the
 * Autofac scope, passing the target address as a typed constructor argument. It then opens the
 * target's Control channel for broadcast output and posts the message. Finally it reports the
 * message type id and the channel name through the writer.
 */
using Autofac;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    /// <summary>
    /// Posts a stop message on the target service's Control channel; its HandleStopMessage stops it.
    /// </summary>
    [CommandDescription("TODO: stop a microservice")]
    class Stop : BaseCommand
    {
        private ILifetimeScope Scope { get; }

        private IMicroserviceDirectory MicroserviceDirectory { get; }

        private IWriter Writer { get; }

        private IMessagingProvider MessagingProvider { get; }

        private IContextPolicy ContextPolicy { get; }

        public Stop(IMessagingProvider messagingProvider, ILifetimeScope scope, IMicroserviceDirectory microserviceDirectory, IWriter writer, IContextPolicy contextPolicy)
        {
            MessagingProvider = messagingProvider;
            ContextPolicy = contextPolicy;
            Scope = scope;
            MicroserviceDirectory = microserviceDirectory;
            Writer = writer;
            // Opens this process's own Output channel, named from MicroserviceAddress.Self, when
            // the command is constructed and before any Execute call.
            var channel = messagingProvider.OpenChannel($"{MicroserviceAddress.Self.Value}.Output", ChannelDirectionFlags.Output);
        }

        public override void Execute()
        {
            // Control messages carry the receiving service as owner: "TestEng:StopMessage".
            var target = new MicroserviceAddress(ContextPolicy.ContextName);
            // TypedParameter makes Autofac supply target to the IStopMessage constructor's
            // MicroserviceAddress parameter instead of resolving one from the container.
            var stopMessage = Scope.Resolve<IStopMessage>(new TypedParameter(typeof(MicroserviceAddress), target));
            // The channel name is the target address, a dot, and the standard Control channel
            // name; Broadcast is added to the Output direction.
            var controlChannel = MessagingProvider.OpenChannel($"{target.Value}.{StandardChannels.Control}", ChannelDirectionFlags.Output | ChannelDirectionFlags.Broadcast);
            controlChannel.PostMessage(stopMessage);
            Writer.WriteLine($"stop: {stopMessage.TypeId} posted to {controlChannel.Name}");
        }
    }
}
