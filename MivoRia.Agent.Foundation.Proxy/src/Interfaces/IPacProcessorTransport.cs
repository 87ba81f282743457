/*
 * Sends one request to the PAC helper process and returns its raw reply bytes.
 */
namespace MivoRia.Agent.Foundation.Proxy.Interfaces
{
    public interface IPacProcessorTransport
    {
        byte[] CallProcessor(byte[] request);
    }
}
