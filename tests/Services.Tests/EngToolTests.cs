using Xunit;

namespace Services.Tests;

/// <summary>
/// EngTool (EngTool + MivoRia.Agent.Services.Tools.EngTool.Library on the MivoRia.Agent.Services.MicroserviceProcess
/// micro-service host), run as a user runs it. Sockets go to a temporary directory through the SocketTransport policy;
/// a second EngTool, started from a copy named TestEng.dll (the address is the program file name), stands in for the
/// TestEng service.
/// </summary>
public class EngToolTests : IDisposable
{
    private static readonly string EngToolDll = Path.Combine(ServiceProcess.BinDir("EngTool"), "EngTool.dll");
    private readonly string _tmp = Directory.CreateTempSubdirectory("engtool-").FullName;

    private Dictionary<string, string> Env(int waitMs) => new()
    {
        ["SocketTransport_EndpointPathPrefix"] = _tmp + "/",
        ["EngTool_ResponseMessageWaitTimeout"] = waitMs.ToString(),
    };

    private string RunEngTool(params string[] args) => RunEngTool(1000, args);

    /// <summary>EngTool waits waitMs for a reply after its command; sends go out meanwhile.</summary>
    private string RunEngTool(int waitMs, params string[] args)
    {
        using var p = new ServiceProcess(EngToolDll, Env(waitMs), args);
        Assert.True(p.WaitForExit(TimeSpan.FromSeconds(60)), "EngTool did not end: " + p.Output);
        return p.Output;
    }

    /// <summary>
    /// A copy of the EngTool program as TestEng.dll: its address (the program file name) is TestEng,
    /// so it listens on TestEng.Operations and TestEng.Control, with EngTool's dummy handlers.
    /// </summary>
    private ServiceProcess StartFakeTestEng(int waitMs)
    {
        var dir = Path.Combine(_tmp, "fake");
        Directory.CreateDirectory(dir);
        foreach (var f in Directory.GetFiles(Path.GetDirectoryName(EngToolDll)!))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
        foreach (var ext in new[] { ".dll", ".deps.json", ".runtimeconfig.json" })
            File.Move(Path.Combine(dir, "EngTool" + ext), Path.Combine(dir, "TestEng" + ext));
        var deps = Path.Combine(dir, "TestEng.deps.json");
        File.WriteAllText(deps, File.ReadAllText(deps).Replace("\"EngTool.dll\"", "\"TestEng.dll\""));
        var p = new ServiceProcess(Path.Combine(dir, "TestEng.dll"), Env(waitMs), "TestEng", "version");
        Assert.True(p.WaitForOutput("v1.", TimeSpan.FromSeconds(60)), "fake TestEng did not start: " + p.Output);
        return p;
    }

    [Fact]
    public void Version_PrintsProgramVersion()
    {
        Assert.Contains("v1.0.0.0", RunEngTool("TestEng", "version"));
    }

    [Fact]
    public void Send_ExecuteTest_ArrivesAtRunningService()
    {
        using var receiver = StartFakeTestEng(60000);
        var sent = RunEngTool(3000, "TestEng", "send", "ExecuteTest", "{}");
        Assert.True(receiver.WaitForExit(TimeSpan.FromSeconds(30)), "no message arrived: " + receiver.Output + sent);
        // EngTool's receiver prints the body of the message it got
        Assert.Contains("\"TestEnvelope\"", receiver.Output);
    }

    [Fact]
    public void Send_TransactionExecuteScript_RunsInTxEngAndItsResultComesBackToEngTool()
    {
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}";
        free.Stop();
        using var pages = new System.Net.HttpListener { Prefixes = { url + "/" } };
        pages.Start();
        _ = Task.Run(() => { while (true) using (var r = pages.GetContext().Response) r.OutputStream.Write("<html>page</html>"u8); });
        var bin = ServiceProcess.BinDir("TxEng");
        var env = Env(0);
        env["TxTestContext_InterpreterPathLinux"] = Path.Combine(bin, "TxInterp");
        env["TestMonitorHosting_PluginsRootDirectoryLinux"] = Path.Combine(ServiceProcess.RepoRoot, "bin", "Plugins", "MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor");
        using var txEng = new ServiceProcess(Path.Combine(bin, "TxEng.dll"), env);
        var body = """{"TestEnvelope":{"ContextSettings":{},"Test":{"Test":{"Urls":["cp-sno-URL/one.html"],"TransactionScript":"open(\"cp-sno-URL/one.html\");\nopen(\"cp-sno-URL/two.html\");"},"TestManagement":{"TestTypeId":"Transactional","ApiTransactionScriptType":"JavaScript","MultiTestInfo":[]}}}}""".Replace("URL", url);
        // TxEng sends the result to the message's Source, EngTool, which waits for it and prints it
        var output = RunEngTool(45000, "TxEng", "send", "TransactionExecuteScript", body);
        Assert.Contains($"\"{url}/two.html\"", output);
    }

    [Fact]
    public void Send_ReplyArrivingWhileStillSending_EndsTheWait()
    {
        // stands in for TestEng: answers the first message at once by sending it back to its source
        using var listener = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.Unix, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
        listener.Bind(new System.Net.Sockets.UnixDomainSocketEndPoint(Path.Combine(_tmp, "TestEng.Operations.sock")));
        listener.Listen(100);
        _ = Task.Run(() =>
        {
            for (var first = true; ; first = false)
            {
                using var s = new System.Net.Sockets.NetworkStream(listener.Accept(), true);
                var bytes = new MemoryStream();
                s.CopyTo(bytes);
                if (!first) continue;
                using var reply = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.Unix, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
                reply.Connect(new System.Net.Sockets.UnixDomainSocketEndPoint(Path.Combine(_tmp, "EngTool.Operations.sock")));
                reply.Send(System.Text.Encoding.Latin1.GetBytes(System.Text.Encoding.Latin1.GetString(bytes.ToArray()).Replace("\"Destination\":{\"Value\":\"TestEng\"}", "\"Destination\":{\"Value\":\"EngTool\"}")));
            }
        });
        // the reply comes back while EngTool still sends the other 299 messages
        var output = RunEngTool(20000, "TestEng", "send", "ExecuteTest", "{}", "--count=300");
        Assert.DoesNotContain("without any response", output);
    }

    [Fact]
    public void Stop_StopsRunningServiceThroughItsControlChannel()
    {
        using var receiver = StartFakeTestEng(60000);
        Assert.Contains("TestEng:StopMessage posted to TestEng.Control", RunEngTool(3000, "TestEng", "stop"));
        Assert.True(receiver.WaitForExit(TimeSpan.FromSeconds(30)), "service still running: " + receiver.Output);
    }

    [Fact]
    public void Send_UnknownMessageName_GivesEngToolError()
    {
        Assert.Contains("NoSuchThing is not a valid message.", RunEngTool("TestEng", "send", "NoSuchThing", "{}"));
    }

    [Fact]
    public void UnknownService_GivesEngToolError()
    {
        Assert.Contains("NoSuchEng is not a valid microservice.", RunEngTool("NoSuchEng", "version"));
    }

    public void Dispose() => Directory.Delete(_tmp, true);
}
