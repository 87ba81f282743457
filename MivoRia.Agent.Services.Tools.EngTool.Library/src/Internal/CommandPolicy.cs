using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Defines the <see cref="CommandPolicy" />
    /// </summary>
    internal class CommandPolicy : Policy, Services.Tools.EngTool.Library.Policies.ICommandPolicy
    {
        /// <summary>
        /// The policy discoverer requires this nested class. Without it, the type is not treated as
        /// a policy.
        /// </summary>
        private static class Default
        {
            public const string CommandName = "";
        }

        /// <summary>
        /// The name of the command this policy is associated with
        /// </summary>
        public string CommandName { get; protected set; } = Default.CommandName;

        /// <summary>
        /// Passes null as the third base argument, as the other policy types here also do.
        /// </summary>
        public CommandPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
