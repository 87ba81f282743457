/*
 * Returns the one IPacProcessor supplied at construction, so every CreatePacProcessor call hands
 * back that same instance rather than a new processor.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class CommonPacProvider : IPacServicesProvider
    {
        private IPacProcessor _pacProcessor;

        public CommonPacProvider(IPacProcessor pacProcessor)
        {
            _pacProcessor = pacProcessor;
        }

        public IPacProcessor CreatePacProcessor()
        {
            return _pacProcessor;
        }
    }
}
