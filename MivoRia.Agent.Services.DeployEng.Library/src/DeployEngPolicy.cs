/*
 * Holds the deploy engine's settings: file-name regexes, directories, executable names and timing
 * values. Each is exposed as a property that starts from a private table of defaults. Settings
 * that differ by operating system come as Windows and Posix pairs, or one value per OS. A set of
 * computed properties picks among them by asking the injected platform for its type on every read,
 * so the choice is never cached. Any platform type other than Windows, Linux or MacOsx makes those
 * computed properties return null. The class also extends the shared Policy base, passing it the
 * system policy and policy dictionary it is built with.
 */
using System;
using System.Text.Json;
using MivoRia.Agent.Domain;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;

#pragma warning disable IDE0130

namespace MivoRia.Agent.Services.DeployEng.Library.Internal;

internal class DeployEngPolicy : Policy, IDeployEngPolicy
{
    /// <summary>
    /// Object that provides information about the executing platforms operating system.
    /// </summary>
    private IPlatform _Platform { get; set; }

    /// <summary>
    /// Holds the starting value for every property below. The const entries are fixed at compile
    /// time, while the static ones are ordinary fields set by their initialisers before the class
    /// is first used.
    /// </summary>
    private static class Default
    {
        /// <summary>
        /// Each Group name must equal a named group in the file-name patterns below, so a regex
        /// match can be read by these names. Renaming only the constant or only the group breaks
        /// that lookup.
        /// </summary>
        public const string GroupBaseName = "basename";
	
        public const string GroupVersion = "version";
	
        public const string GroupPortal = "portal";
	
        public const string GroupBuild = "build";
	
        public const string GroupSuffix = "suffix";

        public const string LocatorScriptFileNamePattern =
            @"(?<basename>meldaLor_HawkSyntheticNodeService_)(?<version>\d+[.]\d+[.]\d+[.]\d+|)[.](?<portal>prod|qa|stage)[.](?<build>Release|Debug)(?<suffix>[.]json)";

        /// <summary>
        /// The installer patterns match the script pattern except for the suffix: .msi here, .rpm
        /// for Linux and .dmg for MacOsx. AgentInstallerFileNamePattern picks among them by
        /// platform.
        /// </summary>
        public const string AgentInstallerFileNamePatternWindows =
            @"(?<basename>meldaLor_HawkSyntheticNodeService_)(?<version>\d+[.]\d+[.]\d+[.]\d+|)[.](?<portal>prod|qa|stage)[.](?<build>Release|Debug)(?<suffix>[.]msi)";

        public const string AgentInstallerFileNamePatternLinux =
            @"(?<basename>meldaLor_HawkSyntheticNodeService_)(?<version>\d+[.]\d+[.]\d+[.]\d+|)[.](?<portal>prod|qa|stage)[.](?<build>Release|Debug)(?<suffix>[.]rpm)";

        public const string AgentInstallerFileNamePatternMacOsx =
            @"(?<basename>meldaLor_HawkSyntheticNodeService_)(?<version>\d+[.]\d+[.]\d+[.]\d+|)[.](?<portal>prod|qa|stage)[.](?<build>Release|Debug)(?<suffix>[.]dmg)";

        /// <summary>
        /// Written in wildcard form, unlike the regex patterns above.
        /// </summary>
        public const string LocatorScriptFileSuffix = "*.json";

        public const string LocatorScriptsDirectoryWindows = @"C:\ProgramData\MivoRia\Agent\Services\DeployEng\LocatorScripts";
	
        public const string LocatorScriptsDirectoryPosix = @"/var/MivoRia/Agent/Services/DeployEng/LocatorScripts";

        /// <summary>
        /// The lowest value DateTime can hold, so no real file time compares as earlier.
        /// </summary>
        public static DateTime DefaultMinimumFileTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Uses the same four-part form that the version group in the patterns accepts.
        /// </summary>
        public const string DefaultMinimumVersion = "0.0.0.0";

        public const int RequestAdditionalTimeMSec = 60000;

        public const string ApplicationInstallDirectoryVersionsWindows = @"\3genlabs\hawk\syntheticnode\service\install\versions";
	
        public const string ApplicationInstallDirectoryVersionsPosix = @"/var/meldalor/hawk/syntheticnode/service/install/versions";

        public static string ServiceTesterAppName = "snsvctest.exe";

        public static string ChromeNameDefault = "mivoria_chrome";

        public static string HawkSyntheticNodeApplicationName = "HawkSyntheticNodeApplication";
	
