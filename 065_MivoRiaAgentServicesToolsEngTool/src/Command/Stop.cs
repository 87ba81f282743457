using Autofac;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    /// <summary>
    /// Execute only reports that stop is not implemented.
    /// </summary>
    [CommandDescription("TODO: stop a microservice")]
    class Stop : BaseCommand
    {
        private ILifetimeScope Scope { get; }

        private IMicroserviceDirectory MicroserviceDirectory { get; }

        private IWriter Writer { get; }

        public Stop(IMessagingProvider messagingProvider, ILifetimeScope scope, IMicroserviceDirectory microserviceDirectory, IWriter writer)
        {
            Scope = scope;
            MicroserviceDirectory = microserviceDirectory;
            Writer = writer;
            // Building this command opens an outbound-only channel named after this process's own
            // address plus ".Output".
            var channel = messagingProvider.OpenChannel($"{MicroserviceAddress.Self.Value}.Output", ChannelDirectionFlags.OutboundOnly);
        }

        public override void Execute()
        {
            Writer.WriteLine("stop: NOT YET IMPLEMENTED");
        }
    }
}
