using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace HawkChrome.Tests;

// snsvctest -monitor=18 runs a Chrome test in Debian's chromium (apt: chromium) against pages the test serves on 127.0.0.1.
// The tests run one after another: snsvctest's Chrome test distributor listens on the fixed port 50111.
public class ChromeTests
{
    /// <summary>
    /// Requires MivoRia.sln in a folder above the test binaries.
    /// </summary>
    static readonly string Root = FindRoot();
    /// <summary>
    /// Runs the snsvctest build of the same configuration as these tests.
    /// </summary>
    static string Config => AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
    static string BinDir => Path.Combine(Root, "snsvctest", "bin", Config, "net10.0");

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "MivoRia.sln"))) d = d.Parent;
        return d.FullName;
    }

    static (int code, string output) Run(params string[] args)
    {
        // A fresh working folder for each run, which also takes the logs.
        var work = Directory.CreateTempSubdirectory("snsvctest-chrome");
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = work.FullName, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(BinDir, "snsvctest.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.ArgumentList.Add("-monitor=18");
        psi.ArgumentList.Add("-AsnLookupIsActive=0");           // no WHOIS lookups to outside servers
        psi.ArgumentList.Add("-logdir=" + Path.Combine(work.FullName, "log"));
        using var p = Process.Start(psi);
        // Standard error is drained asynchronously while standard output is read, so neither pipe
        // can fill and stall the child.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        // Fails the test if snsvctest has not exited after 90 seconds.
        Assert.True(p.WaitForExit(90000), "snsvctest did not finish");
        return (p.ExitCode, output + err.Result);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void Chrome_test_of_a_local_page_gives_the_waterfall_of_its_objects()
    {
        var files = new Dictionary<string, (string type, string body)>
        {
            // The data: icon stops the browser requesting /favicon.ico, which keeps the count at
            // the page and its three objects.
            ["/"] = ("text/html", "<html><head><link rel=\"icon\" href=\"data:,\"><link rel=\"stylesheet\" href=\"a.css\"><script src=\"b.js\"></script></head><body><img src=\"c.svg\">hello</body></html>"),
            ["/a.css"] = ("text/css", "body { color: red; }"),
            ["/b.js"] = ("application/javascript", "var x = 1;"),
            ["/c.svg"] = ("image/svg+xml", "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1\" height=\"1\"/>"),
        };
        int port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var served = new List<string>();
        _ = Task.Run(() =>
        {
            while (http.IsListening)
            {
                var ctx = http.GetContext();
                // Locked because the test thread reads the list after the run.
                lock (served) served.Add(ctx.Request.Url.AbsolutePath);
                if (files.TryGetValue(ctx.Request.Url.AbsolutePath, out var file))
                {
                    var body = Encoding.UTF8.GetBytes(file.body);
                    ctx.Response.ContentType = file.type;
                    ctx.Response.OutputStream.Write(body);
                }
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        });

        var (code, output) = Run($"-url=http://127.0.0.1:{port}/");

        Assert.True(code == 0, output);
        Assert.Contains("Received TEST_RESULTS message", output);     // the browser results came over the test distributor's web socket
        Assert.Contains("<< SNB-CHROME WATERFALL >>", output);
        // cnt_bytes is compared with the string length, which equals the byte count because the
        // bodies are ASCII. The root entry is named without its trailing slash.
        foreach (var (path, (type, body)) in files)
            Assert.Matches($@"name=""http://127\.0\.0\.1:{port}{Regex.Escape(path == "/" ? "" : path)}"".*ret-code=200, load=\d+\.\d+, cnt_bytes={body.Length}, hdr_bytes=\d+.*cnt=""{Regex.Escape(type)}""", output);
        // urls=4: the page and its three objects.
        Assert.Matches(@"TEST-END:\s+id=S0, SNB-CHROME, manual.*total-sec=\d+\.\d+, dom-sec=\d+\.\d+.*urls=4, total-bytes=\d+", output);
        // The image was actually fetched from the server, not just listed.
        lock (served) Assert.Contains("/c.svg", served);
    }

    [Fact]
    public void Page_that_does_not_load_ends_with_the_connection_failure_code()
    {
        var (code, output) = Run($"-url=http://127.0.0.1:{FreePort()}/");   // nothing listens there

        Assert.True(code == 0, output);
        Assert.Matches(@"idx=0, conn \(code=12029\), ret-code=0", output);   // net::ERR_CONNECTION_REFUSED is a connection failure
        Assert.Matches(@"TEST-END:\s+id=S0, SNB-CHROME, .*urls=1, total-bytes=0, url-errors=1", output);
    }

    [Fact]
    public void Page_that_never_answers_is_cut_off_at_the_max_test_time()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Accepted clients stay referenced, so their connections remain open without a reply.
        var clients = new List<TcpClient>();
        _ = Task.Run(() => { try { while (true) clients.Add(listener.AcceptTcpClient()); } catch (SocketException) { } });  // accepts, never answers

        var watch = Stopwatch.StartNew();
        // Limits the test to 10 seconds.
        var (code, output) = Run($"-url=http://127.0.0.1:{port}/", "-MaxTestTimeSec=10");
        // Stopping the listener ends the accept loop through its SocketException.
        listener.Stop();

        Assert.True(code == 0, output);
        // At least the 10-second limit, and well short of the 90-second wait on snsvctest.
        Assert.InRange(watch.Elapsed.TotalSeconds, 10, 60);
        Assert.Matches(@"idx=0, other \(code=50022\)", output);           // timeout_test: the test's time ran out
    }

    [Fact]
    public void Unsafe_port_is_refused_by_chrome_with_its_browser_error()
    {
        // Chrome refuses port 1 before connecting, so nothing needs to listen there.
        var (code, output) = Run("-url=http://127.0.0.1:1/");

        Assert.True(code == 0, output);
        Assert.Contains("browser_error=net::ERR_UNSAFE_PORT", output);  // no request was sent: the root entry carries Chrome's error
    }
}
