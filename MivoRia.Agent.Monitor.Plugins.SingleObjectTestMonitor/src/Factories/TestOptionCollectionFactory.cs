using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class TestOptionCollectionFactory
{
    /// <summary>
    /// Returns a new, separate collection on each call.
    /// </summary>
    public static ITestOptionCollection Create()
    {
        return new TestOptionCollection();
    }
}
