using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Defines the <see cref="EngtoolOptionsPolicy" />
    /// </summary>
    internal class EngtoolOptionsPolicy : Policy, Services.Tools.EngTool.Library.Policies.IEngtoolOptionsPolicy
    {
        /// <summary>
        /// The policy discoverer requires this nested "Default" class. Without it, the policy
        /// cannot be found by name.
        /// </summary>
        private static class Default
        {
            public const string EngToolOptionsName = "";
        }

        /// <summary>
        /// The name of the engtool options
        /// </summary>
        public string EngToolOptionsName { get; protected set; } = Default.EngToolOptionsName;

        /// <summary>
        /// Passes null for the third base argument, like the other policies in this library.
        /// </summary>
        public EngtoolOptionsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
