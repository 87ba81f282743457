using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MivoRia.Agent.Domain.ValueTypes.Tests;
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

namespace MonitorPlugins1.Tests;

/// <summary>
/// Hosting as the services use it: a director that finds one plug-in in its build folder
/// (bin/Plugins/&lt;assembly&gt;, see MivoRia.Agent.Monitor.Hosting Plugin.targets), loads it in its own load context,
/// injects the providers and runs a test URL through it.
/// </summary>
internal static class PluginHost
{
    private static readonly StopWatchTimingProvider Timing = new();

    public static TestMonitorsDirector Director(string plugin, IReadOnlyDictionary<string, string> policy = null)
    {
        var loaderFactory = new LoaderFactory();
        var root = Path.Combine(RepoRoot(), "bin", "Plugins", "MivoRia.Agent.Monitor.Plugins." + plugin);
        var enumerator = new TestMonitorsEnumerator(new LinuxInfo(), new HostingPolicy(root), new InfoFactory(), loaderFactory);
        return new TestMonitorsDirector(new HostContextFactory(), new MonitorPolicyFactory(policy ?? new Dictionary<string, string>()),
            new FxDnsProvider(Timing), new FxHttpProvider(), new CommonPacProvider(null), null, new FxSocketProvider(), enumerator, loaderFactory);
    }

    /// <summary>Capabilities with the test id every plug-in's logger context needs.</summary>
    public static ITestMonitorCapabilities Caps(params (string Key, object Value)[] caps)
    {
        var all = new Dictionary<string, object> { ["common.test.test-id"] = new TestId(4711, 0), ["common.test.max-step-time"] = new Seconds(20) };
        foreach (var (key, value) in caps)
            all[key] = value;
        return new CapabilitySet(all);
    }

    /// <summary>
    /// The command-session path (plug-ins without the direct path): a session for the scheme,
    /// initialized from the capabilities, one navigation, then the results.
    /// </summary>
    public static ITestResults RunSession(TestMonitorsDirector director, Uri url, ITestMonitorCapabilities caps)
    {
        using var session = director.CreateMonitorTestSession(url.Scheme, CancellationToken.None);
        var webDriver = session.BeginSession(CancellationToken.None);
        webDriver.Initialize(caps);
        webDriver.Get(url);
        return session.EndSession();
    }

    public static IStepResults Step(ITestResults results) => results.MonitorResults.Single().StepResults.Single();

    public static IReadOnlyDictionary<string, object> Metric(ITestResults results) => Step(results).Metrics.Single().MetricData;

    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln")))
            dir = dir.Parent;
        return dir!.FullName;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mivoria-plugins1-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void Run(string file, string args)
    {
        using var process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{file} {args}: {output}");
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

    /// <summary>The monitor's policy section (for example the BGP route-query endpoint) and its data directory.</summary>
    private sealed class MonitorPolicy(string name, IReadOnlyDictionary<string, string> values) : ITestMonitorPolicy
    {
        public string this[string policyName] => values.TryGetValue(policyName, out var value) ? value : null;
        public string DataDirectory => values.TryGetValue("DataDirectory", out var dir) ? dir : Path.Combine(Path.GetTempPath(), name);
        public string PolicyKeyPrefix => name;
    }

    private sealed class MonitorPolicyFactory(IReadOnlyDictionary<string, string> values) : ITestMonitorPolicyFactory
    {
        public ITestMonitorPolicy Create(string monitorBaseName) => new MonitorPolicy(monitorBaseName, values);
    }

    private sealed class HostContextFactory : ITestMonitorHostContextFactory
    {
        public ITestMonitorHostContext Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository = null)
            => new HostContext(monitorPolicy, null, genericRepository, new Loggers(), null, Timing, null);
    }
}

/// <summary>
/// A Debian server started for one test on 127.0.0.1, stopped (with its children) on dispose.
/// </summary>
internal sealed class Peer : IDisposable
{
    private readonly Process _process;

    /// <summary>Starts the server and, for a port above 0, waits until it accepts connections there.</summary>
    public Peer(string file, string args, int port = 0)
    {
        _process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })!;
        if (port == 0)
            return;
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>SIGTERM first, so a master process (dovecot) stops and reaps its children; then kill what is left.</summary>
    public void Dispose()
    {
        try { PluginHost.Run("kill", $"-TERM {_process.Id}"); } catch (InvalidOperationException) { /* already gone */ }
        if (!_process.WaitForExit(5000))
            _process.Kill(entireProcessTree: true);
        _process.WaitForExit(5000);
        _process.Dispose();
    }
}
