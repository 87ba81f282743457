using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class TimingConverterFactory
{
    /// <summary>
    /// A new converter per call, bound to the given timing provider.
    /// </summary>
    public static ITimingConverter Create(ITimingProvider timingProvider)
    {
        return new TimingConverter(timingProvider);
    }
}
