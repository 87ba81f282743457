/*
 * Contract for producing the servers that listen for incoming messages.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal interface INamedPipeServerFactory
    {
        INamedPipeServer Create();
    }
}
