using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Services.Tests;
using Xunit;

namespace TxEng.Tests;

/// <summary>
/// TxEng (TxEng + MivoRia.Agent.Services.TxEng.Library on the MivoRia.Agent.Services.MicroserviceProcess host) run as a
/// user runs it, with its interpreter TxInterp.js under node and every plug-in of bin/Plugins. The test stands in for
/// TestEng: it posts an ITransactionExecuteScriptMessage to TxEng.Operations and reads the
/// ITransactionResultAvailableMessage that TxEng sends to TestEng.Operations.
/// Peers: nginx on 127.0.0.1 (pages one.html and two.html), mosquitto, node (Debian nodejs); the custom-script
/// plug-in's sandbox (its own policy's data directory) holds probe.sh.
/// </summary>
public sealed class TxEngHost : IDisposable
{
    /// <summary>
    /// One directory for the whole fixture holds the pages, the nginx files and every channel
    /// socket.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("txeng-").FullName;
    public int Port { get; }
    private readonly Process _nginx;
    public ServiceProcess TxEng { get; }

    public TxEngHost()
    {
        var www = Directory.CreateDirectory(Path.Combine(Dir, "www")).FullName;
        File.WriteAllText(Path.Combine(www, "one.html"), "<html>page one</html>");
        File.WriteAllText(Path.Combine(www, "two.html"), "<html>page two</html>");
        var sandbox = Directory.CreateDirectory(Path.Combine(Dir, "custom", "sandbox")).FullName;
        File.WriteAllText(Path.Combine(sandbox, "probe.sh"), "#!/bin/sh\necho probe ran\n");
        File.SetUnixFileMode(Path.Combine(sandbox, "probe.sh"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        File.SetUnixFileMode(sandbox, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        // Port 0 makes the system pick a free port, which is released again so nginx can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // daemon off and master_process off keep nginx a single child process that Dispose can
        // kill, and every file it writes stays in Dir.
        File.WriteAllText(Path.Combine(Dir, "nginx.conf"),
            $"daemon off; master_process off; pid {Dir}/nginx.pid; error_log {Dir}/error.log; events {{}}\n" +
            $"http {{ access_log {Dir}/access.log; client_body_temp_path {Dir}; proxy_temp_path {Dir}; fastcgi_temp_path {Dir};\n" +
            $"  uwsgi_temp_path {Dir}; scgi_temp_path {Dir}; server {{ listen 127.0.0.1:{Port}; root {www}; }} }}\n");
        // -e sets the error log before the config is read, so startup errors also land in Dir.
        _nginx = Process.Start(new ProcessStartInfo("/usr/sbin/nginx", $"-e {Dir}/error.log -p {Dir} -c {Dir}/nginx.conf") { RedirectStandardError = true })!;

        var bin = ServiceProcess.BinDir("TxEng");
        // Settings reach TxEng as environment variables; the endpoint prefix puts its channel
        // sockets in Dir as <channel>.sock.
        TxEng = new ServiceProcess(Path.Combine(bin, "TxEng.dll"), new Dictionary<string, string>
        {
            ["SocketTransport_EndpointPathPrefix"] = Dir + "/",
            ["TxTestContext_InterpreterPathLinux"] = Path.Combine(bin, "TxInterp"),
            ["TestMonitorHosting_PluginsRootDirectoryLinux"] = Path.Combine(ServiceProcess.RepoRoot, "bin", "Plugins"),
            ["CustomTestMonitor_DataDirectory"] = Path.Combine(Dir, "custom"),
        });
        // TxEng counts as started once its TxEng.Operations socket exists; it gets up to 60 s.
        Assert.True(WaitFor(() => File.Exists(Path.Combine(Dir, "TxEng.Operations.sock")), 60), "TxEng did not start: " + TxEng.Output);
    }

    /// <summary>
    /// Checks the condition every 100 ms and returns false once more than the given number of
    /// seconds has passed.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int seconds)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(100);
        }
        return true;
    }

    public string Url(string page) => $"cp-sno-http://127.0.0.1:{Port}/{page}";

    /// <summary>Writes one message, as plain JSON array (the serializer's pure-JSON form), to a channel socket.</summary>
    public void Post(string channel, string typeId, object body)
    {
        // Header fields are wrapped as { Value: ... }, the form in which the serializer writes
        // them.
        var message = new Dictionary<string, object>
        {
            ["TypeId"] = new { Value = typeId }, ["MessageId"] = new { Value = Guid.NewGuid() },
            ["Destination"] = new { Value = "TxEng" }, ["Source"] = new { Value = "TestEng" },
        };
        // The body's properties become top-level fields of the message next to the header.
        foreach (var p in body.GetType().GetProperties()) message[p.Name] = p.GetValue(body)!;
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        socket.Connect(new UnixDomainSocketEndPoint(Path.Combine(Dir, channel + ".sock")));
        // Even a single message is sent inside a JSON array.
        socket.Send(JsonSerializer.SerializeToUtf8Bytes(new[] { message }));
    }

    /// <summary>
    /// Sends the script as a transaction test to TxEng and returns the result message TxEng sends back to
    /// TestEng.Operations (Int32 length, then the JSON body). whileRunning runs once the request is out.
    /// </summary>
    public JsonElement RunScript(string script, Action? whileRunning = null) =>
        RunTest(new Dictionary<string, object> { ["Test"] = new { Urls = new[] { Url("one.html") }, TransactionScript = script } }, whileRunning);

    /// <summary>A test of the first URL's kind (its fields as TestEng sends them), run as the script open(url).</summary>
    public JsonElement RunTest(string url, object? settings = null, IDictionary<string, object>? fields = null)
    {
        // The caller's dictionary is copied, so it is never changed.
        var test = new Dictionary<string, object>(fields ?? new Dictionary<string, object>());
        var testSettings = JsonSerializer.SerializeToNode(settings ?? new { })!.AsObject();
        // Urls and TransactionScript always replace any settings of the same name.
        testSettings["Urls"] = new System.Text.Json.Nodes.JsonArray(url);
        testSettings["TransactionScript"] = $"open('{url}');";
        test["Test"] = testSettings;
        return RunTest(test, null);
    }

    private JsonElement RunTest(Dictionary<string, object> test, Action? whileRunning)
    {
        var path = Path.Combine(Dir, "TestEng.Operations.sock");
        // A socket file left from an earlier run would make Bind fail.
        File.Delete(path);
        using var server = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        server.Bind(new UnixDomainSocketEndPoint(path));
        // The listener is set up before the request is posted, so TxEng's reply always finds it.
        server.Listen(1);
        Post("TxEng.Operations", "TxEng:TransactionExecuteScriptMessage", new
        {
            TestEnvelope = new
            {
                ContextSettings = new { },
                Test = new Dictionary<string, object>(test)
                {
                    ["TestManagement"] = new { TestTypeId = "Transactional", ApiTransactionScriptType = "JavaScript", MultiTestInfo = Array.Empty<object>() },
                },
            },
        });
        // whileRunning runs before the accept; it must not wait for the result itself.
        whileRunning?.Invoke();
        var accept = server.AcceptAsync();
        Assert.True(accept.Wait(TimeSpan.FromSeconds(90)), "no result from TxEng: " + TxEng.Output);
        using var stream = new NetworkStream(accept.Result, true);
        using var data = new MemoryStream();
        // Reads until TxEng closes the connection.
        stream.CopyTo(data);
        // The first 4 bytes hold the body length big-endian, e.g. 00 00 01 2C means 300 bytes of
        // JSON starting at offset 4.
        var bytes = data.ToArray();
        // the JSON body (binary buffers may follow it)
        var root = JsonDocument.Parse(bytes.AsMemory(4, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes))).RootElement;
        Assert.Equal("TxEng:TransactionResultAvailableMessage", root.GetProperty("TypeId").GetProperty("Value").GetString());
        return root;
    }

