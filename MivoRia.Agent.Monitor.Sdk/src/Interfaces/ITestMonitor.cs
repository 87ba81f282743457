using System.Threading;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// A monitor plug-in. Hosting creates it by its parameterless constructor, hands it the
    /// providers it asks for through <see cref="IRequiresProvider{T}"/>, calls Initialize once and
    /// then indexes it by each of its scheme ids.
    /// </summary>
    public interface ITestMonitor
    {
        string Name { get; }

        string[] SchemeIds { get; }

        void Initialize(ITestMonitorHostContext hostContext);

        ICommandExecutorSession CreateTestSession(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Marks a plug-in that needs a provider of type T; Hosting sets it before Initialize.
    /// </summary>
    public interface IRequiresProvider<T>
    {
        T Provider { get; set; }
    }
}