        /// <summary>
        /// Static field initialisers run in textual order, so HawkSyntheticNodeApplicationName must
        /// stay declared above this line. If it moved below, it would still be null here and this
        /// name would come out as just "Test".
        /// </summary>
        public static string HawkSyntheticNodeApplicationManualTestAppName = $"{HawkSyntheticNodeApplicationName}Test";
	
        public static string FileNameTraceRouteUdp = "TraceRouteUdp.exe";

        public static string LauncherAppName = "Launcher.exe";

        /// <summary>
        /// Counted in seconds, not milliseconds. DeployEngModel multiplies it by 1000 when arming
        /// its download timer, so 7200 becomes 7,200,000 ms, which is two hours.
        /// </summary>
        public const int MaximumDownloadWaitTime = 7200;

        public const string CheckVersionExecutableWindows = "snsvctest.exe";

        public const string CheckVersionExecutablePosix = "snsvctest";

        public const string CheckVersionCommandLineArgumentsWindows = "-v";
	
        public const string CheckVersionCommandLineArgumentsPosix = "-v";

        public const string HawkSyntheticNodeServiceName = "HawkSyntheticNodeService";
        /// <summary>
        /// The constant concatenation is resolved at compile time, giving the service name plus
        /// .exe on Windows. The Posix name is the bare service name.
        /// </summary>
        public const string HawkSyntheticNodeServiceExecutableNameWindows = HawkSyntheticNodeServiceName+".exe";
        public const string HawkSyntheticNodeServiceExecutableNamePosix = HawkSyntheticNodeServiceName;
        
        public const string HawkSyntheticNodeServiceDirectoryWindows = @"C:\Program Files (x86)\3GenLabs\Hawk\SyntheticNode\Service";
        public const string HawkSyntheticNodeServiceDirectoryPosix = @"/opt/mivoria/bin";

        public const string NodeJsExecutableBaseName = "node";
    }

    #region properties

    /// <summary>
    /// These setters are private and nothing in this class assigns them, so each property keeps the
    /// value taken from Default.
    /// </summary>
    public string GroupBaseName { get; private set; } = Default.GroupBaseName;

    public string GroupVersion { get; private set; } = Default.GroupVersion;

    public string GroupPortal { get; private set; } = Default.GroupPortal;

    public string GroupBuild { get; private set; } = Default.GroupBuild;
    
    public string GroupSuffix { get; private set; } = Default.GroupSuffix;

    public string AgentInstallerFileNamePatternWindows { get; private set; } = Default.AgentInstallerFileNamePatternWindows;
    public string AgentInstallerFileNamePatternLinux { get; private set; } = Default.AgentInstallerFileNamePatternLinux;
    public string AgentInstallerFileNamePatternMacOsx { get; private set; } = Default.AgentInstallerFileNamePatternMacOsx;
    public string LocatorScriptFileNamePattern { get; private set; } = Default.LocatorScriptFileNamePattern;

    public string LocatorScriptFileSuffix { get; private set; } = Default.LocatorScriptFileSuffix;
    public string LocatorScriptsDirectoryWindows { get; private set; } = Default.LocatorScriptsDirectoryWindows;
    public string LocatorScriptsDirectoryPosix { get; private set; } = Default.LocatorScriptsDirectoryPosix;

    public DateTime DefaultMinimumFileTimeStamp { get; private set; } =  Default.DefaultMinimumFileTimeStamp;

    public string DefaultMinimumVersion { get; private set; } = Default.DefaultMinimumVersion;

    public int RequestAdditionalTimeMSec { get; private set; } = Default.RequestAdditionalTimeMSec;
    
    public string ApplicationInstallDirectoryVersionsWindows { get; private set; } = Default.ApplicationInstallDirectoryVersionsWindows;
    public string ApplicationInstallDirectoryVersionsPosix { get; private set; } = Default.ApplicationInstallDirectoryVersionsPosix;

    public string ServiceTesterAppName { get; private set; } = Default.ServiceTesterAppName;
    
    public string ChromeNameDefault { get; private set; } = Default.ChromeNameDefault;

    public string HawkSyntheticNodeApplicationName { get; private set; } = Default.HawkSyntheticNodeApplicationName;

    public string HawkSyntheticNodeApplicationManualTestAppName { get; private set; } = Default.HawkSyntheticNodeApplicationManualTestAppName;
    
    public string FileNameTraceRouteUdp { get; private set; } = Default.FileNameTraceRouteUdp;

