using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Monitor.Dns;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.DataTypes;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Internal;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Hosting.Support;
using MivoRia.Agent.Monitor.Hosting.Timing;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MonitorPlugins2.Tests;

/// <summary>
/// Runs a plug-in the way the services do: Hosting finds it in its build folder (bin/Plugins/&lt;name&gt;),
/// loads it, injects the providers and dispatches a test URL to it.
/// </summary>
internal static class Hosting
{
    /// <summary>
    /// Shared by the DNS provider and every host context.
    /// </summary>
    public static readonly StopWatchTimingProvider Timing = new();

    public static ITestResults Run(string plugin, string url, Dictionary<string, object> caps)
    {
        // Each call builds and disposes its own director, so no plug-in load is shared between
        // runs.
        using var director = CreateDirector(plugin);
        return director.TemporaryDirectDispatchTest(new Uri(url), new CapabilitySet(caps));
    }

    /// <summary>The single metric of a one-step test.</summary>
    public static IReadOnlyDictionary<string, object> Metric(ITestResults results)
        => results.MonitorResults.Single().StepResults.Single().Metrics.Single().MetricData;

    /// <summary>
    /// A missing key throws KeyNotFoundException, and a value that is not a TimeFrame throws
    /// InvalidCastException. Either fails the test just as an invalid frame does.
    /// </summary>
    public static void AssertPhases(IReadOnlyDictionary<string, object> metric, params string[] keys)
    {
        foreach (var key in keys)
            Xunit.Assert.False(((TimeFrame)metric[key]).IsInvalid, key);
    }

    public static TestMonitorsDirector CreateDirector(string plugin)
    {
        var loaderFactory = new LoaderFactory();
        var root = Path.Combine(RepoRoot(), "bin", "Plugins", "MivoRia.Agent.Monitor.Plugins." + plugin);
        var enumerator = new TestMonitorsEnumerator(new LinuxInfo(), new HostingPolicy(root), new InfoFactory(), loaderFactory);
        return new TestMonitorsDirector(new HostContextFactory(new Loggers()), new MonitorPolicyFactory(),
            new FxDnsProvider(Timing), new FxHttpProvider(), new CommonPacProvider(null), null, new FxSocketProvider(),
            enumerator, loaderFactory);
    }

    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up to the folder with the solution file. If there is none, the next line throws.
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln")))
            dir = dir.Parent;
        return dir!.FullName;
    }

    private sealed class CapabilitySet(IReadOnlyDictionary<string, object> caps) : ITestMonitorCapabilities
    {
        public IReadOnlyDictionary<string, object> Capabilities { get; } = caps;
    }

    private sealed class LinuxInfo : IOperatingSystemInfo
    {
        public PlatformType TypeId => PlatformType.Linux;
        public Version VersionInfo => Environment.OSVersion.Version;
        public string PrimaryDriveLetter => "/";
    }

    private sealed class HostingPolicy(string root) : ITestMonitorHostingPolicy
    {
        public string PluginAssemblyExtension => "monitor.dll";
        public string PluginsRootDirectoryLinux => root;
        public string PluginsRootDirectoryWindows => root;
        public string RootAssemblyExtension => "dll";
    }

    private sealed class InfoFactory : ITestMonitorInfoFactory
    {
        public ITestMonitorInfo Create(string assemblyLocation, string key, string typeName) => new TestMonitorInfo(assemblyLocation, key, typeName);
    }

    private sealed class LoaderPolicy : IPluginLoaderPolicy
    {
        public string LibraryNameExtension => ".so";
        public string LibraryNamePrefix => "lib";
    }

    private sealed class LoaderFactory : IPluginLoaderFactory
    {
        public IPluginLoader Create() => new PluginLoader(new LoaderPolicy());
        public void Cleanup(IPluginLoader pluginLoader) => pluginLoader.Dispose();
    }

    private sealed class LogPolicy : ILogAdapterPolicy
    {
        public string TruncationSuffix => "...";
        public int MaxLogLineLength => -1;
    }

    private sealed class Loggers : ILoggerServices
    {
        public ILog GetLogger(Type type) => new LogAdapter(null, new LogPolicy(), type.Name);
    }

    private sealed class MonitorPolicy(string name) : ITestMonitorPolicy
    {
        /// <summary>
        /// There are no policy values, so every lookup returns null.
        /// </summary>
        public string this[string policyName] => null;
        /// <summary>
        /// The data directory is always &lt;temp&gt;/&lt;monitor base name&gt;.
        /// </summary>
        public string DataDirectory => Path.Combine(Path.GetTempPath(), name);
        public string PolicyKeyPrefix => name;
    }

    private sealed class MonitorPolicyFactory : ITestMonitorPolicyFactory
    {
        public ITestMonitorPolicy Create(string monitorBaseName) => new MonitorPolicy(monitorBaseName);
    }

    private sealed class HostContextFactory(ILoggerServices logger) : ITestMonitorHostContextFactory
    {
        public ITestMonitorHostContext Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository = null)
            => new HostContext(monitorPolicy, null, genericRepository, logger, null, Timing, null);
    }
}
