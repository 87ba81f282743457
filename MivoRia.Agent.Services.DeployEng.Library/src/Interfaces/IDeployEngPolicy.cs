using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// Settings of the DeployEng; the unsuffixed names give the value for the running platform.
    /// </summary>
    public interface IDeployEngPolicy
    {
        string GroupBaseName { get; }
        string GroupVersion { get; }
        string GroupPortal { get; }
        string GroupBuild { get; }
        string GroupSuffix { get; }
        string LocatorScriptFileNamePattern { get; }
        string LocatorScriptFileSuffix { get; }
        DateTime DefaultMinimumFileTimeStamp { get; }
        string DefaultMinimumVersion { get; }
        int MaximumDownloadWaitTime { get; }
        string AgentInstallerFileNamePattern { get; }
        string LocatorScriptsDirectory { get; }
        string ApplicationInstallDirectoryVersions { get; }
        string CheckVersionExecutable { get; }
        string CheckVersionCommandLineArguments { get; }
        string HawkSyntheticNodeServiceDirectory { get; }
    }
}
