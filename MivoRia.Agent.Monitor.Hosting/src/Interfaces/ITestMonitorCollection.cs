/*
 * Exposes an enumerable of test monitor descriptions.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorCollection
    {
        IEnumerable<ITestMonitorInfo> MonitorsCollection { get; }
    }
}
