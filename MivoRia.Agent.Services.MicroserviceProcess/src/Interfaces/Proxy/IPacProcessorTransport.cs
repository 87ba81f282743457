/*
 * Declares a single request-reply exchange of raw bytes with the PAC evaluator.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    public interface IPacProcessorTransport
    {
        byte[] CallProcessor(byte[] request);
    }
}