    public string LauncherAppName { get; private set; } = Default.LauncherAppName;
    
    public int MaximumDownloadWaitTime { get; private set; } = Default.MaximumDownloadWaitTime;

    /// <summary>
    /// Resource Filename to execute for obtaining the version information
    /// </summary>
    public string CheckVersionExecutableWindows { get; private set; } = Default.CheckVersionExecutableWindows;
    public string CheckVersionExecutablePosix { get; private set; } = Default.CheckVersionExecutablePosix;

    /// <summary>
    /// argument to pass to cause the process to return the version information
    /// </summary>
    public string CheckVersionCommandLineArgumentsWindows { get; private set; } = Default.CheckVersionCommandLineArgumentsWindows;
    public string CheckVersionCommandLineArgumentsPosix { get; private set; } = Default.CheckVersionCommandLineArgumentsPosix;
    
    public string HawkSyntheticNodeServiceName { get; private set; } = Default.HawkSyntheticNodeServiceName;

    /// <summary>
    /// market speak is that it should be named HawkSyntheticNodeService, but it was not, this means it is running
    /// the legacy file name
    /// </summary>
    public string HawkSyntheticNodeServiceExecutableNameWindows { get; private set; } = Default.HawkSyntheticNodeServiceExecutableNameWindows;
    public string HawkSyntheticNodeServiceExecutableNamePosix { get; private set; } = Default.HawkSyntheticNodeServiceExecutableNamePosix;
    
    public string HawkSyntheticNodeServiceDirectoryWindows { get; private set; } = Default.HawkSyntheticNodeServiceDirectoryWindows;
    public string HawkSyntheticNodeServiceDirectoryPosix { get; private set; } = Default.HawkSyntheticNodeServiceDirectoryPosix;
    
    /// <summary>
    /// Unlike the other computed properties, this one keeps Linux and MacOsx apart because their
    /// installer suffixes differ. Any other platform type yields null.
    /// </summary>
    public string AgentInstallerFileNamePattern => 
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Windows => AgentInstallerFileNamePatternWindows,
            PlatformType.Linux => AgentInstallerFileNamePatternLinux,
            PlatformType.MacOsx => AgentInstallerFileNamePatternMacOsx,
            _ => null,
        };
    
    /// <summary>
    /// The location the controller process will store locator script configuration files in.
    /// </summary>
    public string LocatorScriptsDirectory =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => LocatorScriptsDirectoryPosix,
            PlatformType.Windows => LocatorScriptsDirectoryWindows,
            _ => null,
        };

    /// <summary>
    /// Linux and MacOsx share the Posix value here and in the properties that follow. The platform
    /// type is read again on each access.
    /// </summary>
    public string ApplicationInstallDirectoryVersions =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => ApplicationInstallDirectoryVersionsPosix,
            PlatformType.Windows => ApplicationInstallDirectoryVersionsWindows,
            _ => null,
        };

    public string CheckVersionExecutable =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => CheckVersionExecutablePosix,
            PlatformType.Windows => CheckVersionExecutableWindows,
            _ => null,
        };

    public string CheckVersionCommandLineArguments =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => CheckVersionCommandLineArgumentsPosix,
            PlatformType.Windows => CheckVersionCommandLineArgumentsWindows,
            _ => null,
        };
    public string HawkSyntheticNodeServiceExecutableName =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => HawkSyntheticNodeServiceExecutableNamePosix,
            PlatformType.Windows => HawkSyntheticNodeServiceExecutableNameWindows,
            _ => null,
        };

    public string HawkSyntheticNodeServiceDirectory =>
        _Platform.OperatingSystem.TypeId switch
        {
            PlatformType.Linux or PlatformType.MacOsx => HawkSyntheticNodeServiceDirectoryPosix,
            PlatformType.Windows => HawkSyntheticNodeServiceDirectoryWindows,
            _ => null,
        };

    /// <summary>
    /// Has the same value on every platform and is read straight from Default, with no backing
    /// property of its own.
    /// </summary>
    public string NodeJsExecutableBaseName => Default.NodeJsExecutableBaseName;
    
    #endregion

    #region constructors
    
    /// <summary>
    /// The platform is only stored here. Every platform-dependent property consults it later, so it
    /// must be non-null before any of them is read.
    /// </summary>
    public DeployEngPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IPlatform platform) 
        : base(systemPolicy, policyDictionary, null)
    {
        _Platform = platform;
    }
    #endregion
}
