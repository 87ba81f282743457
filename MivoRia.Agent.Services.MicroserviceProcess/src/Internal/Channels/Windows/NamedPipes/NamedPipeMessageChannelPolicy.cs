/*
 * Holds the tuning values used by the named pipe channel, server and client: the output worker
 * limit, the read buffer size, the interval at which an idle output worker rechecks the queue, and
 * whether enqueue and send logging is on. Each property starts from the nested Default values and
 * has a private setter.
 */
using System;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Channels.Windows.NamedPipes
{
    internal class NamedPipeMessageChannelPolicy : Policy, INamedPipeMessageChannelPolicy
    {
        /// <summary>
        /// Policy singleton default property values.
        /// </summary>
        static class Default
        {
            /// <summary>
            /// A post whose increment of the worker count reaches this value starts no worker.
            /// </summary>
            public const int MaxOutputWorkersCount = 5;
            /// <summary>
            /// 80 * 1024 = 81920 bytes, the size of the new buffer that NamedPipeServer allocates
            /// for each read.
            /// </summary>
            public const int MaxPipeReadBufferSize = 80 * 1024;
            public static readonly TimeSpan OutputQueueCheckInterval = new TimeSpan(0, 0, 1);
            public static bool EnableLogging = false; // Normally we don't want this!
        }

        public int MaxOutputWorkersCount { get; private set; } = Default.MaxOutputWorkersCount;
        public int MaxPipeReadBufferSize { get; private set; } = Default.MaxPipeReadBufferSize;
        public TimeSpan OutputQueueCheckInterval { get; private set; } = Default.OutputQueueCheckInterval;

        public bool EnableLogging
        {
            get; private set;
        } = Default.EnableLogging;

        public NamedPipeMessageChannelPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
