using System.Collections.Generic;

using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources.Default
{
    /// <summary>
    /// Policy source which sources policies from an a json file. This class must be thread-safe for reads.
    /// </summary>
    [PolicySourcePriority(PolicySourcePriority.First)]
    internal class JsonConfigFilePolicySource : IPolicySource
    {
        /// <summary>
        /// Held as passed in; reads return the same instance, so thread safety depends on the
        /// caller's dictionary.
        /// </summary>
        private IReadOnlyDictionary<string, string>  _configurationSettings;

        public JsonConfigFilePolicySource(IReadOnlyDictionary<string, string> configSettings)
        {
            _configurationSettings = configSettings;
        }

        /// <summary>
        /// Returns the supplied settings unchanged, including null if null was passed.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetPolicyConfiguration() => _configurationSettings;
    }
}
