using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    /// <summary>
    /// Session policy that carries the CTM timeout for one run.
    /// </summary>
    internal interface IGmTestSessionPolicy : ISessionPolicy
    {
        /// <summary>
        /// The time until the CTM is forced to timeout
        /// </summary>
        Seconds CtmTimeout { get; }
    }
}
