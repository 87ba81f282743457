/*
 * Creates a host context from a monitor policy and an optional string-to-string dictionary, which
 * is null when the caller omits it.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorHostContextFactory
    {
        ITestMonitorHostContext Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository = null);
    }
}
