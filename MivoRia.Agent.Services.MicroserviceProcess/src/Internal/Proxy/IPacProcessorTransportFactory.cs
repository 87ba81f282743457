/*
 * Declares a factory that supplies the transport PacProcessor uses to reach the evaluator.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    public interface IPacProcessorTransportFactory
    {
        IPacProcessorTransport Create();
    }
}
