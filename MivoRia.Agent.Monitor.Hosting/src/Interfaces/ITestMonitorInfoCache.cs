/*
 * Maps an assembly key to a list of monitor descriptions, offering both an indexer and a
 * Try-pattern lookup.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorInfoCache
    {
        IList<ITestMonitorInfo> this[string assemblyKey] { get; set; }

        bool TryGetInfo(string assemblyKey, out IList<ITestMonitorInfo> monitorInfoList);
    }
}
