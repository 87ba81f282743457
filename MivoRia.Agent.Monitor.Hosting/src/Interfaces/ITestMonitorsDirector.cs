/*
 * Reports whether a monitor is available for a URL and opens a command executor session for a
 * monitor scheme id under a cancellation token; the director is disposable.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorsDirector : IDisposable
    {
        bool IsMonitorAvailable(Uri url);

        ICommandExecutorSession CreateMonitorTestSession(string monitorSchemeId, CancellationToken cancellationToken);
    }
}
