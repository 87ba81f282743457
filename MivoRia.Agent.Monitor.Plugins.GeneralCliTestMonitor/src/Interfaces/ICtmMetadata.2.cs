/*
 * Exposes the metadata that ICtmManifestReader produces from a manifest: components, manifest and
 * monitor versions, name, scheme ids, monitor location and keep-alive support.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ICtmMetadata
    {
        IReadOnlyList<ICtmComponent> Components { get; }
        int ManifestVersion { get; }
        Version MonitorVersion { get; }

        string Name { get; }

        IReadOnlyList<string> SchemeIds { get; }
        string MonitorLocation { get; }
        bool IsKeepAliveSupported { get; }
    }
}
