/*
 * Tests the core library with real resources: configuration parameters from a name-value
 * collection and the command line, logging to files in a temp directory, JSON text and MessagePack
 * round trips, versioned data in binary and JSON, a job pool on threads, an LRU cache, a code
 * builder, the WinHttp client against a loopback HttpListener, symmetric encryption, the monitor
 * page and UTC date helpers. Loopback ports are found by binding a listener to port 0 and
 * releasing it.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using Xunit;

namespace CommonCore.Tests;

public class CommonCoreTests
{
    [Fact]
    public void ConfigParameters_come_from_file_and_command_line()
    {
        // The container takes input from both a name-value collection and the command line, so
        // either one can supply a value.
        var container = new ConfigParameterContainer("test", ConfigParameterContainer.Options.None,
            ConfigParameter.InputTypes.NameValueCollectionCommandLine);
        container.Add(new ConfigParameter("Host", "host name", "localhost"));
        // The limits give a default of 80, a minimum of 1 and a maximum of 65535.
        container.Add(new ConfigParameter("Port", "port", new ConfigParameterIntegerLimits(80, 1, 65535)));
        container.SetConfiguration(new NameValueCollection { { "Host", "127.0.0.1" }, { "Port", "8080" } });
        // The command line is read after the collection, so Port ends at 9090 and not 8080, while
        // Host keeps the collection value 127.0.0.1.
        container.GetValues(new[] { "-Port=9090" });

        Assert.Equal("127.0.0.1", container["Host"].ValueString);
        Assert.Equal(9090, container["Port"].ValueInt);
    }

    [Fact]
    public void ConfigParameter_takes_its_default_for_an_integer_out_of_limits()
    {
        var container = new ConfigParameterContainer("test", ConfigParameterContainer.Options.None, ConfigParameter.InputTypes.CommandLine);
        container.Add(new ConfigParameter("Port", "port", new ConfigParameterIntegerLimits(80, 1, 65535)));
        container.GetValues(new[] { "-Port=70000" });
        Assert.Equal(80, container["Port"].ValueInt); // out of range: the default
    }

    [Fact]
    public void IntegerLimits_with_a_negative_minimum_accept_a_ulong_in_range()
    {
        // The minimum is negative while the value checked below is unsigned, so validation has to
        // compare signed limits with an unsigned value.
        var limits = new ConfigParameterIntegerLimits(50L, -10L, 100L);
        // 5 lies between -10 and 100, so it is accepted and passed through unchanged.
        Assert.True(limits.Validate(5UL, out ulong validated));
        Assert.Equal(5UL, validated);
    }

    [Fact]
    public void Logger_writes_to_its_log_file()
    {
        // A new directory for each run keeps the file search below from finding logs of other
        // runs.
        string dir = Path.Combine(Path.GetTempPath(), "commoncore-log-" + Guid.NewGuid().ToString("N"));
        // Output goes to both the console and a file; only the file is checked.
        Logger log = LoggerSingleton.Init("CoreTest", dir, LoggerOptions.Console, LoggerOptions.File);
        log.Info("hello from the test {0}", 42);
        // Flushing first makes sure the message has reached the file before it is read.
        log.Flush();

        // Every file under the directory is read, because the test does not rely on the log file's
        // name.
        string text = string.Concat(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(ReadShared));
        Assert.Contains("hello from the test 42", text);
    }

    /// <summary>
    /// Opens the file with read-write and delete sharing, because the logger may still hold it
    /// open.
    /// </summary>
    private static string ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    [Fact]
    public void JsonObject_round_trips_through_text_and_MessagePack()
    {
        var json = new JsonObject();
        // The text covers an escaped quote, a negative number, ulong.MaxValue which does not fit a
        // long, a float, a boolean, a list holding null, and a dictionary with a numeric key.
        json.Parse("{\"name\":\"a\\\"b\",\"n\":-12,\"big\":18446744073709551615,\"f\":1.5,\"ok\":true,\"list\":[1,null,\"x\"],\"bytes\":{1:2}}");

        Assert.Equal("a\"b", json["name"].StringObject);
        Assert.Equal(-12, json["n"].IntegerObject);
        Assert.Equal(ulong.MaxValue, json["big"].UnsignedIntegerObject);
        // The numeric key 1 is looked up with a byte index.
        Assert.Equal(2, json["bytes"][(byte)1].IntegerObject);

        var again = new JsonObject();
        // Parsing the printed text again must give an equal object, so ToString has to keep every
        // value the parser accepted.
        again.Parse(json.ToString());
        Assert.Equal(json, again);

        using var stream = new MemoryStream();
        json.WriteMessagePack(new BinaryWriter(stream));
        // Rewound so the reader starts at the first MessagePack byte.
        stream.Position = 0;
        var read = new JsonObject();
        read.ReadMessagePack(new BinaryReader(stream));
        Assert.Equal(json, read);
    }

    [Fact]
    public void JsonObject_rejects_bad_text()
    {
        // A missing colon makes Parse throw JsonObjectException, while ParseSafe on an unfinished
        // list returns -1.
        Assert.Throws<JsonObjectException>(() => new JsonObject().Parse("{\"a\" 1}"));
        Assert.Equal(-1, new JsonObject().ParseSafe("[1,", JsonObject.StringType.Any));
    }

    [Fact]
    public void VersionedData_round_trips_binary_and_json()
    {
        var stats = new AutoInstallStats();
        stats.Randomize(new Dictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter>());

        using var stream = new MemoryStream();
        stats.Write(new BinaryWriter(stream));
        stream.Position = 0;
        var fromBinary = new AutoInstallStats();
        fromBinary.Read(new BinaryReader(stream));
        // Equality after reading shows that the binary form carries every field that Equals
        // compares.
        Assert.Equal(stats, fromBinary);

        var header = new MivoRia.Common.Core.Har.HarCookie();
        header.Randomize(new Dictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter>());
        var parsed = new JsonObject();
        // The cookie is converted to a JSON object, printed, parsed and converted back, so both
        // the text form and the object mapping are covered.
        parsed.Parse(JsonObject.ConvertObjectToJsonObject(header).ToString());
        var fromJson = new MivoRia.Common.Core.Har.HarCookie();
        JsonObject.ConvertJsonObjectToObject(parsed, ref fromJson);
        Assert.Equal(header, fromJson);
    }

    /// <summary>
    /// A job that counts its runs in one static counter, with Interlocked keeping the count right
    /// when jobs run on several threads.
    /// </summary>
    private sealed class CountingJob : Job
    {
        public static int Count;
        public override bool DoWork()
        {
            Interlocked.Increment(ref Count);
            return true;
        }
    }

    [Fact]
    public void JobPool_runs_its_jobs()
    {
        // The counter is static and outlives earlier runs, so it is reset first.
        CountingJob.Count = 0;
        using var pool = new JobPool("test-pool", 2);
        // Both jobs are marked to run once, and the test expects each to add one, for a total of
        // 2.
        pool.Add(new CountingJob { RunOnlyOnce = true });
        pool.Add(new CountingJob { RunOnlyOnce = true });
        pool.Start();

        // Polls every 20 ms for up to 10 seconds instead of sleeping for a fixed time, so the test
        // moves on as soon as both jobs have run.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (CountingJob.Count < 2 && DateTime.UtcNow < until)
        {
            Thread.Sleep(20);
        }
        pool.Stop(2000);
        Assert.Equal(2, CountingJob.Count);
    }

    [Fact]
    public void LruCache_stays_within_capacity_after_a_failed_conversion()
    {
        // The cache holds at most two entries, and the hit-ratio minimum is 0.
        var cache = new LruCache<string, int>(2, minCacheHitRatioPct: 0);
        cache.GetOrAdd("a", key => 1);
        cache.GetOrAdd("b", key => 2);
        // The factory for "c" throws, and the exception reaches the caller; the failed key must
        // not keep the cache from evicting within its capacity.
        Assert.Throws<InvalidOperationException>(() => cache.GetOrAdd("c", key => throw new InvalidOperationException()));
        cache.GetOrAdd("d", key => 4);
        cache.GetOrAdd("e", key => 5);

        // a and then b, the least recently used, make room for d and e
        Assert.False(cache.ContainsKey("b"));
        Assert.True(cache.ContainsKey("d") && cache.ContainsKey("e"));
    }

    [Fact]
    public void SimpleCodeBuilder_indents_only_at_the_start_of_a_line()
    {
        // One indent level, which the expected text shows as four spaces.
        var builder = new SimpleCodeBuilder().IncrementIndent();
        // Three writes build one line, and the indent appears once, before "int x", not before " =
        // 1" or ";".
        builder.Write("int x").Write(" = 1").WriteLine(";");
        Assert.Equal("    int x = 1;" + Environment.NewLine, builder.ToString());
    }

    [Fact]
    public void WinHttp_gets_a_page_from_a_local_listener()
    {
        int port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves one request on a background task and echoes the X-Test header back in the body.
        var served = Task.Run(() =>
        {
            var context = listener.GetContext();
            byte[] body = Encoding.UTF8.GetBytes("pong " + context.Request.Headers["X-Test"]);
            context.Response.StatusCode = 200;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });

        var http = new WinHttp();
        string resolved = null;
        // Records the host passed to the resolve event so it can be checked after the run.
        http.OnResolve += (_, e) => resolved = e.Host;
        // The second argument adds the X-Test header, which the listener echoes back as "pong 7".
        Assert.True(http.Run($"http://127.0.0.1:{port}/ping", "X-Test: 7"));
        // Waits up to 5 seconds for the server task before the results are checked.
        served.Wait(5000);

        Assert.Equal(200, http.ReturnCode);
        Assert.Equal("pong 7", http.ResponseString);
        Assert.Equal("127.0.0.1", resolved);
        Assert.Equal("127.0.0.1", http.RemoteIPAddress);
    }

    [Fact]
    public void WinHttp_reports_a_refused_connection()
    {
        var http = new WinHttp { TimeoutMSec = 5000 };
        // FreePort leaves no listener on the port, so the connection is refused; the 5-second
        // timeout bounds the wait.
        Assert.False(http.Run($"http://127.0.0.1:{FreePort()}/"));
        Assert.Equal(WinHttpErrorCode.WinHttpCannotConnect, http.ErrorCode);
    }

    private static int FreePort()
    {
        // Binding port 0 lets the system choose an unused port, and the listener is stopped at
        // once so the test can use that port.
        var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Theory]
    [InlineData(EncryptUtility.Choice.SymmetricRijndael)]
    [InlineData(EncryptUtility.Choice.SymmetricTripleDES)]
    public void EncryptUtility_round_trips(EncryptUtility.Choice choice)
    {
        var crypto = new EncryptUtility(choice);
        // Encrypt returns the cipher text and, through its out parameter, the key needed to
        // decrypt it.
        byte[] cipher = crypto.Encrypt("secret text", out byte[] key);

        // The cipher must differ from the plain UTF-8 bytes, and decrypting with the returned key
        // must restore the text.
        Assert.NotEqual(Encoding.UTF8.GetBytes("secret text"), cipher);
        Assert.Equal("secret text", Encoding.UTF8.GetString(crypto.Decrypt(cipher, key)));
    }

    [Fact]
    public void MonitorQuery_page_in_html_and_json()
    {
        var stats = new AutoInstallStats("setup.zip");

        // The same stats are rendered once as an HTML page and once as JSON.
        string html = MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, stats);
        string text = MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Json, stats);

        Assert.Contains("Install-File-Name", html);
        Assert.Contains("<table", html, StringComparison.OrdinalIgnoreCase);
        var json = new JsonObject();
        // The JSON form must parse and hold a dictionary at its top level.
        json.Parse(text);
        Assert.True(json.IsDictionary);
    }

    [Fact]
    public void DateTimeUtility_formats_and_parses_utc()
    {
        var utc = new DateTime(2024, 2, 29, 13, 4, 5, DateTimeKind.Utc);
        // The format puts dashes between date parts, a space before the time and colons between
        // time parts.
        string text = utc.GetString(DateTimeUtility.Format.YYYYMMDDHHMISS);
        Assert.Equal("2024-02-29 13:04:05", text);
        Assert.Equal(utc, DateTimeUtility.ConvertStringToDateTimeUtc(text));
        // With false as the second argument, text that is not a date gives DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, DateTimeUtility.ConvertStringToDateTimeUtc("not a date", false));
        // 2024 is a leap year, so the 29th is the last day of its February.
        Assert.True(DateTimeUtility.IsLastDayOfMonth(utc));
    }
}
