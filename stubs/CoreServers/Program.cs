// Stands in for MivoRia's back-end "core servers" (schedule, log, capture, auto-install
// publishing), which are not part of this tree: a plain HTTP server on 127.0.0.1 that answers
// CommEng's requests from files and keeps everything it receives.
//
//   CoreServers <port> <data-dir> <store-dir>
//
// data-dir (each file optional; a missing one is answered with the one-byte "no data" reply "0"):
//   sncfg          node configuration  /hawkscheduleserver/sncfg.ashx
//   tests          test list           /hawkscheduleserver/sn.ashx?a=gettests...
//   feed           feeder data         /hawkscheduleserver/snfeed.ashx
//   fileref/<id>   referenced files    /hawkscheduleserver/fileref.ashx?id=<id>
//   locator.json   locator script      /autoinstallpublishingserver/autoinstall.ashx
//   node.json      a Hawk synthetic node and its tests: the node configuration (sncfg.ashx, instead of
//                  the file sncfg) and the due tests (sn.ashx?a=q), see NodeSchedule.cs; a node's notice that
//                  tests ran (sn.ashx?a=s&n=<count>) is answered with the count
// /<server>/health answers 200 "OK". Every request is logged to <store-dir>/requests.log
// ("METHOD /path?query CPM=.. CPID=.. bytes=N") and every request body is stored as
// <store-dir>/<n>-<server>-<file>.bin; a node's results post also as <n>-hawklogserver-sn.txt (readable).
// Replies carry CPS: 0 and version: the version named in a locator script's package file name
// (..._<version>.prod...), else 1.
using System.Net;
using System.Text;

if (args.Length < 3 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: CoreServers <port> <data-dir> <store-dir>");
    return 2;
}
var dataDir = args[1];
var storeDir = args[2];
Directory.CreateDirectory(storeDir);

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"core servers stand-in listening on http://127.0.0.1:{port}/");

var sequence = 0;
var logLock = new object();
while (listener.IsListening)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(context));
}
return 0;

void Handle(HttpListenerContext context)
{
    var request = context.Request;
    var path = request.Url!.AbsolutePath.ToLowerInvariant();
    using var body = new MemoryStream();
    request.InputStream.CopyTo(body);
    var number = Interlocked.Increment(ref sequence);
    var segments = path.Trim('/').Split('/');
    var stored = Path.Combine(storeDir, $"{number}-{segments[0]}-{segments[^1].Replace(".ashx", "")}");
    if (body.Length > 0)
        File.WriteAllBytes(stored + ".bin", body.ToArray());
    if (body.Length > 0 && path == "/hawklogserver/sn.ashx" && request.QueryString["a"] == "l")
    {
        string text;
        try { text = NodeSchedule.DescribeResults(body.ToArray(), request.QueryString); }
        catch (Exception e) { text = "unreadable results: " + e.Message; }
        File.WriteAllText(stored + ".txt", text);
    }
    lock (logLock)
        File.AppendAllText(Path.Combine(storeDir, "requests.log"),
            $"{request.HttpMethod} {request.Url.PathAndQuery} CPM={request.Headers["CPM"]} CPID={request.Headers["CPID"]} bytes={body.Length}\n");

    var (status, reply) = Answer(path, request.QueryString, stored + ".txt");
    context.Response.StatusCode = status;
    context.Response.Headers["CPS"] = "0";
    var version = path == "/autoinstallpublishingserver/autoinstall.ashx"
        ? System.Text.RegularExpressions.Regex.Match(Encoding.UTF8.GetString(reply), @"_(\d+(?:\.\d+)+)\.prod").Groups[1].Value
        : "";
    context.Response.Headers["version"] = version.Length > 0 ? version : "1";
    context.Response.ContentType = "application/octet-stream";
    context.Response.OutputStream.Write(reply);
    context.Response.Close();
}

(int, byte[]) Answer(string path, System.Collections.Specialized.NameValueCollection query, string readableCopy)
{
    if (path.EndsWith("/health"))
        return (200, Encoding.ASCII.GetBytes("OK"));
    var node = path switch
    {
        "/hawkscheduleserver/sncfg.ashx" => NodeSchedule.Configuration(dataDir, $"http://127.0.0.1:{port}"),
        "/hawkscheduleserver/sn.ashx" when query["a"] == "q" => NodeSchedule.DueTests(dataDir, query, readableCopy) ?? Encoding.ASCII.GetBytes("0"),
        // a node's "test ran" notice (ScheduleServerResponseJob): the count of results taken, which the node checks is > 0
        "/hawkscheduleserver/sn.ashx" when query["a"] == "s" => Encoding.ASCII.GetBytes(query["n"] ?? "1"),
        _ => null,
    };
    if (node != null)
        return (200, node);
    var file = path switch
    {
        "/hawkscheduleserver/sncfg.ashx" => "sncfg",
        "/hawkscheduleserver/snfeed.ashx" => "feed",
        "/hawkscheduleserver/sn.ashx" when query["a"] == "gettests" => "tests",
        "/hawkscheduleserver/fileref.ashx" => Path.Combine("fileref", Path.GetFileName(query["id"] ?? query["f"] ?? "")),
        "/autoinstallpublishingserver/autoinstall.ashx" => "locator.json",
        "/hawkscheduleserver/sn.ashx" or "/hawklogserver/sn.ashx" or "/hawkcaptureserver/up.ashx" => null,
        _ => "",
    };
    if (file == "")
        return (404, []);
    var full = file == null ? null : Path.Combine(dataDir, file);
    return (200, full != null && File.Exists(full) ? File.ReadAllBytes(full) : Encoding.ASCII.GetBytes("0"));
}
