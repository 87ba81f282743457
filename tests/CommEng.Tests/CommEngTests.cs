using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace CommEng.Tests;

/// <summary>
/// The CommEng program (CommEng + MivoRia.Agent.Services.CommEng.Library on the
/// MivoRia.Agent.Services.MicroserviceProcess host, wired by CommEng.config.json) against the core servers stand-in on
/// 127.0.0.1.
/// </summary>
public class CommEngTests
{
    /// <summary>
    /// Picks one family's entry from the server_status JSON by its "family" name; First throws when
    /// no entry has that name, which fails the test.
    /// </summary>
    private static JsonNode Family(string statusJson, string family) =>
        JsonNode.Parse(statusJson)!["families"]!.AsArray().First(f => (string)f!["family"]! == family)!;

    [Fact]
    public void Starts_FetchesDynamicConfigWithIdentityHeaders_AndHealthChecksServers()
    {
        using var run = new CommEngRun();
        // The process output is added to the failure message, so a process that never started can
        // be told apart from one that never sent the request.
        Assert.True(CommEngRun.WaitFor(() => run.RequestsLog.Contains("POST /hawkscheduleserver/sncfg.ashx")), run.Output + run.RequestsLog);
        Assert.True(CommEngRun.WaitFor(() => run.RequestsLog.Contains("GET /hawklogserver/health")), run.RequestsLog);
        var configRequest = run.RequestsLog.Split('\n').First(l => l.Contains("sncfg.ashx"));
        // the project's own encrypted identifiers: "c;<MAC>;<token>;<hash>" and "m;<MACHINE>;<hash>"
        Assert.Matches("CPM=c;[^;]+;[^;]*;\\S+ CPID=m;[^;]+;\\S+ bytes=[1-9]", configRequest);
    }

    [Fact]
    public void MalformedDynamicConfig_IsLogged_AndNotCached()
    {
        // A short polling interval, so the worker reads the sncfg file written below again soon
        // after it changes.
        using var run = new CommEngRun(new() { ["DynamicConfigWorker_PollingInterval"] = "1000" });
        // This content is not a valid dynamic configuration: it must be logged and must never be
        // cached to DynamicConfig.dta.
        File.WriteAllText(Path.Combine(run.Data, "sncfg"), "SNCFG-data");
        Assert.True(CommEngRun.WaitFor(() => run.Output.Contains("Dynamic configuration not processed")), run.Output);
        Assert.False(File.Exists(Path.Combine(run.Tmp, "var", "DynamicConfig.dta")));
    }

    [Fact]
    public void AgentCtl_ServerStatus_PrintsFamiliesSelectionAndHealthChecks_AndBogusIsUnknown()
    {
        using var run = new CommEngRun();
        // server_status is polled until a health check has returned 200, so the selection read
        // next has settled.
        Assert.True(CommEngRun.WaitFor(() => File.Exists(run.Socket) && run.AgentCtl("server_status").Item2.Contains("\"httpStatusCode\":200")), run.Output);

        var (code, json) = run.AgentCtl("server_status");
        Assert.Equal(0, code);
        var scheduler = Family(json, "scheduler");
        Assert.Equal($"http://127.0.0.1:{run.StandInPort}", (string)scheduler["selection"]!["currentServer"]!);
        Assert.False((bool)scheduler["selection"]!["isUsingBackup"]!);

        var (bogusCode, bogus) = run.AgentCtl("bogus");
        Assert.Equal(2, bogusCode);
        Assert.Contains("unknown_command", bogus);
    }

    [Fact]
    public void StandInStopped_FailedRequestsMoveToBackupServer_AndServerStatusShowsIt()
    {
        // The primary is a port nothing listens on; one failure is enough to move to the backup.
        var deadPrimary = $"http://127.0.0.1:{CommEngRun.FreePort()}";
        var env = new Dictionary<string, string> { ["CoreServersTrackerBo_FailureCountThreshold"] = "1" };
        // The backup is also a free port, so after StopStandIn no server answers and the failures
        // keep counting.
        using var failing = new CommEngRun(env, $"{deadPrimary},http://127.0.0.1:{CommEngRun.FreePort()}");
        failing.StopStandIn();

        string json = "";
        // The backup switch and the failed health check are reported separately, so both are awaited.
        Assert.True(CommEngRun.WaitFor(() => File.Exists(failing.Socket)
            && (json = failing.AgentCtl("server_status").Item2).Contains("\"isUsingBackup\":true")
            && Family(json, "scheduler")["healthChecks"]!.AsArray().Any(c => c!["error"] != null && c["httpStatusCode"] == null)), failing.Output + json);
    }

    [Fact]
    public void HttpsForwarder_ForwardsRequestWithIdentityHeaders_AndReturnsCoreResponseHeaders()
    {
        var port = CommEngRun.FreePort();
        var certFile = Path.Combine(Path.GetTempPath(), $"commeng-cert-{port}.pfx");
        using (var key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from a day before to a day after now, so small clock differences cannot make
            // the certificate not yet valid.
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            File.WriteAllBytes(certFile, cert.Export(X509ContentType.Pfx));
        }
        using var run = new CommEngRun(new()
        {
            ["KestrelWebHost_HttpsListenPort"] = port.ToString(),
            ["KestrelWebHost_ListenLocalHostOnly"] = "true",
            ["KestrelWebHost_ServerPfxCertificateFilenamePosix"] = certFile,
        });

        // The certificate is self-signed, so this client accepts any server certificate.
        using var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        HttpResponseMessage? response = null;
        // Send throws HttpRequestException until the HTTPS listener is up; each such attempt
        // counts as not ready yet.
        Assert.True(CommEngRun.WaitFor(() =>
        {
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, $"https://127.0.0.1:{port}/hawkscheduleserver/sn.ashx?a=gettests");
                message.Headers.Add("CPM", "legacy-node");
                message.Headers.Add("CPID", "0A0B0C");
                message.Headers.Add("X-Not-Forwarded", "1");
                response = client.Send(message);
                return true;
            }
            catch (HttpRequestException) { return false; }
        }), run.Output);

        Assert.Equal("TESTDATA-1234", response!.Content.ReadAsStringAsync().Result);
        // The logged request keeps the caller's CPM and CPID values as sent, rather than the "c;"
        // and "m;" identifiers of the first test.
        Assert.Contains("GET /hawkscheduleserver/sn.ashx?a=gettests CPM=legacy-node CPID=0A0B0C", run.RequestsLog);
        File.Delete(certFile);
    }
}
