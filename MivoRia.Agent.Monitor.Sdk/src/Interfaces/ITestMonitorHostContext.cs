using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// What the host gives each monitor at Initialize: its policy, logging, timing and the shared
    /// services.
    /// </summary>
    public interface ITestMonitorHostContext
    {
        ITestMonitorPolicy Configuration { get; }

        IExecutionEnvironment ExecEnvironment { get; }

        IDictionary<string, string> GenericRepository { get; }

        ILoggerServices Logger { get; }

        IMetricsPublisher MetricsPublisher { get; }

        ITimingProvider TimingProvider { get; }
    }

    /// <summary>
    /// Adds the data cache, where large response data is kept outside memory.
    /// </summary>
    public interface ITestMonitorHostContext2 : ITestMonitorHostContext
    {
        IDataCacheProvider DataCacheProvider { get; }
    }

    /// <summary>
    /// Describes the process that hosts the monitors.
    /// </summary>
    public interface IExecutionEnvironment
    {
    }

    /// <summary>
    /// Receives metrics that a monitor publishes outside its test results.
    /// </summary>
    public interface IMetricsPublisher
    {
    }

    /// <summary>
    /// Raised when a test session sends a control message to its host.
    /// </summary>
    public interface IHostControlEvents
    {
        event System.EventHandler<HostControlEventArgs> OnSendControlMessage;

        void Invoke(object sender, HostControlEventArgs args);
    }

    /// <summary>
    /// The per-monitor policy: settings by name, the monitor's data directory and the key prefix
    /// of its settings.
    /// </summary>
    public interface ITestMonitorPolicy
    {
        string this[string policyName] { get; }

        string DataDirectory { get; }

        string PolicyKeyPrefix { get; }
    }

    public interface ITestMonitorPolicy2 : ITestMonitorPolicy
    {
        IEnumerable<KeyValuePair<string, string>> PolicyDictionary { get; }
    }
}
