/*
 * Plain settable pair of a checksum and a path that implements ICtmComponent; GmObjectFactory
 * hands out new, empty instances of it.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;

internal class CtmComponent : ICtmComponent
{
    #region ICtmComponent Members

    public string Checksum { get; set; }

    public string Path { get; set; }

    #endregion
}
