/*
 * Tunable settings for named-pipe channels: output worker limit, read buffer size, message
 * encoding and terminator, and the output-queue recheck interval.
 */
using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal interface INamedPipeMessageChannelPolicy
    {
        int MaxOutputWorkersCount { get; }
        int MaxPipeReadBufferSize { get; }

        string MessageEncoding { get; }

        string MessageTerminator { get; }

        TimeSpan OutputQueueCheckInterval { get; }
    }
}
