using System.Net;
using System.Net.Sockets;
using System.Text;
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

namespace Monitor.Tests;

/// <summary>
/// Hosting finds the Port plug-in in its build folder (bin/Plugins, see MivoRia.Agent.Monitor.Hosting Plugin.targets),
/// loads it, injects the providers, initializes and indexes it, and runs sessions against a TCP listener on 127.0.0.1.
/// </summary>
public class HostingPortPluginTests
{
    /// <summary>
    /// One timing provider is shared by the DNS provider and every host context, so all timeframes
    /// come from the same stopwatch.
    /// </summary>
    private static readonly StopWatchTimingProvider Timing = new();

    [Fact]
    public void DirectDispatch_ConnectsSendsReceives_WithTimings()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The peer does a single read of at most 64 bytes and writes it back, so the sent text
        // must arrive in one read.
        var echo = Task.Run(() =>
        {
            using var peer = listener.AcceptTcpClient();
            var stream = peer.GetStream();
            var buffer = new byte[64];
            var n = stream.Read(buffer, 0, buffer.Length);
            stream.Write(buffer, 0, n);
        });
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        using var director = CreateDirector();
        var results = director.TemporaryDirectDispatchTest(new Uri($"cp-tcp://127.0.0.1:{port}"), Caps("hello"));
        // The wait is bounded at 5 s, so a peer that never gets a connection cannot hang the test.
        echo.Wait(5000);

        var data = Metric(results);
        Assert.False(data.ContainsKey("common.results.error-code"));
        // Both sizes are 5, the byte length of "hello".
        Assert.Equal(5, data["cp-tcp.results.metrics.send-size"]);
        Assert.Equal(5, data["cp-tcp.results.metrics.recv-size"]);
        Assert.Equal("hello", Encoding.ASCII.GetString((byte[])data["cp-tcp.results.metrics.response-data"]));
        // Every phase, from DNS to receive, must carry a valid timeframe.
        foreach (var phase in new[] { "dns", "connect", "send", "receive" })
            Assert.False(((TimeFrame)data["common.results.metrics.timeframe." + phase]).IsInvalid);
    }

    [Fact]
    public void CommandSession_ClosedPort_GivesSocketFailure()
    {
        // Binding and then stopping yields a loopback port with nobody listening, so the connect
        // is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using var director = CreateDirector();
        Assert.True(director.IsMonitorAvailable(new Uri("cp-udp://x")));
        using var session = director.CreateMonitorTestSession("cp-tcp", CancellationToken.None);
        var wd = ((ICommandExecutorSessionTemporary)session).BeginSession(Caps("ping"));
        wd.Get(new Uri($"cp-tcp://127.0.0.1:{port}"));

        var data = Metric(session.EndSession());
        Assert.Equal("cp-port.results.error.socket-failure", data["common.results.error-code"]);
        // After a failed connect, no receive phase is recorded.
        Assert.False(data.ContainsKey("common.results.metrics.timeframe.receive"));
    }

    [Fact]
    public void TransportUdpScheme_AsTestEngBuildsIt_RunsOverUdp()
    {
        // The UDP peer echoes one datagram back to whoever sent it.
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var echo = Task.Run(() =>
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            var datagram = peer.Receive(ref from);
            peer.Send(datagram, datagram.Length, from);
        });
        var port = ((IPEndPoint)peer.Client.LocalEndPoint!).Port;

        using var director = CreateDirector();
        var results = director.TemporaryDirectDispatchTest(new Uri($"cp-transport-udp://127.0.0.1:{port}"), Caps("hello"));
        echo.Wait(5000);

        var data = Metric(results);
        // The message shows the error code when the assertion fails.
        Assert.False(data.ContainsKey("common.results.error-code"), data.GetValueOrDefault("common.results.error-code")?.ToString());
        // The UDP transport reports its sizes under the cp-tcp metric keys.
        Assert.Equal(5, data["cp-tcp.results.metrics.recv-size"]);
    }

    [Fact]
    public void UnknownScheme_IsNotSupported()
    {
        using var director = CreateDirector();
        // An unknown scheme fails when the session is created, not when it runs.
        Assert.Throws<NotSupportedException>(() => director.CreateMonitorTestSession("cp-nothing", CancellationToken.None));
    }

    /// <summary>
    /// Single throws unless there is exactly one monitor, one step and one metric.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Metric(ITestResults results)
        => results.MonitorResults.Single().StepResults.Single().Metrics.Single().MetricData;

    /// <summary>
    /// Each step may run for at most 10 s, and sends the ASCII bytes of the text.
    /// </summary>
    private static ITestMonitorCapabilities Caps(string sendText) => new CapabilitySet(new Dictionary<string, object>
    {
        ["common.test.max-step-time"] = new Seconds(10),
        ["common.test.send-data-bytes"] = Encoding.ASCII.GetBytes(sendText),
    });

    private static TestMonitorsDirector CreateDirector()
    {
        var loaderFactory = new LoaderFactory();
        var enumerator = new TestMonitorsEnumerator(new LinuxInfo(), new HostingPolicy(PluginsRoot()), new InfoFactory(), loaderFactory);
        var logger = new Loggers();
        return new TestMonitorsDirector(new HostContextFactory(logger), new MonitorPolicyFactory(),
            new FxDnsProvider(Timing), new FxHttpProvider(), new CommonPacProvider(null), null, new FxSocketProvider(),
            enumerator, loaderFactory);
    }

    /// <summary>
    /// Walks up from the test output folder to the one holding MivoRia.sln. If no ancestor holds
    /// it, dir ends as null and FullName throws.
    /// </summary>
    private static string PluginsRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln")))
            dir = dir.Parent;
        return Path.Combine(dir!.FullName, "bin", "Plugins", "MivoRia.Agent.Monitor.Plugins.PortTestMonitor");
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
        /// <summary>
        /// Only assemblies ending in "monitor.dll" are taken as plug-ins.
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
        /// Native libraries are looked up as lib&lt;name&gt;.so.
        /// </summary>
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
        /// No monitor policy values are set; every lookup gives null.
        /// </summary>
        public string this[string policyName] => null;
        /// <summary>
        /// Each monitor gets its own data folder under the temp directory, named after it.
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
