/*
 * Exposes a read-only description of a monitor: its components, manifest and monitor versions,
 * name, scheme ids, location and keep-alive support.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadata
    {
        IReadOnlyList<ICtmComponent> Components { get; }
        int ManifestVersion { get; }
        /// <summary>
        /// The monitor version is a System.Version, while the manifest version is a plain int.
        /// </summary>
        Version MonitorVersion { get; }
        string Name { get; }
        IReadOnlyList<string> SchemeIds { get; }
        string MonitorLocation { get; }
        bool IsKeepAliveSupported { get; }
    }
}
