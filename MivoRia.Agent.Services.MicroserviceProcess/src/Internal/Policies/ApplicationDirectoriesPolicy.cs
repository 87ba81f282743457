/*
 * Builds the agent's per-platform program and data folder paths and exposes them as policy
 * properties. The constructor fills the nested static Default holder from the OS type and copies
 * its four paths into the instance properties. Only then does it call PopulateProperties, so any
 * values that call assigns replace the computed defaults rather than being overwritten by them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using Environment = System.Environment;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;

/// <summary>
/// Works out per-OS program and data folders, e.g. on Linux
/// "/opt/MivoRia/Agent/Services/&lt;app&gt;" and "/var/MivoRia/Agent/Services/&lt;app&gt;".
/// </summary>
internal class ApplicationDirectoriesPolicy : Policy, IApplicationDirectoriesPolicy
{
    public const string AgentDirectoryName = "Agent";
    public const string MivoRiaDirectoryName = "MivoRia";
    public const string ServicesDirectoryName = "Services";

    /// <summary>
    /// The entry assembly's file name without extension: an entry assembly at "/x/Foo.dll" gives
    /// "Foo". It is the last segment of both service folders.
    /// </summary>
    public static readonly string ApplicationName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

    /// <summary>
    /// Default.Initialize indexes this table and the data table by OS type. A platform missing from
    /// either makes the dictionary indexer throw KeyNotFoundException, which fails construction.
    /// </summary>
    public static readonly IReadOnlyDictionary<PlatformType, string> PlatformApplicationDirectoryRootsTable = new Dictionary<PlatformType, string>
    {
        { PlatformType.Linux, "/opt" },
        { PlatformType.MacOS, "/Applications" },
        { PlatformType.Windows, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) }
    };

    public static readonly IReadOnlyDictionary<PlatformType, string> PlatformCommonDataDirectoryRootsTable = new Dictionary<PlatformType, string>
    {
        { PlatformType.Linux, "/var" },
        { PlatformType.MacOS, "/var" },
        { PlatformType.Windows, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) }
    };

    /// <summary>
    /// These values are static, so every instance shares them, and each constructor call recomputes
    /// them from its own osInfo before copying them.
    /// </summary>
    private static class Default
    {
        public static string CommonApplicationRootDirectory { get; private set; }
        public static string CommonDataRootDirectory { get; private set; }
        public static string ServiceApplicationDirectory { get; private set; }
        public static string ServiceDataDirectory { get; private set; }

        public static void Initialize(IOperatingSystemInfo osInfo)
        {
            CommonApplicationRootDirectory = Path.Combine(PlatformApplicationDirectoryRootsTable[osInfo.TypeId], MivoRiaDirectoryName, AgentDirectoryName);
            CommonDataRootDirectory = Path.Combine(PlatformCommonDataDirectoryRootsTable[osInfo.TypeId], MivoRiaDirectoryName, AgentDirectoryName);
            // Nests the service folder under the common root. For example, Windows with app Foo
            // gives the Program Files folder\MivoRia\Agent\Services\Foo.
            ServiceApplicationDirectory = Path.Combine(CommonApplicationRootDirectory, ServicesDirectoryName, ApplicationName);
            ServiceDataDirectory = Path.Combine(CommonDataRootDirectory, ServicesDirectoryName, ApplicationName);
        }
    }

    public ApplicationDirectoriesPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IOperatingSystemInfo osInfo)
        : base(systemPolicy, policyDictionary)
    {
        Default.Initialize(osInfo);

        CommonApplicationRootDirectory = Default.CommonApplicationRootDirectory;
        CommonDataRootDirectory = Default.CommonDataRootDirectory;
        ServiceApplicationDirectory = Default.ServiceApplicationDirectory;
        ServiceDataDirectory = Default.ServiceDataDirectory;

        PopulateProperties();
    }

    public string CommonApplicationRootDirectory { get; protected set; }
    public string CommonDataRootDirectory { get; protected set; }
    public string ServiceApplicationDirectory { get; protected set; }
    public string ServiceDataDirectory { get; protected set; }
}
