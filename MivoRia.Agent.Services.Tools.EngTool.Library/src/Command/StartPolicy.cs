/*
 * Policy that holds the .NET command name. It is "dotnet" by default and can be replaced through
 * the public setter. The constructor only forwards its arguments to the base Policy.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    class StartPolicy : Policy, IStartPolicy
    {
        private static class Default
        {
            public const string DotNetCommandName = "dotnet";
        }

        public string DotNetCommandName { get; set; } = Default.DotNetCommandName;

        public StartPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
