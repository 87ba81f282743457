using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces
{
    /// <summary>
    /// Masks secrets (passwords, tokens) in text before it is logged.
    /// </summary>
    public interface IScrubber
    {
        /// <summary>
        /// Returns the data with every occurrence of each non-empty secret replaced by a mask; null
        /// data or no secrets return the data unchanged.
        /// </summary>
        string ScrubData(string data, IReadOnlyList<string> secrets);
    }
}
