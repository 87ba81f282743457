/*
 * Builds a TestMonitorsDirector the way the agent runs it, from parts made here: a hosting policy
 * pointing at one plug-in's build folder, a loader for lib*.so native libraries, and a file cache
 * and monitor data folders under the test's work folder. Settings come from a plain dictionary,
 * and loggers discard their text. CreateDirector wires these together and returns a
 * RecordingDirector, so a test can assert that Failures is empty. Caps builds session
 * capabilities, and Metric pulls the metric dictionary out of a session's results.
 */
using System.IO.Abstractions;
using MivoRia.Agent.Domain.ValueTypes.General;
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
using Xunit;

// A script written here is run at once; a process forked meanwhile by a test running alongside
// would still hold it open for writing ("Text file busy").
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitorPlugins3.Tests;

/// <summary>
/// Hosting (MivoRia.Agent.Monitor.Hosting) as the agent runs it: the director finds one plug-in in its build folder
/// (bin/Plugins, see MivoRia.Agent.Monitor.Hosting Plugin.targets), loads it, injects the providers and initializes it
/// with a policy made of the given settings.
/// </summary>
internal static class PluginHost
{
    /// <summary>
    /// One stopwatch is shared by the DNS provider and every host context.
    /// </summary>
    private static readonly StopWatchTimingProvider Timing = new();

    public static RecordingDirector CreateDirector(string pluginName, string workDir, IDictionary<string, string> settings)
    {
        // The same loader factory goes to the enumerator and to the director.
        var loaderFactory = new LoaderFactory();
        var enumerator = new TestMonitorsEnumerator(new LinuxInfo(), new HostingPolicy(PluginFolder(pluginName)), new InfoFactory(), loaderFactory);
        var cachePolicy = new CachePolicy(Path.Combine(workDir, "cache"));
        var cache = new DataFileCacheProvider(new CacheEntryFactory(cachePolicy), cachePolicy, new FileSystem());
        // The PAC provider gets null, and the pcap provider argument is null.
        return new RecordingDirector(new HostContextFactory(cache), new MonitorPolicyFactory(workDir, settings),
            new FxDnsProvider(Timing), new FxHttpProvider(), new CommonPacProvider(null), null, new FxSocketProvider(),
            enumerator, loaderFactory);
    }

    /// <summary>
    /// Keys must be unique; ToDictionary throws on a duplicate.
    /// </summary>
    public static ITestMonitorCapabilities Caps(params (string Key, object Value)[] caps)
        => new CapabilitySet(caps.ToDictionary(c => c.Key, c => c.Value));

    /// <summary>
    /// Each Single throws unless there is exactly one monitor result, one step and one metric.
    /// </summary>
    public static IReadOnlyDictionary<string, object> Metric(ITestResults results)
        => results.MonitorResults.Single().StepResults.Single().Metrics.Single().MetricData;

    public static string TempDir()
    {
        var dir = Directory.CreateTempSubdirectory("mivoria-plugins3-").FullName;
        // Convert.ToInt32("755", 8) is 493, i.e. rwxr-xr-x, so users other than the owner can list
        // and enter the folder.
        File.SetUnixFileMode(dir, (UnixFileMode)Convert.ToInt32("755", 8));
        return dir;
    }

    private static string PluginFolder(string pluginName)
    {
        // Walks up from the test's output folder to the one holding MivoRia.sln; if none does, dir
        // ends null and dir!.FullName throws a NullReferenceException.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln")))
            dir = dir.Parent;
        // E.g. SingleObjectTestMonitor gives
        // <repo>/bin/Plugins/MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.
        return Path.Combine(dir!.FullName, "bin", "Plugins", "MivoRia.Agent.Monitor.Plugins." + pluginName);
    }

    /// <summary>
    /// The director, keeping the plug-in load and initialization failures it reports (its own handlers drop them).
    /// </summary>
    internal sealed class RecordingDirector(ITestMonitorHostContextFactory hostContextFactory, ITestMonitorPolicyFactory monitorPolicyFactory,
        IDnsResolverProvider dnsProvider, IHttpServicesProvider httpProvider, IPacServicesProvider pacServicesProvider,
        IPcapServicesProvider pcapProvider, ISocketServicesProvider socketsProvider, ITestMonitorCollection testMonitorCollection,
        IPluginLoaderFactory pluginLoaderFactory)
        : TestMonitorsDirector(hostContextFactory, monitorPolicyFactory, dnsProvider, httpProvider, pacServicesProvider, pcapProvider,
            socketsProvider, testMonitorCollection, pluginLoaderFactory)
    {
        /// <summary>
        /// Tests read this right after construction to check that the plug-in came up.
        /// </summary>
        public List<string> Failures { get; } = new();

        /// <summary>
        /// Each entry keeps the type name with the message and the exception text, so a failed
        /// Assert.Empty shows the cause.
        /// </summary>
        protected override void HandleFatalPluginMonitorException(string testMonitorFullType, string message, Exception innerException)
            => Failures.Add($"{testMonitorFullType}: {message} {innerException}");

        protected override void HandleTestMonitorInstanceCreationFailure(string typeName, string assemblyLocation, Exception ex)
            => Failures.Add($"{typeName}: {ex}");

        protected override void HandleTestMonitorInstanceInitializationFailure(string testMonitorFullType, Exception ex)
            => Failures.Add($"{testMonitorFullType}: {ex}");
    }

