#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for session policies; each policy is built from the desired capabilities passed
/// to Create.
/// </summary>
internal interface IGmTestSessionPolicyFactory
{
    /// <summary>
    /// Creates an instance of a general monitor test session policy.
    /// </summary>
    /// <param name="desiredCapabilities">An instance of a desired capabilities object.</param>
    /// <returns>An instance of a general monitor test session policy.</returns>
    IGmTestSessionPolicy Create(ITestMonitorCapabilities desiredCapabilities);
}
