/*
 * Settings read by the named pipe transport: the local pipe name it connects to, and how long it
 * waits to connect.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Proxy.Interfaces
{
    [PolicyDescription("Policy settings providing named pipe information and other settings " +
                       "for the named pipe implementation of IPacProcessorTransport")]
    public interface IPacProcessorNamedPipeTransportPolicy
    {
        [PolicyDescription("Named pipe address to the PacProcessor.js instance")]
        string ProcessorPipeName { get; }
        /// <summary>
        /// Passed straight to the pipe's Connect call, so a negative value other than -1 makes the
        /// transport throw InvalidOperationException.
        /// </summary>
        [PolicyDescription("Timeout for PacProcessor.js interactions")]
        int ProcessorTimeoutMilliseconds { get; }
    }
}
