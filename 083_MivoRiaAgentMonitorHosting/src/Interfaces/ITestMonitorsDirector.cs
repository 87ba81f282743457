/*
 * A disposable service that creates a command executor session for a monitor scheme id, with
 * cancellation, and reports whether a monitor is available for a URL.
 */
using System;
using System.Threading;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorsDirector : IDisposable
   {
      ICommandExecutorSession CreateMonitorTestSession(String monitorSchemeId, CancellationToken cancellationToken);

      bool IsMonitorAvailable(Uri url);
   }
}
