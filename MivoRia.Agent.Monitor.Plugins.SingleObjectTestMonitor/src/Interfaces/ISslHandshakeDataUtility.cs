using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface ISslHandshakeDataUtility
    {
        /// <summary>
        /// Tries to extract the expire date from the ssl data.
        /// SSL data must contains "CERT Expire date" string at the end of structure. 
        /// </summary>
        bool TryExtractExpireDate(string sslData, out DateTime expireDate);
    }
}
