/*
 * Help settings made of three format strings. Each defaults to a constant in the nested Default
 * class and can be replaced through its public setter. Construction only passes the system policy
 * and the policy dictionary to the base Policy.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    class HelpPolicy : Policy, IHelpPolicy
    {
        private static class Default
        {
            /// <summary>
            /// With "Foo" as the value, this yields "Foo.dll".
            /// </summary>
            public const string ServiceDllName = "{0}.dll";
            /// <summary>
            /// Example: with "Foo" as the value, this yields
            /// "MivoRia.Agent.Services.Foo.Library.dll".
            /// </summary>
            public const string ServiceLibraryDllName = "MivoRia.Agent.Services.{0}.Library.dll";
            /// <summary>
            /// Uses the '+' that .NET reflection puts between an outer type and a nested type, so
            /// "Foo" yields "Foo+Default".
            /// </summary>
            public const string DefaultClassNameFormat = "{0}+Default";
        }

        public string ServiceDllName { get; set; } = Default.ServiceDllName;

        public string ServiceLibraryDllName { get; set; } = Default.ServiceLibraryDllName;

        public string DefaultClassNameFormat { get; set; } = Default.DefaultClassNameFormat;

        public HelpPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
