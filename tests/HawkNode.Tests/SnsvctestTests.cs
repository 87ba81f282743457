using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace HawkNode.Tests;

// Issue 19: snsvctest (013) run as a process, as a user would, against peers the test starts on 127.0.0.1.
public class SnsvctestTests
{
    static readonly string Root = FindRoot();
    static string Config => AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
    static string BinDir => Path.Combine(Root, "013_HawkSyntheticNodeServiceTester", "bin", Config, "net10.0");

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "MivoRia.sln"))) d = d.Parent;
        return d.FullName;
    }

    static (int code, string output) Run(params string[] args)
    {
        // snsvctest loads monitor plug-ins from <its folder>/Plugins; the plug-in builds land in <repo>/bin/Plugins
        var plugins = Path.Combine(BinDir, "Plugins");
        if (!Directory.Exists(plugins)) Directory.CreateSymbolicLink(plugins, Path.Combine(Root, "bin", "Plugins"));
        var work = Directory.CreateTempSubdirectory("snsvctest");
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = work.FullName, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(BinDir, "snsvctest.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.ArgumentList.Add("-AsnLookupIsActive=0");           // no WHOIS lookups to outside servers
        psi.ArgumentList.Add("-logdir=" + Path.Combine(work.FullName, "log"));
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000), "snsvctest did not finish");
        return (p.ExitCode, output + err.Result);
    }

    [Fact]
    public void Single_object_test_against_a_local_http_server_prints_its_timings()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string request = null;
        var server = Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var buffer = new byte[4096];
            request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
            var body = "<html><body>hello from the test</body></html>";
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
        });

        var (code, output) = Run($"-url=http://127.0.0.1:{port}/", "-monitor=2");
        listener.Stop();

        Assert.True(code == 0, output);
        Assert.True(server.IsCompletedSuccessfully, output);
        Assert.StartsWith("GET / HTTP/1.1", request);
        Assert.Matches(@"TEST-END:\s+id=S0, SNO, manual.*total-sec=\d+\.\d+, wire-sec=\d+\.\d+", output);
    }

    [Fact]
    public void Port_tcp_test_connects_to_a_local_listener_and_prints_the_waterfall()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var accepted = Task.Run(() => listener.AcceptTcpClient().Dispose());   // accepts, then closes

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=15");

        Assert.True(code == 0, output);
        Assert.True(accepted.Wait(5000), output);
        listener.Stop();
        Assert.Contains("<< PORT-TCP >>", output);
        Assert.True(Regex.IsMatch(output, $@"host=""127\.0\.0\.1:{port}"", dns=.*conn=\d+\.\d+, span=\d+\.\d+"), output);
        Assert.DoesNotContain("ValidateBinaryResults", output);   // the results read back as the node writes them
    }

    [Fact]
    public void No_url_and_no_test_gives_the_message_and_exit_code_1()
    {
        var (code, output) = Run("-monitor=2");

        Assert.Equal(1, code);
        Assert.Contains("You must enter at least one 'url_file', 'url', or 'test_id' parameter", output);
    }
}
