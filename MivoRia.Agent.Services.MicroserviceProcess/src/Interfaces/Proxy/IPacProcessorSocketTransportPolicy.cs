/*
 * Declares the settings a Unix domain socket transport to the PAC evaluator reads: the socket file
 * path, plus separate read and write timeouts held as Milliseconds values rather than plain
 * integers.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    [PolicyDescription("Policy settings providing named pipe information and other settings for the Unix socket implementation of IPacProcessorTransport")]
    public interface IPacProcessorSocketTransportPolicy
    {
        [PolicyDescription("Unix Domain socket path to the PacProcessor.js instance")]
        string ProcessorSocketPath { get; }

        [PolicyDescription("Timeout for PacProcessor.js reads")]
        Milliseconds ProcessorReadTimeout { get; }

        [PolicyDescription("Timeout for PacProcessor.js writes")]
        Milliseconds ProcessorWriteTimeout { get; }
    }
}
