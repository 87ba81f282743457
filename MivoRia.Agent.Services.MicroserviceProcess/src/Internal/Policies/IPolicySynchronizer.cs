using System.Collections.Generic;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    /// <summary>
    /// Coordinator interface for microservice policy instance synchronizers.
    /// </summary>
    internal interface IPolicySynchronizer
    {
        /// <summary>
        /// Synchronize microservice policies with the specified key/value pair dictionary.
        /// </summary>
        /// 
        /// <param name="policyEntries">The dictionary of key/value pairs to synchronize</param>
        /// 
        void SynchronizePolicies(
            IReadOnlyDictionary<string, string> policyEntries
        );
    }
}
