using System.Collections.Generic;

using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Writable counterpart of the policy dictionary, with set access through the indexer.
    /// </summary>
    public interface IPolicyDictionaryMutable
    {
        /// <summary>
        /// The mutable value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value.</param>
        string this[string key] { get; set; }

        /// <summary>
        /// Gets a collection with all policy key/value pairs
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetEnumerable();
    }
}
