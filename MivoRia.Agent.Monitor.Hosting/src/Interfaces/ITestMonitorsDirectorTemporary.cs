/*
 * Dispatches a test directly to a URL with desired capabilities and returns its results. The
 * Obsolete flag is false, so any use produces a build warning rather than an error.
 */
using System;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using ObsoleteAttribute = System.ObsoleteAttribute;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    [Obsolete("Intended for use by the legacy Agent system and not Agent 2.0 code. " +
        "Will be removed once all plugin test monitors are converted to .NET Core.", false)]
    public interface ITestMonitorsDirectorTemporary
    {
        ITestResults TemporaryDirectDispatchTest(Uri url, ITestMonitorCapabilities desiredCapabilities);
    }
}
