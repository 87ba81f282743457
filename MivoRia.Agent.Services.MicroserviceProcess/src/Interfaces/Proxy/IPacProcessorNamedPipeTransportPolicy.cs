/*
 * Declares the settings a named pipe transport to the PAC evaluator reads: which pipe to open on
 * the local machine and how long to wait for it.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    [PolicyDescription("Policy settings providing named pipe information and other settings for the named pipe implementation of IPacProcessorTransport")]
    public interface IPacProcessorNamedPipeTransportPolicy
    {
        [PolicyDescription("Named pipe address to the PacProcessor.js instance")]
        string ProcessorPipeName { get; }

        [PolicyDescription("Timeout for PacProcessor.js interactions")]
        int ProcessorTimeoutMilliseconds { get; }
    }
}
