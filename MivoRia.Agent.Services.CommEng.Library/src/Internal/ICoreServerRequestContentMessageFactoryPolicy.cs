namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
    using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

    /// <summary>
    /// Policy settings used to control and configure the <see cref="ICoreServerRequestContentMessageFactory"/> implementations.
    /// </summary>
    internal interface ICoreServerRequestContentMessageFactoryPolicy
    {
        /// <summary>
        /// Gets the overridden agent machine hostname (machine name) to use on all server requests.
        /// </summary>
        string AgentMachineHostName { get; }

        /// <summary>
        /// Gets the overridden agent machine MAC address to use on all server requests.
        /// </summary>
        MachineId AgentMachineMacAddress { get; }

        /// <summary>
        /// Gets the overridden agent machine token to use on all server requests.
        /// </summary>
        ActivationToken AgentMachineToken { get; }
    }
}
