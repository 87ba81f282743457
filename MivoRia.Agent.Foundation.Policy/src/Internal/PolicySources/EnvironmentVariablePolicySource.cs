/*
 * Reads the process environment variables, keeps only those whose names pass IsValidPolicyKey, and
 * returns them as this source's policy configuration. It carries Priority90 and no platform
 * attribute, so it is registered for every platform. The result is cached after the first
 * successful read.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    [PolicySourcePriority(PolicySourcePriority.Priority90)]
    internal class EnvironmentVariablePolicySource : PolicySourceBase, IPolicySource
    {
        private IReadOnlyDictionary<string, string> _policyConfig;

        #region IPolicySource implementation

        public IReadOnlyDictionary<string, string> GetPolicyConfiguration()
        {
            // After the first successful read, later changes to the environment are not seen.
            if (_policyConfig != null)
                return _policyConfig;

            var policyConfigs = new Dictionary<string, string>();

            try
            {
                // Get all environment variables..
                IDictionary envVariables =
                        System.Environment.GetEnvironmentVariables(System.EnvironmentVariableTarget.Process);
                foreach (DictionaryEntry entry in envVariables)
                {
                    // Process environment variable names and values are strings, so these casts
                    // hold.
                    var key = (string)entry.Key;

                    if (!IsValidPolicyKey(key))
                    {
                        continue;
                    }
                    policyConfigs.Add(key, (string)entry.Value);
                }
            }
            catch (SecurityException securityEx)
            { // Can not access environment variables due to permissions issues..
                // A permission failure is turned into InvalidDataException, which both
                // PolicyDictionary and SystemPolicy catch so they can skip this source.
                throw new InvalidDataException("Issue getting environment variables for EnvironmentVariablePolicySource", securityEx);
            }
            // The cache is set only after a successful read, so a failed read is tried again on
            // the next call.
            _policyConfig = policyConfigs;
            return policyConfigs;
        }


        #endregion
    }
}
