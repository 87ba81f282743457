using System.Collections.Generic;

using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Indicates the a class is a policy source. <see cref="IPolicySource"/> classes are typically
    /// exported by an IoC container and resolved by the."<see cref="ISystemPolicy"/>". In order for
    /// the <see cref="IPolicySource"/> instances to be orderable in a chain each of these instances
    /// must export a <see cref="PolicySourcePriorityAttribute"/> string which indicates it placement
    /// within the chain.
    /// </summary>
    /// <remarks>
    /// Never call into IPolicyDictionary- or INativeDictionaryWrapper- interfaces from this class as this
    /// will result in deadlock because of how the Policy System works. You will lock against the policy
    /// system and it will lock against you (IPolicySource)</remarks>
    public interface IPolicySource
    {
        /// <summary>
        /// Returns the full policy source contents as an ordered list of key/value pairs. Any IPolicySource instance must
        /// be thread-safe for read/write access.
        /// </summary>
        /// <returns>The source's configuration</returns>
        IReadOnlyDictionary<string, string> GetPolicyConfiguration();
    }
}
