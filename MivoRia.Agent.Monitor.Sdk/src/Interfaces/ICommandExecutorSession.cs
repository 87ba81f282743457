using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// One test run of a monitor: WebDriver commands are executed against its session and
    /// EndSession hands back the test results.
    /// </summary>
    public interface ICommandExecutorSession : IDisposable
    {
        /// <summary>
        /// Older plug-ins (Wi-Fi, SMTP, IMAP) predate this member and start sessions only through
        /// <see cref="ICommandExecutorSessionTemporary"/>.
        /// </summary>
        IWebDriverSession BeginSession(CancellationToken cancellationToken) => throw new NotSupportedException();

        IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command);

        ITestResults EndSession();
    }

    /// <summary>
    /// The direct path of the legacy agent: a session initialized straight from capabilities.
    /// </summary>
    public interface ICommandExecutorSessionTemporary
    {
        IWebDriverSession BeginSession(ITestMonitorCapabilities desiredCapabilities = null);
    }

    public interface ICommandExecutorSessionFactory<in TContext>
    {
        ICommandExecutorSession Create(TContext monitorContext, CancellationToken cancellationToken);
    }

    public interface IMonitorTestSessionFactory<in TContext>
    {
        IWebDriverSession Create(TContext context, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The services a plug-in's sessions share.
    /// </summary>
    public interface IMonitorContext
    {
        ITestMonitorHostContext HostContext { get; }

        ILoggerServices LoggerServices { get; }

        ITimingProvider TimingProvider { get; }
    }

    /// <summary>
    /// Marks the per-session settings object of a plug-in.
    /// </summary>
    public interface ISessionPolicy
    {
    }

    /// <summary>
    /// Runs the test for one URL and returns its metrics.
    /// </summary>
    public interface IUrlProcessor<TMetrics, in TPolicy>
    {
        System.Collections.Generic.IReadOnlyList<TMetrics> Process(Uri url, TPolicy sessionPolicy, CancellationToken cancellationToken);
    }
}