    public void Dispose()
    {
        TxEng.Dispose();
        // nginx may already have exited on its own.
        if (!_nginx.HasExited) _nginx.Kill();
        _nginx.WaitForExit();
        Directory.Delete(Dir, true);
    }
}

public class TxEngTests(TxEngHost host) : IClassFixture<TxEngHost>
{
    /// <summary>
    /// The steps of the first monitor result only.
    /// </summary>
    private static JsonElement[] Steps(JsonElement result) =>
        result.GetProperty("TestEnvelope").GetProperty("TestResults").GetProperty("MonitorResults")[0]
              .GetProperty("StepResults").EnumerateArray().ToArray();

    /// <summary>
    /// Returns null when the step has no such key.
    /// </summary>
    private static string Other(JsonElement step, string key) =>
        step.GetProperty("OtherData").TryGetProperty(key, out var v) ? v.GetProperty("#value").GetString()! : null!;

    private static JsonElement Metric(JsonElement step, string key) =>
        step.GetProperty("Metrics")[0].GetProperty("MetricData").GetProperty(key).GetProperty("#value");

    [Fact]
    public void TwoStepScript_ReturnsResultsPerStep()
    {
        var result = host.RunScript($"open('{host.Url("one.html")}');\nopen('{host.Url("two.html")}');");

        // A script that succeeds has no Status at all.
        Assert.False(result.TryGetProperty("Status", out _));
        var steps = Steps(result);
        Assert.Equal(2, steps.Length);
        for (var i = 0; i < 2; i++)
        {
            var page = i == 0 ? "one" : "two";
            Assert.Equal(200, Metric(steps[i], "common.results.waterfall.protocol.http-status-code").GetInt32());
            Assert.Equal($"http://127.0.0.1:{host.Port}/{page}.html", Metric(steps[i], "common.results.waterfall.url").GetString());
            var body = Convert.FromBase64String(Metric(steps[i], "common.results.waterfall.response.body.encoded-data").GetProperty("Data").GetString()!);
            Assert.Equal($"<html>page {page}</html>", Encoding.UTF8.GetString(body));
            Assert.NotNull(Other(steps[i], "common.results.metrics.timeframe.step"));
        }
    }

