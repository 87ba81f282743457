/*
 * Manifest validation as a no-op: Validate returns at once without examining the manifest file or
 * the checksum, so nothing is ever rejected.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.DummyEntities
{
  internal class DummyCtmManifestFileValidator : ICtmManifestFileValidator
  {
    public void Validate(string manifestFile, string checksum)
    {
      return;
    }
  }
}
