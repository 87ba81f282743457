using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using Xunit;

namespace MonitorPlugins3.Tests;

/// <summary>
/// The General CLI plug-in (MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor), run by Hosting, finds a CLI test tool
/// (CTM) by its manifest, runs it with the test policy on standard input and turns the JSON results it prints into test
/// results.
/// </summary>
public class GeneralCliPluginTests : IDisposable
{
    private readonly string _work = PluginHost.TempDir();

    /// <summary>
    /// URL_SEEN is replaced with true or false by the tool's sed command.
    /// </summary>
    private const string ResultJson = """{"MonitorResults":[{"StepResults":[{"Metrics":[{"MetricData":{"cp-echo-tool.results.metrics.pages.number":3,"cp-echo-tool.results.flag.url-received.boolean":URL_SEEN}}],"OtherData":{}}],"OtherData":{}}],"OtherData":{}}""";

    [Fact]
    public void ManifestTool_RunsWithThePolicy_AndItsJsonBecomesTheResults()
    {
        // The tool reads the policy from standard input and records whether the test URL was
        // passed in.
        var tool = "input=$(cat)\ncase \"$input\" in *cp-echo-tool://127.0.0.1/check*) seen=true;; *) seen=false;; esac\n" +
                   $"echo '{ResultJson}' | sed \"s/URL_SEEN/$seen/\"\n";
        using var director = CreateDirector(tool);

        var results = Run(director, "cp-echo-tool://127.0.0.1/check");

        var data = PluginHost.Metric(results);
        // The JSON integer is expected as a long (3L), not an int.
        Assert.Equal(3L, data["cp-echo-tool.results.metrics.pages.number"]);
        Assert.Equal(true, data["cp-echo-tool.results.flag.url-received.boolean"]);
    }

    [Fact]
    public void FailingTool_TakesTheFatalPluginErrorPath()
    {
        // The tool writes only to standard error and exits with 3, so its standard output stays
        // empty.
        using var director = CreateDirector("cat > /dev/null\necho 'browser not found' >&2\nexit 3\n");

        var ex = Assert.Throws<FatalPluginMonitorException>(() => Run(director, "cp-echo-tool://127.0.0.1/check"));

        Assert.Contains("must not be Null, Empty or Whitespace", ex.Message);
    }

    [Fact]
    public void UnknownScheme_IsNotServed()
    {
        using var director = CreateDirector("echo '{}'\n");

        Assert.False(director.IsMonitorAvailable(new Uri("cp-other-tool://127.0.0.1/")));
        Assert.True(director.IsMonitorAvailable(new Uri("cp-echo-tool://127.0.0.1/")));
    }

    [Theory]
    [InlineData("""{"cp-echo-tool.results.text.started":"2024-05-06T07:08:09Z"}""", "cp-echo-tool.results.text.started", "2024-05-06T07:08:09Z")] // a string that looks like a date stays that string
    [InlineData("""{"cp-echo-tool.results.metrics.transport":1.5}""", "cp-echo-tool.results.metrics.transport", 1.5)] // a float whose key ends in "port" stays a number
    public void MetricValues_KeepTheTypeTheToolPrinted(string metricData, string key, object expected)
    {
        // Wraps the given MetricData in the same results envelope as ResultJson.
        using var director = CreateDirector("cat > /dev/null\necho '{\"MonitorResults\":[{\"StepResults\":[{\"Metrics\":[{\"MetricData\":" + metricData + "}],\"OtherData\":{}}],\"OtherData\":{}}],\"OtherData\":{}}'\n");

        var data = PluginHost.Metric(Run(director, "cp-echo-tool://127.0.0.1/check"));

        Assert.Equal(expected, data[key]);
    }

    /// <summary>
    /// The plug-in is driven by WebDriver commands, as TxEng drives it: new session, navigate to the test URL.
    /// </summary>
    public void Dispose() => Directory.Delete(_work, true);

    private static ITestResults Run(PluginHost.RecordingDirector director, string url)
    {
        // The session is chosen by the URL's scheme.
        using var session = director.CreateMonitorTestSession(new Uri(url).Scheme, CancellationToken.None);
        // The session must be initialized with the capabilities before it navigates.
        session.ExecuteCommand(new NewSession(PluginHost.Caps(("common.test.max-step-time", new Seconds(20)), ("common.test.test-id", new TestId(42, 0)))));
        session.ExecuteCommand(new NavigateTo(new Uri(url)));
        return session.EndSession();
    }

    private sealed class NewSession(ITestMonitorCapabilities caps) : INewSessionCommand
    {
        public string MonitorSchemeId => null;
        public IWebDriverCommandResponse Execute(IWebDriverSession session) { session.Initialize(caps); return null; }
        public void Initialize(string jsonCommandParameters) { }
        public void Initialize<T, P>(string jsonCommandParameters, T testObj, P proxySettings) where T : class where P : class { }
    }

    private sealed class NavigateTo(Uri url) : IWebDriverCommand
    {
        public IWebDriverCommandResponse Execute(IWebDriverSession session) { session.Get(url); return null; }
        public void Initialize(string jsonCommandParameters) { }
    }

    /// <summary>
    /// A CTM folder (manifest, checksum file, the tool as a shell script) under the policy's CTM base location.
    /// </summary>
    private PluginHost.RecordingDirector CreateDirector(string toolScript)
    {
        var work = _work;
        // The CTM folder sits under the CtmBaseLocation given to the director below.
        var ctm = Directory.CreateDirectory(Path.Combine(work, "ctms", "echo-tool")).FullName;
        File.WriteAllText(Path.Combine(ctm, "manifest.json"),
            """{"Name":"EchoTestMonitor","ManifestVersion":1,"MonitorVersion":"1.0.0","SchemeIds":["cp-echo-tool"],"Components":[{"Path":"tool.sh","Checksum":""}]}""");
        File.WriteAllText(Path.Combine(ctm, "manifest.json.checksum"), "-");
        var tool = Path.Combine(ctm, "tool.sh");
        File.WriteAllText(tool, "#!/bin/sh\n" + toolScript);
        // Octal 755 (decimal 493) is rwxr-xr-x, so the script can be executed.
        File.SetUnixFileMode(tool, (UnixFileMode)Convert.ToInt32("755", 8));

        var director = PluginHost.CreateDirector("GeneralCliTestMonitor", work, new Dictionary<string, string>
        {
            ["CtmBaseLocation"] = Path.Combine(work, "ctms"),
            ["CtmPreferredLocation"] = "",
            ["EchoTestMonitor_DataDirectory"] = work,
        });
        // The director only records load and initialization failures, so they are checked here
        // before a test runs.
        Assert.Empty(director.Failures);
        return director;
    }
}