    [Fact]
    public void MissingPage_EndsScriptWithResponseCodeError()
    {
        var result = host.RunScript($"open('{host.Url("one.html")}');\nopen('{host.Url("missing.html")}');\nopen('{host.Url("two.html")}');");

        // The status of a failed response reads "<code> - <name>".
        Assert.Equal("404 - NotFound", result.GetProperty("Status").GetString());
        var steps = Steps(result);
        Assert.Equal(2, steps.Length); // the third page is never fetched
        Assert.Equal(404, Metric(steps[1], "common.results.waterfall.protocol.http-status-code").GetInt32());
        Assert.Equal("common.results.error.other.response-code-failure", Other(steps[1], "common.results.error-code"));
    }

    [Fact]
    public void StopMessage_EndsRunningScript()
    {
        // The ?stop query makes this request easy to find in nginx's access log.
        var result = host.RunScript($"open('{host.Url("one.html?stop")}');\npause(60000);\nopen('{host.Url("two.html")}');", () =>
        {
            // once the first page is fetched the script pauses: stop it through its interpreter's channel
            Assert.True(TxEngHost.WaitFor(() => File.Exists(Path.Combine(host.Dir, "access.log")) &&
                File.ReadAllText(Path.Combine(host.Dir, "access.log")).Contains("/one.html?stop"), 60), "first step did not run: " + host.TxEng.Output);
            // The interpreter's own channel is TxEng.Operations-<suffix>; Single also asserts that
            // exactly one interpreter is running.
            var channel = Path.GetFileNameWithoutExtension(Directory.GetFiles(host.Dir, "TxEng.Operations-*.sock").Single());
            host.Post(channel, "TxEng:TxiStopTestExecutionMessage", new { ErrorCode = "common.results.error.tx.stopped", ErrorMessage = "stopped by operator" });
        });

        Assert.Equal("stopped by operator", result.GetProperty("Status").GetString());
        var steps = Steps(result);
        // Only the step fetched before the pause is reported, and it carries the stop's error
        // code.
        Assert.Single(steps);
        Assert.Equal("common.results.error.tx.stopped", Other(steps[0], "common.results.error-code"));
    }

