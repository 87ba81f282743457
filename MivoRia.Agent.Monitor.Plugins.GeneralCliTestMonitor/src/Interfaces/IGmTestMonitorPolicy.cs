/*
 * Exposes capabilities and settings as read-only string-to-object dictionaries, filled through
 * methods that add a test Uri or a keep-alive descriptor, or set them from desired capabilities
 * and a named global policy.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestMonitorPolicy
    {
        IReadOnlyDictionary<string, object> Capabilities { get; }
        IReadOnlyDictionary<string,object> Settings { get; }
        void AddUriToCapabilities(Uri testUri);
        void AddKeepAliveFdToCapabilities(string fd);
        void SetMonitorCapabilities(ITestMonitorCapabilities desiredCapabilities);
        void SetMonitorSettings(string monitorName, ITestMonitorPolicy2 globalPolicy);
    }
}
