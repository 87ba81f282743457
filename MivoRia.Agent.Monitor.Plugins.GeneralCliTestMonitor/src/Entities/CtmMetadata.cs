/*
 * Holds manifest metadata deserialized with Newtonsoft. Components, manifest version, monitor
 * version, name and scheme ids are marked required, so a JSON document that omits any of them or
 * gives null is rejected. The monitor location and keep-alive flag are optional. MonitorLocation
 * can be read by anyone but is written only through the ICtmMetadataMutable interface.
 */
#region

using System;
using System.Collections.Generic;

using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

using Newtonsoft.Json;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;

internal class CtmMetadata : ICtmMetadata, ICtmMetadataMutable
{
    #region ICtmMetadata Members

    [JsonProperty(Required = Required.Always)]
    public IReadOnlyList<ICtmComponent> Components { get; set; }

    [JsonProperty(Required = Required.Always)]
    public int ManifestVersion { get; set; }

    [JsonProperty(Required = Required.Always)]
    public Version MonitorVersion { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty(Required = Required.Always)]
    public IReadOnlyList<string> SchemeIds { get; set; }

    string ICtmMetadataMutable.MonitorLocation
    {
        get => MonitorLocation;
        set => MonitorLocation = value;
    }

    #endregion

    #region ICtmMetadataMutable Members

    [JsonProperty(Required = Required.Default)]
    public string MonitorLocation { get; private set; } = default!;

    [JsonProperty(Required = Required.Default)]
    public bool IsKeepAliveSupported { get; set; }

    #endregion
}
