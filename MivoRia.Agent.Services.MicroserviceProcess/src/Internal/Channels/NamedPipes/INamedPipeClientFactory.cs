/*
 * Contract for producing the pipe clients that send outgoing messages.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal interface INamedPipeClientFactory
    {
        INamedPipeClient Create();

    }
}
