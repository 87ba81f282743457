using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Defines the <see cref="ContextPolicy" />
    /// </summary>
    internal class ContextPolicy : Policy, Policies.IContextPolicy
    {
        /// <summary>
        /// The policy discoverer requires this nested class, so removing it hides the type from
        /// lookup.
        /// </summary>
        private static class Default
        {
            public const string ContextName = "";
        }

        /// <summary>
        /// The name of the test context
        /// </summary>
        public string ContextName { get; protected set; } = Default.ContextName;

        /// <summary>
        /// Built from the system policy and policy dictionary, with null for the third base
        /// argument.
        /// </summary>
        public ContextPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
