#nullable enable
using SystemGmGlobalPolicyType = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.IGmGlobalPolicy;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for the global policy; the return type is an alias of IGmGlobalPolicy.
/// </summary>
internal interface IGmGlobalPolicyFactory
{
    /// <summary>
    /// Instantiates the instance of <see cref="SystemGmGlobalPolicyType"/> interface.
    /// </summary>
    /// <returns>Instance of <see cref="SystemGmGlobalPolicyType"/> interface.</returns>
    SystemGmGlobalPolicyType Create();
}
