using System.Collections.Generic;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Parameters of the install_agent action of a locator script.
    /// </summary>
    public interface IInstallAgentParameters
    {
        string PackageSignature { get; }
        string PackageVersion { get; }
        IReadOnlyList<string> TargetVersions { get; }
        IReadOnlyList<string> Urls { get; }
        void SetUrls(IReadOnlyList<string> urls);
    }
}
