/*
 * Runs the snsvctest program as a child `dotnet` process and checks its exit code and console text
 * against peers on 127.0.0.1. Run builds the command line and links the plug-in folder. It gives
 * every call its own temporary working and log folder, then returns the exit code with stdout
 * followed by stderr. Each test starts a peer on a port chosen by the OS or by FreePort, calls
 * Run, and asserts on regular expressions over the output or on what the peer received. That peer
 * is a TcpListener, an HttpListener or an outside server wrapped in Peer. Tests that run ping,
 * trace-route or the ping-based API checks first call InstallTraceRouteUdp so the tool's fixed
 * path resolves.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace HawkNode.Tests;

// snsvctest run as a process, as a user would, against peers the test starts on 127.0.0.1.
public partial class SnsvctestTests
{
    /// <summary>
    /// Computed once per test process: the nearest folder above the test binaries that holds
    /// MivoRia.sln.
    /// </summary>
    static readonly string Root = FindRoot();
    /// <summary>
    /// Matches the tool's build to the tests' own build: a test output path containing "/Release/"
    /// selects the Release build of snsvctest, anything else Debug.
    /// </summary>
    static string Config => AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
    static string BinDir => Path.Combine(Root, "snsvctest", "bin", Config, "net10.0");

    /// <summary>
    /// Walks up parent folders from the test binaries until one contains the solution file.
    /// </summary>
    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "MivoRia.sln"))) d = d.Parent;
        return d.FullName;
    }

    /// <summary>
    /// Every call gets a fresh temporary working folder, so logs and files written by one run never
    /// mix with another's.
    /// </summary>
    static (int code, string output) Run(params string[] args)
    {
        // snsvctest loads monitor plug-ins from <its folder>/Plugins; the plug-in builds land in <repo>/bin/Plugins
        var plugins = Path.Combine(BinDir, "Plugins");
        // The link is made once per build output folder; later calls find it already there and
        // skip this.
        if (!Directory.Exists(plugins)) Directory.CreateSymbolicLink(plugins, Path.Combine(Root, "bin", "Plugins"));
        var work = Directory.CreateTempSubdirectory("snsvctest");
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = work.FullName, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(BinDir, "snsvctest.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.ArgumentList.Add("-AsnLookupIsActive=0");           // no WHOIS lookups to outside servers
        // Logs go inside the run's own temporary folder.
        psi.ArgumentList.Add("-logdir=" + Path.Combine(work.FullName, "log"));
        using var p = Process.Start(psi);
        // Stderr is drained asynchronously while stdout is read to its end on this thread; reading
        // both pipes one after the other could block if the child filled the unread pipe's buffer.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        // ReadToEnd has already returned because stdout closed, so this mostly waits for the exit
        // code; after 60 s the test fails.
        Assert.True(p.WaitForExit(60000), "snsvctest did not finish");
        // Stderr text is appended after all of stdout, not interleaved with it.
        return (p.ExitCode, output + err.Result);
    }

    [Fact]
    public void Single_object_test_against_a_local_http_server_prints_its_timings()
    {
        // Port 0 lets the OS pick a free port, read back on the next lines and passed to the tool
        // in the URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        string request = null;
        // Serves exactly one connection: whatever the first Read returns (up to 4096 bytes) is
        // kept as the request, then one fixed 200 reply is written and the connection closed.
        var server = Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var buffer = new byte[4096];
            request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
            var body = "<html><body>hello from the test</body></html>";
            // Content-Length uses body.Length, which equals the byte count because the body is
            // ASCII.
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
        });

        var (code, output) = Run($"-url=http://127.0.0.1:{port}/", "-monitor=2");
        // Stopped only after Run returns; the single accept has been served by then.
        listener.Stop();

        Assert.True(code == 0, output);
        // True only if the server task ran to the end without an exception, so the tool connected
        // and got the reply.
        Assert.True(server.IsCompletedSuccessfully, output);
        Assert.StartsWith("GET / HTTP/1.1", request);
        // The timings must print as decimals, e.g. "total-sec=0.012, wire-sec=0.004".
        Assert.Matches(@"TEST-END:\s+id=S0, SNO, manual.*total-sec=\d+\.\d+, wire-sec=\d+\.\d+", output);
    }

    [Fact]
    public void Port_tcp_test_connects_to_a_local_listener_and_prints_the_waterfall()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The test needs only the connect, so the accepted client is closed at once.
        var accepted = Task.Run(() => listener.AcceptTcpClient().Dispose());   // accepts, then closes

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=15");

        Assert.True(code == 0, output);
        // Up to 5 s for the accept task, in case it had not been scheduled when the tool
        // connected.
        Assert.True(accepted.Wait(5000), output);
        listener.Stop();
        Assert.Contains("<< PORT-TCP >>", output);
        Assert.True(Regex.IsMatch(output, $@"host=""127\.0\.0\.1:{port}"", dns=.*conn=\d+\.\d+, span=\d+\.\d+"), output);
        Assert.DoesNotContain("ValidateBinaryResults", output);   // the results read back as the node writes them
    }

    [Fact]
    public void No_url_and_no_test_gives_the_message_and_exit_code_1()
    {
        // No -url, -url_file or -test_id is given, so the tool should refuse with exit code 1.
        var (code, output) = Run("-monitor=2");

        Assert.Equal(1, code);
        Assert.Contains("You must enter at least one 'url_file', 'url', or 'test_id' parameter", output);
    }

    // ---- the other monitor families: peers on 127.0.0.1 started by each test ----

    static int FreePort(SocketType type = SocketType.Stream)
    {
        // Binds a socket of the requested type to port 0 and returns the port the OS chose.
        // Disposing the socket on return frees the port for the peer to bind, with UDP sockets
        // used for UDP peers.
        using var socket = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Stream ? ProtocolType.Tcp : ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    /// <summary>A Debian server run by the test (needs root); waits until its TCP port accepts, or a moment for UDP.</summary>
    sealed class Peer : IDisposable
    {
        /// <summary>
        /// Killed together with its child processes in Dispose.
        /// </summary>
        readonly Process _process;
        /// <summary>
        /// Output and error are drained asynchronously so the server never blocks on a full pipe.
        /// </summary>
        public Peer(int port, string file, string args, bool udp = false)
        {
            _process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // For TCP, tries to connect every 100 ms for up to 15 s and returns on the first
            // success. The loop stops early if the server exits. For UDP the condition is false at
            // once, because there is nothing to probe.
            for (var deadline = DateTime.UtcNow.AddSeconds(15); !udp && DateTime.UtcNow < deadline && !_process.HasExited; Thread.Sleep(100))
            {
                try { using var probe = new TcpClient("127.0.0.1", port); return; } catch (SocketException) { }
            }
            // A UDP server gets a fixed 1.5 s to bind before the test uses it.
            if (udp) Thread.Sleep(1500);
            Assert.False(_process.HasExited, $"{file} did not start");
        }
        /// <summary>
        /// An InvalidOperationException from Kill or WaitForExit is ignored, so disposing never
        /// throws it.
        /// </summary>
        public void Dispose() { try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { } }
    }

    static string TempDir(string name)
    {
        // A uniquely named folder under the system temp folder, with the given name as prefix.
        var dir = Directory.CreateTempSubdirectory(name).FullName;
        File.SetUnixFileMode(dir, (UnixFileMode)0b111_101_101);   // 755: servers that drop privileges read it
        return dir;
    }

    /// <summary>The node starts its ICMP ping and trace-route tool as /opt/mivoria/bin/TraceRouteUdp: the stand-in built in stubs/TraceRouteUdp.</summary>
    static void InstallTraceRouteUdp()
    {
        const string tool = "/opt/mivoria/bin/TraceRouteUdp";
        // Points at the TraceRouteUdp built under stubs for the same configuration as the tests.
        string target = Path.Combine(Root, "stubs", "TraceRouteUdp", "bin", Config, "net10.0", "TraceRouteUdp");
        var link = new FileInfo(tool);
        // Nothing is done when the link already points at this build, or when a regular file (not
        // a link) sits at the path.
        if (link.LinkTarget == target || (link.Exists && link.LinkTarget == null)) return;   // ours, or an installed tool
        Directory.CreateDirectory(link.DirectoryName);
        // A link to some other target, such as the other configuration's build, is replaced.
        if (link.LinkTarget != null) link.Delete();
        File.CreateSymbolicLink(tool, target);
    }

    [Fact]
    public void Emulated_test_loads_the_page_and_every_object_from_a_local_web_server()
    {
        // HttpListener needs an explicit port in its prefix, so one is picked first.
        int port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // Paths are collected on the server thread; a bag keeps no order, so they are sorted
        // before comparing.
        var paths = new System.Collections.Concurrent.ConcurrentBag<string>();
        var server = Task.Run(() =>
        {
            // Serves until Stop; GetContext then throws HttpListenerException and the task ends.
            while (http.IsListening)
            {
                HttpListenerContext context;
                try { context = http.GetContext(); } catch (HttpListenerException) { return; }
                paths.Add(context.Request.Url.AbsolutePath);
                // The root page refers to two style sheets, one script and three images (six
                // objects); every other path gets a short body.
                var body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/"
                    ? "<html><head><link rel=\"stylesheet\" href=\"/site.css\"><link rel=\"stylesheet\" href=\"/print.css\"><script src=\"/app.js\"></script></head>" +
                      "<body><img src=\"/1.png\"><img src=\"/2.png\"><img src=\"/3.png\">page</body></html>" : "/* object */");
                context.Response.ContentType = context.Request.Url.AbsolutePath.EndsWith(".css") ? "text/css" : context.Request.Url.AbsolutePath.EndsWith(".js") ? "text/javascript" : "text/html";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });

        var (code, output) = Run($"-url=http://127.0.0.1:{port}/", "-monitor=3");
        http.Stop();

        Assert.True(code == 0, output);
        // Ordinal sort gives a fixed order: "/" first, then the digits, then letters.
        Assert.Equal(new[] { "/", "/1.png", "/2.png", "/3.png", "/app.js", "/print.css", "/site.css" }, paths.OrderBy(p => p, StringComparer.Ordinal));
        Assert.Contains("<< SNE WATERFALL >>", output);
        Assert.Matches($@"name=""http://127\.0\.0\.1:{port}/site\.css"".*ret-code=200", output);
        // urls=7 is the page plus its six objects.
        Assert.Matches(@"TEST-END:\s+id=S0, SNE, manual.*urls=7", output);
    }

    [Fact]
    public void Emulated_test_of_a_refused_port_reports_the_connect_error()
    {
        // The port was free a moment ago and nothing binds it, so the connect is refused.
        int port = FreePort();   // nothing listens there

        var (code, output) = Run($"-url=http://127.0.0.1:{port}/", "-monitor=3");

        Assert.True(code == 0, output);
        Assert.Matches($@"name=""http://127\.0\.0\.1:{port}/"", idx=0, conn \(code=12029\)", output);
        Assert.Matches(@"TEST-END:\s+id=S0, SNE, manual.*url-errors=1", output);
        // The failure must be reported as an error line, not as an exception.
        Assert.DoesNotContain("NullReferenceException", output);
    }

    [Fact]
    public void Ping_to_the_loopback_address_prints_one_round_trip_per_attempt()
    {
        InstallTraceRouteUdp();
        var (code, output) = Run("-url=127.0.0.1", "-monitor=8", "-ping_attempts=3");

        Assert.True(code == 0, output);
        // One "<1," per attempt: three repeats match -ping_attempts=3.
        Assert.Matches(@"<< PING >>\r?\n(\s+<1,){3} addr=""127\.0\.0\.1""", output);
        Assert.DoesNotContain("ValidateBinaryResults", output);   // the tool's JSON reads back as the node writes it
    }

    [Fact]
    public void Ping_tcp_times_the_connects_to_a_local_listener()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        int accepted = 0;
        // Counts each accepted connect; Stop makes AcceptTcpClient throw SocketException, which
        // ends the loop. The increment is interlocked because the test thread reads the count.
        var server = Task.Run(() => { while (true) { try { listener.AcceptTcpClient().Dispose(); Interlocked.Increment(ref accepted); } catch (SocketException) { return; } } });

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=11", "-ping_attempts=3");
        listener.Stop();

        Assert.True(code == 0, output);
        // Exactly one connect per ping attempt.
        Assert.Equal(3, accepted);
        Assert.Matches(@"<< PING-TCP >>\r?\n(\s+<?\d+,){3} addr=""(localhost \[)?127\.0\.0\.1\]?""", output);
        Assert.DoesNotContain("ValidateBinaryResults", output);
    }

    [Fact]
    public void Trace_route_to_the_loopback_address_ends_at_the_first_hop()
    {
        InstallTraceRouteUdp();
        var (code, output) = Run("-url=127.0.0.1", "-monitor=9");

        Assert.True(code == 0, output);
        Assert.Matches(@"<< TRACERT >>\r?\naddr=""127\.0\.0\.1"".*\r?\n\s+1>(\s+<1,){3} addr=""127\.0\.0\.1""", output);
        Assert.DoesNotContain("error=", output);
        Assert.DoesNotContain("ValidateBinaryResults", output);
    }

    [Fact]
    public void Dns_direct_asks_the_configured_name_server()
    {
        // A UDP port, since this DNS server is waited for as a UDP peer.
        int port = FreePort(SocketType.Dgram);
        using var dnsmasq = new Peer(port, "dnsmasq", "--keep-in-foreground --conf-file=/dev/null --no-resolv --no-hosts --user=root --bind-interfaces " +
            $"--listen-address=127.0.0.1 --port={port} --address=/node.test/10.1.2.3", udp: true);

        // The name server is given as address#port.
        var (code, output) = Run("-url=www.node.test", "-monitor=13", $"-DnsTraceNameServers=127.0.0.1#{port}");
        // A second run asks the same server for a name it has no entry for; only its output is
        // checked.
        var (_, missing) = Run("-url=nothing.invalid", "-monitor=13", $"-DnsTraceNameServers=127.0.0.1#{port}");

        Assert.True(code == 0, output);
        Assert.Matches(@"<< DNS-DIRECT >>\r?\n<< HOST=www\.node\.test ERROR=None SPAN=\d+ms >>", output);
        // The negative lookahead requires an error value other than None.
        Assert.Matches(@"<< HOST=nothing\.invalid ERROR=(?!None)\w+", missing);
    }

    [Fact]
    public void Smtp_test_greets_a_local_mail_server()
    {
        int port = FreePort();
        // An SMTP server run as a Python module on the chosen port.
        using var smtp = new Peer(port, "/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{port}");

        var (code, output) = Run($"-url=smtp://127.0.0.1:{port}", "-monitor=21");

        Assert.True(code == 0, output);
        Assert.Matches($@"<< SMTP >>\r?\nhost=""127\.0\.0\.1:{port}"", dns=\d+, conn=\d+, mail_greet=\d+, mail_helo=\d+", output);
    }

    [Fact]
    public void Ftp_test_gets_the_size_of_a_file_and_downloads_it()
    {
        // A second free port serves as both minimum and maximum for passive data connections.
        int port = FreePort(), pasv = FreePort();
        // Readable after the server drops privileges.
        var root = TempDir("ftproot");
        Directory.CreateDirectory(Path.Combine(root, "pub"));
        File.WriteAllText(Path.Combine(root, "pub", "file.txt"), "hello ftp\n");
        // The folder named as secure_chroot_dir must exist before the server starts.
        Directory.CreateDirectory("/var/run/vsftpd/empty");
        // Written in the parent folder as "<folder name>.conf", which is the same path as root +
        // ".conf" passed to the server below.
        File.WriteAllText(Path.Combine(root, "..", Path.GetFileName(root) + ".conf"), string.Join("\n", "listen=YES", "listen_ipv6=NO", "listen_address=127.0.0.1",
            $"listen_port={port}", "background=NO", "anonymous_enable=YES", $"anon_root={root}", "no_anon_password=YES", "local_enable=NO",
            "secure_chroot_dir=/var/run/vsftpd/empty", "seccomp_sandbox=NO", "connect_from_port_20=NO", "pasv_address=127.0.0.1",
            $"pasv_min_port={pasv}", $"pasv_max_port={pasv}") + "\n");
        using var vsftpd = new Peer(port, "/usr/sbin/vsftpd", root + ".conf");

        // ftp_flags 15: anonymous, passive, get the file size, download
        var (code, output) = Run($"-url=ftp://127.0.0.1:{port}/pub/file.txt", "-monitor=16", "-ftp_flags=15");

        Assert.True(code == 0, output);
        // size=10 is the length of "hello ftp\n": nine characters plus the newline.
        Assert.Matches($@"<< FTP >>\r?\nname=""ftp://127\.0\.0\.1:{port}/pub/file\.txt"", get=\S+ \(size=10\), download=\S+ \(size=10\)", output);
    }

    [Fact]
    public void Ntp_test_runs_the_plug_in_against_chrony()
    {
        int port = FreePort(SocketType.Dgram);
        var dir = TempDir("chrony");
        File.WriteAllText(Path.Combine(dir, "chrony.conf"), $"port {port}\nbindaddress 127.0.0.1\nallow 127.0.0.1\nlocal stratum 8\ncmdport 0\npidfile {dir}/chronyd.pid\n");
        using var chrony = new Peer(port, "/usr/sbin/chronyd", $"-d -x -u root -f {dir}/chrony.conf", udp: true);

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=7");

        Assert.True(code == 0, output);
        Assert.Contains("NTP Monitor Started", output);
        Assert.Matches($@"<< NTP >>\r?\nhost=""[^""]*:{port} \[127\.0\.0\.1\]"", span=", output);
        Assert.DoesNotContain("error=", output);
    }

    [Fact]
    public void Ntp_api_summary_reports_the_round_trip_delay()
    {
        int port = FreePort(SocketType.Dgram), api = FreePort();
        var dir = TempDir("chrony");
        File.WriteAllText(Path.Combine(dir, "chrony.conf"), $"port {port}\nbindaddress 127.0.0.1\nallow 127.0.0.1\nlocal stratum 8\ncmdport 0\npidfile {dir}/chronyd.pid\n");
        using var chrony = new Peer(port, "/usr/sbin/chronyd", $"-d -x -u root -f {dir}/chrony.conf", udp: true);
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{api}/");
        http.Start();
        // Accepts a single request and returns its body; Close sends the default 200 status.
        var received = Task.Run(() =>
        {
            var context = http.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            return body;
        });

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=7", $"-api_url=http://127.0.0.1:{api}/api/v1/tests/result/t1/0");

        Assert.True(code == 0, output);
        // Up to 10 s more after Run, in case the post had not yet been handled.
        Assert.True(received.Wait(10000), output);
        // The summary must carry RoundTripDelay as a whole number.
        Assert.Matches("\"RoundTripDelay\":\\d+", received.Result);
    }

    [Fact]
    public void Mqtt_test_subscribes_and_publishes_its_post_data_through_the_plug_in_to_mosquitto()
    {
        int port = FreePort();
        var dir = TempDir("mosquitto");
        File.WriteAllText(Path.Combine(dir, "mosquitto.conf"), $"listener {port} 127.0.0.1\nallow_anonymous true\n");
        // Subscribes and then publishes on the same topic, so the published message can come back
        // to the subscription.
        File.WriteAllText(Path.Combine(dir, "post.txt"), "requesttype: subscribe\ntopic: node/t\nrequesttype: publish\ntopic: node/t\nmessage: hello\n");
        using var mosquitto = new Peer(port, "/usr/sbin/mosquitto", $"-c {dir}/mosquitto.conf");

        var (code, output) = Run($"-url=127.0.0.1:{port}", "-monitor=5", $"-post_data_file={dir}/post.txt");

        Assert.True(code == 0, output);
        Assert.Matches(@"<< MQTT >>\r?\nhost=""127\.0\.0\.1"", span=\S+, dns_time=\S+, connect_time=\d.*, pub_size=[1-9]\d*, sub_time=\S+, sub_size=[1-9]", output);
        Assert.DoesNotContain("error=", output);
        // The output must not contain a failed 'Equals' check.
        Assert.DoesNotContain("'Equals' failed", output);
    }

    [Fact]
    public void Api_url_gets_the_results_summary_as_json()
    {
        int port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // Captures the one request's method, path, content type and body for the assertions below.
        var received = Task.Run(() =>
        {
            var context = http.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            return (context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.ContentType, body);
        });
        // The ping run below needs the tool in place.
        InstallTraceRouteUdp();

        var (code, output) = Run("-url=127.0.0.1", "-monitor=8", $"-api_url=http://127.0.0.1:{port}/api/v1/tests/result/t1/0");

        Assert.True(code == 0, output);
        Assert.True(received.Wait(10000), output);
        var (method, path, type, json) = received.Result;
        // The summary must be POSTed as JSON to the exact path given in -api_url.
        Assert.Equal(("POST", "/api/v1/tests/result/t1/0", "application/json"), (method, path, type));
        Assert.Contains("\"MonitorTypeId\":8", json);
        Assert.Matches("\"Raw\":\\{\"ErrorCode\":0,", json);
        Assert.Contains("\"Ping\":{\"PacketLossPct\":0", json);
        Assert.Matches(@"TEST-START:\s+id=S0, PING, manual", output);
    }

    [Fact]
    public void Api_url_that_refuses_the_connection_reports_the_failed_upload()
    {
        int port = FreePort();   // nothing listens there
        InstallTraceRouteUdp();

        // Run in a task so the test bounds the whole call, including any wait for the upload's
        // status, at 60 s.
        var run = Task.Run(() => Run("-url=127.0.0.1", "-monitor=8", $"-api_url=http://127.0.0.1:{port}/api/v1/tests/result/t1/0"));

        Assert.True(run.Wait(60000), "snsvctest did not finish");   // it waits for the summary's status
        var (code, output) = run.Result;
        Assert.True(code == 0, output);
        // The refused upload must show up as an uploader error line.
        Assert.Contains("HttpUploader - error=", output);
        Assert.DoesNotContain("NullReferenceException", output);
    }

    [Fact]
    public void Api_url_run_ends_once_the_summary_is_posted()
    {
        int port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var posts = new System.Collections.Concurrent.ConcurrentBag<string>();
        var server = Task.Run(() =>
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try { context = http.GetContext(); } catch (HttpListenerException) { return; }
                if (context.Request.HttpMethod == "POST") posts.Add(context.Request.Url.AbsolutePath);
                // POSTs are accepted with 200; every other request, the monitored page included,
                // gets 404.
                context.Response.StatusCode = context.Request.HttpMethod == "POST" ? 200 : 404;   // the page is missing
                context.Response.Close();
            }
        });

        var watch = Stopwatch.StartNew();
        var (code, output) = Run($"-url=http://127.0.0.1:{port}/missing.html", "-monitor=3", $"-api_url=http://127.0.0.1:{port}/api/v1/tests/result/t1/0");
        watch.Stop();
        http.Stop();

        Assert.True(code == 0, output);
        // Exactly one POST reached the result path.
        Assert.Equal(new[] { "/api/v1/tests/result/t1/0" }, posts);
        // The run must end soon after the summary is posted, well under 20 s.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), $"{watch.Elapsed}: {output}");   // the API pool's next pass is a minute away
    }
}
