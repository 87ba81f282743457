/*
 * Contract for listening on a named pipe and passing each received byte block to a callback.
 */
using System;
using System.Threading;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal interface INamedPipeServer
    {
        void Start(string pipeName, Action<byte[]> dataReceiverFn, CancellationToken cancellationToken);
    }
}
