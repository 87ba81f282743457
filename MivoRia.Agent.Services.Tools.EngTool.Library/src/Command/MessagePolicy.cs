/*
 * Policy that supplies the messages DLL file name. The value defaults to the nested Default
 * constant and can be replaced through the public setter. The constructor only forwards its
 * arguments to the base Policy.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    class MessagePolicy : Policy, IMessagePolicy
    {
        private static class Default
        {
            public const string MessagesDllName = "MivoRia.Agent.Services.Messages.dll";
        }

        public string MessagesDllName { get; set; } = Default.MessagesDllName;

        public MessagePolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
