/*
 * Contract for sending one byte message to a named pipe, honoring cancellation.
 */
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal interface INamedPipeClient
    {
        void SendMessage(string serverName, byte[] messageBytes, CancellationToken cancellationToken);
    }
}
