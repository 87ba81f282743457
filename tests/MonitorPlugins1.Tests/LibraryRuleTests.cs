using System.Reflection;
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.LogDecorator;
using MivoRia.Agent.Monitor.Plugins.Policy;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Factories;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// Rules of the plug-in libraries MivoRia.Agent.Monitor.Plugins.LogDecorator (log decorator, scrubber),
/// MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider, MivoRia.Agent.Monitor.Plugins.Policy and
/// MivoRia.Agent.Monitor.Plugins.ProcessHandler.
/// </summary>
public class LibraryRuleTests
{
    [Fact]
    public void LogDecorator_TagsEveryLine_AndMasksCredentialsInTheCapabilityDump()
    {
        var sink = new Sink();
        var caps = new Dictionary<string, object> { ["common.test.test-id"] = new TestId(42, 0), ["common.test.auth-password"] = "hunter2" };

        new LoggerServices(sink, "smtp", "ab-cd", caps).GetLogger(GetType()).Info("hello");

        // The dash in the id "ab-cd" is dropped from the line tag.
        Assert.All(sink.Lines, line => Assert.StartsWith("[smtp-abcd-", line));
        Assert.DoesNotContain(sink.Lines, line => line.Contains("hunter2"));
        // A two-character id is rejected at construction.
        Assert.Throws<ArgumentException>(() => new LoggerServices(sink, "smtp", "ab", new Dictionary<string, object>()));
    }

    [Fact]
    public void Scrubber_MasksLongerSecretsFirst()
        => Assert.Equal("user ***** pass *****", ScrubberFactory.Create(new Milliseconds(1000), new Sink())
            .ScrubData("user alice@corp pass alice", ["alice", "alice@corp"]));

    [Fact]
    public void HttpProxyProvider_BypassListWins_ElseFixedProxyPerScheme()
    {
        var provider = new HttpProxyProviderFactory().Create(null, new Uri("http://127.0.0.1:3128"), null, ["*.corp.local"], null,
            new Milliseconds(1000), new Sink().GetLogger(GetType()), CancellationToken.None);

        // A host matching the bypass pattern gets no proxy.
        Assert.Null(provider.GetProxy(new Uri("https://www.corp.local/x")));
        Assert.Equal(new Uri("http://127.0.0.1:3128"), provider.GetProxy(new Uri("https://example.test/")));
        Assert.False(provider.IsProxyConfigured(new Uri("http://example.test/")));
    }

    [Fact]
    public void GlobalPolicy_ConvertsSettings_AndRejectsMalformedOnes()
    {
        // "soon" cannot convert to int, so reading it throws, while a missing name just returns
        // false.
        var policy = new Policy(new Dictionary<string, string> { ["Retries"] = "3", ["Timeout"] = "soon" });

        Assert.True(policy.Read<int>("Retries", out var retries));
        Assert.Equal(3, retries);
        Assert.False(policy.Read<int>("Missing", out _));
        Assert.Throws<InvalidDataException>(() => policy.Read<int>("Timeout", out _));
    }

    [Fact]
    public void ProcessRunner_KeepsHeadAndTailOfLongOutput()
    {
        var runner = new ProcessRunner(ProcessInfoProviderFactory.Create(), new Sink());

        // /bin/sh run with no arguments exits 0.
        var result = runner.Run("/bin/sh", null, new Dictionary<string, string>(), 20, 10, 5, 5, "t1", CancellationToken.None);
        Assert.Equal(0u, result.ScriptExitCode);

        var script = Path.Combine(PluginHost.TempDir(), "long.sh");
        File.WriteAllText(script, "#!/bin/sh\nprintf 'abcdefghijklmnopqrstuvwxyz0123456789'\n");
        // The script needs the execute bit because the runner starts the file itself.
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // The 36-character output comes back as its first 15 and last 4 characters plus a newline;
        // the middle is dropped.
        Assert.Equal("abcdefghijklmno6789\n", runner.Run(script, null, new Dictionary<string, string>(), 20, 10, 5, 5, "t2", CancellationToken.None).StdOutput);
    }

    [Fact]
    public void ProcessRunner_CallerVariableOverridesInheritedOne()
    {
        var runner = new ProcessRunner(ProcessInfoProviderFactory.Create(), new Sink());
        var script = Path.Combine(PluginHost.TempDir(), "path.sh");
        File.WriteAllText(script, "#!/bin/sh\nprintf '%s' \"$PATH\"\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserExecute);

        // A PATH given by the caller replaces the one the process would inherit.
        var result = runner.Run(script, null, new Dictionary<string, string> { ["PATH"] = "/usr/bin:/bin" }, 100, 100, 5, 5, "t3", CancellationToken.None);

        // StdOutput ends with a newline even though printf wrote none.
        Assert.Equal("/usr/bin:/bin\n", result.StdOutput);
    }

    private sealed class Policy(IReadOnlyDictionary<string, string> values) : GlobalPolicy(new MonitorPolicy(values))
    {
        /// <summary>
        /// Exposes the protected TryGetGlobalPolicyValue to the test.
        /// </summary>
        public bool Read<T>(string name, out T value) => TryGetGlobalPolicyValue(name, out value);
    }

    private sealed class MonitorPolicy(IReadOnlyDictionary<string, string> values) : ITestMonitorPolicy
    {
        public string this[string policyName] => values.GetValueOrDefault(policyName);
        public string DataDirectory => Path.GetTempPath();
        public string PolicyKeyPrefix => "Test";
    }

    /// <summary>Logger services whose loggers record every message text.</summary>
    private sealed class Sink : ILoggerServices
    {
        public List<string> Lines { get; } = [];

        public ILog GetLogger(Type type)
        {
            // All loggers from one Sink record into its single Lines list.
            var log = DispatchProxy.Create<ILog, RecordingLog>();
            ((RecordingLog)(object)log).Lines = Lines;
            return log;
        }
    }

    public class RecordingLog : DispatchProxy
    {
        internal List<string> Lines;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Members returning bool answer true, so every level check passes and each message
            // reaches Lines.
            if (method.ReturnType == typeof(bool))
                return true;
            // Lines is shared by every logger of the Sink, so adds are locked.
            if (args.Length > 0)
                lock (Lines) Lines.Add(args[0]?.ToString());
            return null;
        }
    }
}
