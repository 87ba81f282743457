using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using Xunit;

namespace MonitorPlugins3.Tests;

/// <summary>
/// The values of a CLI tool's metric data, read by the General CLI plug-in's dictionary converter.
/// </summary>
public class GmStringObjectDictionaryJsonConverterTests : IDisposable
{
    private readonly string _work = PluginHost.TempDir();

    [Fact]
    public void StringValueThatLooksLikeADate_StaysThatString()
    {
        var data = RunTool("""{"cp-echo-tool.results.text.started":"2024-05-06T07:08:09Z"}""");

        Assert.Equal("2024-05-06T07:08:09Z", data["cp-echo-tool.results.text.started"]);
    }

    [Fact]
    public void FloatValueWhoseKeyEndsInPort_StaysANumber()
    {
        var data = RunTool("""{"cp-echo-tool.results.metrics.transport":1.5}""");

        Assert.Equal(1.5, Convert.ToDouble(data["cp-echo-tool.results.metrics.transport"]));
    }

    public void Dispose() => Directory.Delete(_work, true);

    private IReadOnlyDictionary<string, object> RunTool(string metricData)
    {
        var ctm = Directory.CreateDirectory(Path.Combine(_work, "ctms", "echo-tool")).FullName;
        File.WriteAllText(Path.Combine(ctm, "manifest.json"),
            """{"Name":"EchoTestMonitor","ManifestVersion":1,"MonitorVersion":"1.0.0","SchemeIds":["cp-echo-tool"],"Components":[{"Path":"tool.sh","Checksum":""}]}""");
        File.WriteAllText(Path.Combine(ctm, "manifest.json.checksum"), "-");
        var tool = Path.Combine(ctm, "tool.sh");
        File.WriteAllText(tool, "#!/bin/sh\ncat > /dev/null\necho '{\"MonitorResults\":[{\"StepResults\":[{\"Metrics\":[{\"MetricData\":" + metricData + "}],\"OtherData\":{}}],\"OtherData\":{}}],\"OtherData\":{}}'\n");
        File.SetUnixFileMode(tool, (UnixFileMode)Convert.ToInt32("755", 8));
        using var director = PluginHost.CreateDirector("GeneralCliTestMonitor", _work, new Dictionary<string, string>
        {
            ["CtmBaseLocation"] = Path.Combine(_work, "ctms"),
            ["CtmPreferredLocation"] = "",
            ["EchoTestMonitor_DataDirectory"] = _work,
        });
        Assert.Empty(director.Failures);

        var url = new Uri("cp-echo-tool://127.0.0.1/check");
        using var session = director.CreateMonitorTestSession(url.Scheme, CancellationToken.None);
        session.ExecuteCommand(new NewSession(PluginHost.Caps(("common.test.max-step-time", new Seconds(20)), ("common.test.test-id", new TestId(42, 0)))));
        session.ExecuteCommand(new NavigateTo(url));
        return PluginHost.Metric(session.EndSession());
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
}
