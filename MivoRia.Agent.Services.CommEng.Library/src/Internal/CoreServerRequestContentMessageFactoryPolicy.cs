/*
 * Holds optional overrides for the host name, MAC address and activation token that
 * CoreServerRequestContentMessageFactory puts into Core request headers. Each one defaults to a
 * "not set" value: a null host name, MachineId.Invalid and ActivationToken.Invalid. The factory
 * checks for exactly these values and, when it finds them, uses the global activation token holder
 * instead.
 */
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

using AgentServices = MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal class CoreServerRequestContentMessageFactoryPolicy
        : Policy
        , ICoreServerRequestContentMessageFactoryPolicy
    {
        public string AgentMachineHostName { get; private set; } = Default.AgentMachineHostName;

        public MachineId AgentMachineMacAddress { get; private set; } = Default.AgentMachineMacAddress;

        public ActivationToken AgentMachineToken { get; private set; } = Default.AgentMachineToken;

        public CoreServerRequestContentMessageFactoryPolicy(
                ISystemPolicy systemPolicy
            , IPolicyDictionary policyDictionary) :
                base(systemPolicy, policyDictionary)
        {
        }

        private static class Default
        {
            /// <summary>
            /// default for a string constant is null, which the factory treats the same as a blank
            /// host name.
            /// </summary>
            public const string AgentMachineHostName = default;
            public static readonly MachineId AgentMachineMacAddress = MachineId.Invalid;
            public static readonly ActivationToken AgentMachineToken = AgentServices.ValueTypes.ActivationToken.Invalid;
        }
    }
}
