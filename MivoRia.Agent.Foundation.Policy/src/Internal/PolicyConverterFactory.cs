/*
 * Keeps the converter list given at construction and returns that same list on every call; Policy
 * tries the converters in the list's order.
 */
using System.Collections.Generic;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal {
  internal class PolicyConverterFactory : IPolicyConverterFactory {
    private IReadOnlyList<IPolicyConverter> PolicyConverters { get; }

    public PolicyConverterFactory(IList<IPolicyConverter> policyConverters) {
      this.PolicyConverters = (IReadOnlyList<IPolicyConverter>)policyConverters;
    }

    public IReadOnlyList<IPolicyConverter> CreatePolicyConverters() {
      return this.PolicyConverters;
    }
  }
}
