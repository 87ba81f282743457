/*
 * Exposes capabilities and settings as read-only dictionaries with string keys. They are populated
 * by methods that add a test Uri or a keep-alive fd to the capabilities, set the desired
 * capabilities, or apply a monitor name and global policy to the settings.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestMonitorPolicy
    {
        IReadOnlyDictionary<string, object> Capabilities { get; }
        IReadOnlyDictionary<string, object> Settings { get; }
        public void AddUriToCapabilities(Uri testUri);
        public void AddKeepAliveFdToCapabilities(string fd);

        void SetMonitorCapabilities(ITestMonitorCapabilities desiredCapabilities);
        void SetMonitorSettings(string monitorName, ITestMonitorPolicy2 globalPolicy);
    }
}
