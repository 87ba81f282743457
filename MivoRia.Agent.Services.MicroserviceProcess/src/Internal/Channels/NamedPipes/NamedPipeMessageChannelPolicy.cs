/*
 * Supplies the named-pipe channel settings, each starting from a built-in default.
 */
using MivoRia.Agent.Foundation.Policy;
using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.NamedPipes
{
    internal class NamedPipeMessageChannelPolicy : Policy, INamedPipeMessageChannelPolicy
    {
        public NamedPipeMessageChannelPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary, null)
        {
        }

        public int MaxOutputWorkersCount { get; private set; } = Default.MaxOutputWorkersCount;
        public int MaxPipeReadBufferSize { get; private set; } = Default.MaxPipeReadBufferSize;
        public string MessageEncoding { get; private set; } = Default.MessageEncoding;
        public string MessageTerminator { get; private set; } = Default.MessageTerminator;
        public TimeSpan OutputQueueCheckInterval { get; private set; } = Default.OutputQueueCheckInterval;

        /// <summary>
        /// Defaults: at most 5 concurrent output workers, an 81920-byte read buffer, UTF-8 text, a
        /// CRLF terminator appended after each serialized message, and a one-second wait before an
        /// idle output worker rechecks the queue.
        /// </summary>
        private static class Default
        {
            public const int MaxOutputWorkersCount = 5;
            public const int MaxPipeReadBufferSize = 81920;
            public const string MessageEncoding = "utf-8";
            public const string MessageTerminator = "\r\n";
            public static readonly TimeSpan OutputQueueCheckInterval = new TimeSpan(0, 0, 1);
        }
    }
}
