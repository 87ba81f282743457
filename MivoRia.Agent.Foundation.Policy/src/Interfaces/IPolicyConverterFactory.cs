using System.Collections.Generic;

namespace MivoRia.Agent.Foundation.Policy.Interfaces
{
    /// <summary>
    /// Converter factory contract.
    /// </summary>
    public interface IPolicyConverterFactory
    {
        /// <summary>
        /// Responsible for building/interchanging <see cref="IPolicyConverter"/>
        /// </summary>
        IReadOnlyList<IPolicyConverter> CreatePolicyConverters();
    }
}
