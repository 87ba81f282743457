/*
 * Implements IJsonProxyConfigPolicySource with a proxy configuration request that does nothing.
 */
using Newtonsoft.Json;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Legacy;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Proxy
{
    class DummyJsonProxyConfigPolicySource : IJsonProxyConfigPolicySource
    {
        /// <summary>
        /// Returns at once without requesting any data.
        /// </summary>
        public void RequestProxyConfigData()
        {

        }
    }
}
