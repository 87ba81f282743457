using System.Collections.Generic;

using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Policy
{
    /// <summary>
    /// A thread-safe key/value policy dictionary interface. The Agent Foundation uses string keys and string values
    /// for policy.
    /// </summary>
    public interface IPolicyDictionary
    {
        /// <summary>
        /// Retrieves the value associated with the specified key. Returns empty string if no setting with
        /// <paramref name="key"/> exists.
        /// </summary>
        /// <param name="key">The key of the value to retrieve.</param>
        string this[string key] { get; }


        /// <summary>
        /// Yields the key/value pairs; callers should not rely on a particular order.
        /// </summary>
        IEnumerable<KeyValuePair<string,string>> GetEnumerable();
    }
}
