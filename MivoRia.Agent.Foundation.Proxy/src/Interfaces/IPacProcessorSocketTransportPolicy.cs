/*
 * Settings read by the Unix socket transport: the socket path it connects to, and separate read
 * and write timeouts. The transport casts each timeout to int before applying it to the stream.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Proxy.Interfaces
{
    [PolicyDescription("Policy settings providing named pipe information and other settings " +
                       "for the Unix socket implementation of IPacProcessorTransport")]
    public interface IPacProcessorSocketTransportPolicy
    {
        [PolicyDescription("Unix Domain socket path to the PacProcessor.js instance")]
        string ProcessorSocketPath { get; }
        /// <summary>
        /// Applies to every single read, so a reply that stalls longer than this fails partway
        /// through.
        /// </summary>
        [PolicyDescription("Timeout for PacProcessor.js reads")]
        Milliseconds ProcessorReadTimeout { get; }
        [PolicyDescription("Timeout for PacProcessor.js writes")]
        Milliseconds ProcessorWriteTimeout { get; }
    }
}
