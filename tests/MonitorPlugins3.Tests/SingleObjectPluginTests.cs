using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Xunit;
using Xunit.Abstractions;

namespace MonitorPlugins3.Tests;

/// <summary>
/// The SNO plug-in (070) fetches one object over libcurl (stubs/MivoRia.CurlSharp) from nginx on 127.0.0.1.
/// </summary>
public class SingleObjectPluginTests(ITestOutputHelper output)
{
    private IReadOnlyDictionary<string, object> Fetch(string url, bool ignoreSslErrors = false)
    {
        var work = PluginHost.TempDir();
        using var director = PluginHost.CreateDirector("SingleObjectTestMonitor", work, new Dictionary<string, string> { ["IsKerberosEnabled"] = "false" });
        Assert.Empty(director.Failures);
        var results = director.TemporaryDirectDispatchTest(new Uri(url),
            PluginHost.Caps(("common.test.max-step-time", new Seconds(10)), ("common.test.flag.ignore-ssl-errors", ignoreSslErrors)));
        var step = results.MonitorResults.Single().StepResults.Single();
        var data = step.Metrics.Single().MetricData;
        foreach (var kv in data) output.WriteLine($"{kv.Key} = {kv.Value} ({kv.Value?.GetType().Name})");
        foreach (var kv in step.OtherData) output.WriteLine($"step {kv.Key} = {kv.Value} ({kv.Value?.GetType().Name})");
        foreach (var l in PluginHost.LogLines) output.WriteLine(l);
        return data;
    }

    [Fact]
    public void Http()
    {
        using var nginx = new NginxPeer();
        Fetch($"cp-sno-http://127.0.0.1:{nginx.HttpPort}/index.html");
    }

    [Fact]
    public void Https()
    {
        using var nginx = new NginxPeer();
        Fetch($"cp-sno-https://127.0.0.1:{nginx.HttpsPort}/index.html", ignoreSslErrors: true);
    }

    [Fact]
    public void HttpsUntrusted()
    {
        using var nginx = new NginxPeer();
        Fetch($"cp-sno-https://127.0.0.1:{nginx.HttpsPort}/index.html");
    }

    [Fact]
    public void NotFound()
    {
        using var nginx = new NginxPeer();
        Fetch($"cp-sno-http://127.0.0.1:{nginx.HttpPort}/missing.html");
    }

    [Fact]
    public void Refused()
    {
        Fetch($"cp-sno-http://127.0.0.1:{NginxPeer.FreePort()}/index.html");
    }
}
