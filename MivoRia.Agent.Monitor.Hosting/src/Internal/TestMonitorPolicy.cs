/*
 * Policy for a single test monitor, built from a base name that must end in "TestMonitor". If no
 * data directory is already set, the constructor picks one from a per-platform template with the
 * monitor name inserted, then creates it on disk. The indexer resolves a setting name in two
 * steps. It first tries a property of this object, read by reflection and converted to an
 * invariant string, and then falls back to a raw dictionary entry under the section prefix.
 */
using MivoRia.Agent.Foundation.Network;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Milliseconds = MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds;

namespace MivoRia.Agent.Monitor.Hosting.Internal;

internal class TestMonitorPolicy : Policy, ITestMonitorPolicy2
{
    // Constructors
    public TestMonitorPolicy(IOperatingSystemInfo osInfo, Foundation.Policy.Interfaces.ISystemPolicy2 systemPolicy, IPolicyDictionary policyDictionary, string monitorBaseName)
        : base(systemPolicy, policyDictionary, monitorBaseName)
    {
        if (monitorBaseName == null) throw new ArgumentNullException(nameof(monitorBaseName));
        // The suffix check ignores case, so "PingTestMonitor" and "pingtestmonitor" both pass,
        // while "Ping" throws.
        if (!monitorBaseName.EndsWith(MonitorNameSuffix, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException($"monitor base name must end with '{MonitorNameSuffix}'", nameof(monitorBaseName));

        // Only a null DataDirectory is replaced with the platform default. Any non-null value is
        // kept as it is.
        if (DataDirectory == null)
            DataDirectory = MakeDefaultPlatformMonitorDataDirectory(osInfo.TypeId);

        // Directory.CreateDirectory also creates any missing parent folders. Any I/O or permission
        // error propagates out of the constructor.
        if (!Directory.Exists(DataDirectory))
        {
            Directory.CreateDirectory(DataDirectory);
        }
    }

    public string this[string policyName] => FindPolicySetting(policyName);

    // Properties
    public string DataDirectory { get; private set; }

    public string PolicyKeyPrefix => SectionPrefix;

    /// <summary>
    /// Explicit interface member that exposes the raw entries of the policy dictionary.
    /// </summary>
    IEnumerable<KeyValuePair<string, string>> ITestMonitorPolicy2.PolicyDictionary => this.PolicyDictionary.GetEnumerable();

    // Methods
    protected string FindCustomPolicySetting(string policyName)
    {
        var kvpPairs = this.PolicyDictionary.GetEnumerable();
        var policyEntry = SectionPrefix + policyName;

        // The key must match the prefix plus the name exactly, with case counting. When nothing
        // matches, FirstOrDefault returns a default pair, whose Value is null. With duplicate
        // keys, the first entry wins.
        var value = kvpPairs.FirstOrDefault(kvp_ => kvp_.Key.Equals(policyEntry, StringComparison.Ordinal)).Value;

        return value;
    }

    protected string FindPolicySetting(string policyName)
    {
        if (policyName == null) throw new ArgumentNullException(nameof(policyName));
        if (string.IsNullOrWhiteSpace(policyName)) throw new ArgumentException(nameof(policyName));

        // A property of this policy takes precedence. The dictionary is consulted only when the
        // property lookup yields null.
        var settingValue = SafeFindPropertyAndReturnValue(policyName);
        settingValue ??= FindCustomPolicySetting(policyName);

        return settingValue;
    }

    protected string MakeDefaultPlatformMonitorDataDirectory(PlatformType typeId)
    {
        // The suffix is trimmed from SectionName. For example, "PingTestMonitor" (15 characters)
        // minus "TestMonitor" (11 characters) gives "Ping".
        var monitorName = SectionName.Substring(0, SectionName.Length - MonitorNameSuffix.Length);
        // Only Linux, MacOsx and Windows have entries. Any other PlatformType throws
        // KeyNotFoundException. For Ping on Linux, the result is
        // "/var/MivoRia/Agent/Plugins/Ping".
        return MonitorBaseDataDirectoriesTable[typeId].Replace(MonitorNameToken, monitorName);
    }

    protected string SafeFindPropertyAndReturnValue(string policyName)
    {
        string settingValue = null;

        // Any failure while finding, reading or converting the property is swallowed and leaves
        // the result null. FindPolicySetting then falls back to the dictionary.
        try
        {
            var miPolicy = GetPropertyInfo(policyName);
            if (miPolicy != null)
            {
                var policyValue = miPolicy.GetValue(this);
                // The type's TypeDescriptor converter formats the value with the invariant
                // culture, so numbers and similar values do not depend on the machine's locale.
                settingValue = TypeDescriptor.GetConverter(miPolicy.PropertyType)
                                              .ConvertToInvariantString(policyValue);
            }
        }
        catch
        {
        }
        return settingValue;
    }

    // Data
    private static readonly IReadOnlyDictionary<PlatformType, string> MonitorBaseDataDirectoriesTable = new Dictionary<PlatformType, string>
    {
        { PlatformType.Linux, Default.DataDirectoryLinux },
        { PlatformType.MacOsx, Default.DataDirectoryMacOsx },
        { PlatformType.Windows, Default.DataDirectoryWindows }
    };

    /// <summary>
    /// Placeholder in the Default paths. MakeDefaultPlatformMonitorDataDirectory replaces it with
    /// the monitor name.
    /// </summary>
    private const string MonitorNameToken = "###MONITOR###";
    private const string MonitorNameSuffix = "TestMonitor";

    // Private types
    private static class Default
    {
        // Fields
        public const string DataDirectoryLinux = "/var/MivoRia/Agent/Plugins/" + MonitorNameToken;

        public const string DataDirectoryMacOsx = "/var/MivoRia/Agent/Plugins/" + MonitorNameToken;
        public const string DataDirectoryWindows = @"C:\ProgramData\MivoRia\Agent\Plugins\" + MonitorNameToken;
    }
}
