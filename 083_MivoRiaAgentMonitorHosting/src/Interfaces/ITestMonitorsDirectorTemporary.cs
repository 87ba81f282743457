/*
 * This is marked obsolete with a warning rather than an error, so callers still compile. It runs a
 * test against a URL with the desired capabilities and returns the test results.
 */
using System;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   [Obsolete("Intended for use by the legacy Agent system and not Agent 2.0 code. Will be removed once all plugin test monitors are converted to .NET Core.", false)]
   public interface ITestMonitorsDirectorTemporary
   {
      ITestResults TemporaryDirectDispatchTest(Uri url, ITestMonitorCapabilities desiredCapabilities);
   }
}