    private sealed class CapabilitySet(IReadOnlyDictionary<string, object> caps) : ITestMonitorCapabilities
    {
        public IReadOnlyDictionary<string, object> Capabilities { get; } = caps;
    }

    private sealed class LinuxInfo : IOperatingSystemInfo
    {
        public PlatformType TypeId => PlatformType.Linux;
        /// <summary>
        /// Reports Linux with the running system's version; the drive letter is the root folder.
        /// </summary>
        public Version VersionInfo => Environment.OSVersion.Version;
        public string PrimaryDriveLetter => "/";
    }

    private sealed class HostingPolicy(string root) : ITestMonitorHostingPolicy
    {
        /// <summary>
        /// The same root serves as both the Linux and the Windows plug-in folder; plug-in
        /// assemblies carry the monitor.dll extension.
        /// </summary>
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
        /// <summary>
        /// Native libraries use the Linux lib prefix and .so extension.
        /// </summary>
        public string LibraryNameExtension => ".so";
        public string LibraryNamePrefix => "lib";
    }

    private sealed class LoaderFactory : IPluginLoaderFactory
    {
        public IPluginLoader Create() => new PluginLoader(new LoaderPolicy());
        public void Cleanup(IPluginLoader pluginLoader) => pluginLoader.Dispose();
    }

    /// <summary>
    /// Loggers that take every level and drop the text.
    /// </summary>
    private sealed class Loggers : ILoggerServices
    {
        /// <summary>
        /// DispatchProxy.Create returns an ILog whose every call lands in NullLog.Invoke.
        /// </summary>
        public ILog GetLogger(Type type) => System.Reflection.DispatchProxy.Create<ILog, NullLog>();
    }

    public class NullLog : System.Reflection.DispatchProxy
    {
        /// <summary>
        /// Calls that return bool answer true, so level checks pass; every other call returns null.
        /// </summary>
        protected override object Invoke(System.Reflection.MethodInfo method, object[] args) => method.ReturnType == typeof(bool) ? true : null;
    }

    /// <summary>
    /// The monitor's policy: the given settings, looked up by name, with its data directory under the work folder.
    /// </summary>
    private sealed class MonitorPolicy(string name, string workDir, IDictionary<string, string> settings) : ITestMonitorPolicy2
    {
        /// <summary>
        /// A missing name and a name stored with a null value both give null.
        /// </summary>
        public string this[string policyName] => settings.TryGetValue(policyName, out var value) ? value : null;
        /// <summary>
        /// MonitorPolicyFactory creates this folder before handing out the policy; Fetch puts the
        /// CA bundle there.
        /// </summary>
        public string DataDirectory => Path.Combine(workDir, name);
        public string PolicyKeyPrefix => name;
        public IEnumerable<KeyValuePair<string, string>> PolicyDictionary => settings;
    }

    private sealed class MonitorPolicyFactory(string workDir, IDictionary<string, string> settings) : ITestMonitorPolicyFactory
    {
        public ITestMonitorPolicy Create(string monitorBaseName)
        {
            // Creates <workDir>/<monitorBaseName> first so the monitor can write into its data
            // directory at once.
            Directory.CreateDirectory(Path.Combine(workDir, monitorBaseName));
            return new MonitorPolicy(monitorBaseName, workDir, settings);
        }
    }

    private sealed class HostContextFactory(IDataCacheProvider cache) : ITestMonitorHostContextFactory
    {
        public ITestMonitorHostContext Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository = null)
            => new HostContext(monitorPolicy, null, genericRepository, new Loggers(), null, Timing, cache);
    }

    private sealed class CachePolicy(string directory) : IDataFileCacheEntryPolicy
    {
        public string CacheFileDirectory => directory;
        public string CacheFileExtension => ".cache";
        public IReadOnlyList<byte> IdBytesSignature => "MVRC"u8.ToArray();
        /// <summary>
        /// 1 &lt;&lt; 20 is 1,048,576 bytes (1 MiB).
        /// </summary>
        public Bytes InMemoryThresholdSize => new Bytes(1 << 20);
        public int MaximumBaseFileNameLength => 64;
        public int MaximumFilePathLength => 4096;
        public byte MaximumPrefixLength => 64;
    }

    private sealed class CacheEntryFactory(CachePolicy policy) : IScopedDataCacheEntryFactory
    {
        /// <summary>
        /// Each overload addresses an entry by a name prefix or by id bytes, passing null for the
        /// other.
        /// </summary>
        public IDataCacheEntry Create(string prefix) => new DataFileCacheEntry(new FileSystem(), policy, prefix, null);
        public IDataCacheEntry Create(IReadOnlyList<byte> idBytes) => new DataFileCacheEntry(new FileSystem(), policy, null, idBytes);
        /// <summary>
        /// A null entry is ignored.
        /// </summary>
        public void Cleanup(IDataCacheEntry entry) => entry?.Dispose();
    }
}
