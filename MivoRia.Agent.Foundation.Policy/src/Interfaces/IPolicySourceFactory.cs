using System.Collections.Generic;

namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Policy source factory contract.
    /// </summary>
    public interface IPolicySourceFactory
    {
        /// <summary>
        /// Returns all resolved and executed Policy Databases sorted by their respective priority.
        /// </summary>
        IReadOnlyList<IPolicySource> CreatePolicySources();
    }
}
