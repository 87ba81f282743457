/*
 * Policy supplying the agent machine's host name, a MachineId used as its MAC address, and its
 * activation token for request content.
 */
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface ICoreServerRequestContentMessageFactoryPolicy
{
    string AgentMachineHostName { get; }

    MachineId AgentMachineMacAddress { get; }

    ActivationToken AgentMachineToken { get; }
}