    [Fact]
    public void StartStep_NamesTheStepOfTheNextPage()
    {
        var result = host.RunScript($"startStep('first');\nopen('{host.Url("one.html")}');\nstartStep('second');\nopen('{host.Url("two.html")}');");

        var steps = Steps(result);
        Assert.Equal(2, steps.Length);
        Assert.Equal(new[] { "first", "second" }, steps.Select(s => Other(s, "common.results.tx.step-name")));
        Assert.All(steps, s => Assert.Equal(200, Metric(s, "common.results.waterfall.protocol.http-status-code").GetInt32()));
    }

    [Fact]
    public void RuntimeError_RunsTheCommandsQueuedBeforeIt()
    {
        // open() is queued before the runtime error occurs, and the queued fetch still runs.
        var result = host.RunScript($"open('{host.Url("one.html?queued")}');\nnoSuchFunction();");

        Assert.Equal("noSuchFunction is not defined", result.GetProperty("Status").GetString());
        Assert.Equal(200, Metric(Steps(result).Single(), "common.results.waterfall.protocol.http-status-code").GetInt32());
    }

    [Fact]
    public void CustomScript_RunsFromItsOwnPolicysSandbox()
    {
        // RequestSendData goes out as an int array of the UTF-8 bytes of the JSON that names
        // probe.sh in the sandbox.
        var result = host.RunTest("cp-shell://localhost", new { RequestSendData = Encoding.UTF8.GetBytes("{\"shell_command_file_name\":\"probe.sh\"}").Select(b => (int)b) });

        Assert.Equal("probe ran\n", Metric(Steps(result).Single(), "cp-shell.results.command-execution-output").GetString());
    }

    [Fact]
    public void Mqtt_SubscribesAndPublishesTheTestsTopics()
    {
        var port = FreePort();
        // Anonymous access on loopback, with log_type all, so received publishes show up in
        // mosquitto's log.
        File.WriteAllText(Path.Combine(host.Dir, "mosquitto.conf"), $"listener {port} 127.0.0.1\nallow_anonymous true\nlog_type all\n");
        using var mosquitto = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", $"-c {host.Dir}/mosquitto.conf") { RedirectStandardError = true, RedirectStandardOutput = true })!;
        // Waits up to 10 s for the broker to accept TCP connections.
        Assert.True(TxEngHost.WaitFor(() => { try { using var c = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, 10));
        try
        {
            var result = host.RunTest($"cp-mqtt://127.0.0.1:{port}", null,
                new Dictionary<string, object> { ["SubscribeTopic"] = "mivoria/t", ["PublishTopic"] = "mivoria/t", ["PublishMessage"] = "hello" });

            var step = Steps(result).Single();
            Assert.True(Metric(step, "cp-mqtt.results.metric.size.subscribe.message").GetInt32() > 0);
            Assert.True(Metric(step, "cp-mqtt.results.metric.size.publish.message").GetInt32() > 0);
        }
        finally { mosquitto.Kill(); }
        // Both streams are read only after the kill, when they are bound to end.
        Assert.Contains("Received PUBLISH from", mosquitto.StandardError.ReadToEnd() + mosquitto.StandardOutput.ReadToEnd());
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void ScriptSyntaxError_EndsWithSyntaxErrorCode()
    {
        var result = host.RunScript("open('x';");

        Assert.Contains("after argument list", result.GetProperty("Status").GetString());
        // The syntax error's code is on the last step of the result.
        Assert.Equal("common.results.error.tx.error.syntax-error", Other(Steps(result).Last(), "common.results.error-code"));
    }
}
