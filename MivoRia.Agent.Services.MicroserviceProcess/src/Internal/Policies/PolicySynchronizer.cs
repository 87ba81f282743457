/*
 * Copies incoming policy entries into the shared policy dictionary, overwriting existing keys
 * through the indexer. The dictionary is stored as IPolicyDictionary but cast to
 * IPolicyDictionaryMutable on every sync, so an instance without that interface causes
 * InvalidCastException.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    internal class PolicySynchronizer : IPolicySynchronizer
    {
        protected IPolicyDictionary PolicyDictionary { get; }


        public PolicySynchronizer(IPolicyDictionary policyDictionary)
        {
            PolicyDictionary = policyDictionary;
        }


        public virtual void SynchronizePolicies(IReadOnlyDictionary<string, string> policyEntries)
        {
            if (policyEntries == null) throw new ArgumentNullException(nameof(policyEntries));

            var policyMutableDictionary = (IPolicyDictionaryMutable)PolicyDictionary;

            foreach (var pair in policyEntries)
            {
                policyMutableDictionary[pair.Key] = pair.Value;
            }
        }
    }
}
