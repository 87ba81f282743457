namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    /// <summary>
    /// The base implementation for policy source
    /// </summary>
    internal abstract class PolicySourceBase
    {

        protected virtual bool IsValidPolicyKey(string key)
        {
            // Assumes key is not null; a null key throws here.
            var delimiterIndex = key.IndexOf(SystemPolicy._DefaultConfigurationEntryPolicyValueDelimiter);

            // all keys except "ActiveConfigurationEnvironment" must be prefixed
            if (delimiterIndex > 0 && delimiterIndex < key.Length - 1)
                return true;
            // Exact, case-sensitive match; this is the only key accepted without a prefix.
            if (key == "ActiveConfigurationEnvironment")
                return true;
            // A delimiter at the first or last position counts as invalid, so both prefix and name
            // must be non-empty.
            return false;
        }
    }
}
