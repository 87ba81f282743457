// Part of the core-servers stand-in (see Program.cs): the Hawk synthetic node's side of the schedule and
// log servers, written and read with the project's own MivoRia.Hawk.Common.BackEndDataObjects.
//
// <data-dir>/node.json describes the node and its tests in readable form:
//   { "coresPerMachine": 2,
//     "monitorSets": [ { "group": 1, "jobsPerCore": 2,
//                        "monitorTypes": [ "SyntheticNodeSingleObject", "SyntheticNodePing", "SyntheticNodePortTcp" ] },
//                      { "group": 2, "jobsPerCore": 1, "heavy": true, "monitorTypes": [ "SyntheticNodeBrowserChrome" ] } ],
//     "tests": [ { "id": 101, "group": 1, "monitorType": "SyntheticNodePing", "url": "127.0.0.1", "everySec": 60 } ] }
// (monitor types are AvailableMonitorType names; a "heavy" set is the node's browser monitor set). From it the stand-in answers
//   /hawkscheduleserver/sncfg.ashx   the node configuration (SyntheticNodeConfigurationData, JSON array form),
//                                    an on-prem ("Enterprise") node with these monitor sets;
//   /hawkscheduleserver/sn.ashx?a=q  the tests that are due (each test every everySec seconds), as the binary
//                                    array of SyntheticNodeTest byte dictionaries, at most as many per monitor
//                                    group as the request's "mgd" asks (without "mgd": of monitor type "m", at
//                                    most "n", as a browser scheduler asks); "0" when none is due; a readable
//                                    copy (test, key, expected runtime) as <n>-hawkscheduleserver-sn.txt;
// and it keeps a readable copy of each results post to /hawklogserver/sn.ashx?a=l (Results, gzipped when z=1)
// as <n>-hawklogserver-sn.txt beside the stored body: one line per result with its error code, total time
// and the results data's own monitor content (the measured values) as text.
using System.Collections.Specialized;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Text;
using System.Text.Json;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

internal static class NodeSchedule
{
    private sealed record MonitorSetDefinition(byte Group, byte JobsPerCore, string[] MonitorTypes, bool Heavy = false);
    private sealed record TestDefinition(long Id, byte Group, string MonitorType, string Url, int EverySec);
    private sealed record NodeDefinition(byte CoresPerMachine, MonitorSetDefinition[] MonitorSets, TestDefinition[] Tests);

    private static readonly Dictionary<long, DateTime> NextDue = new();

    private static NodeDefinition? Read(string dataDir)
    {
        var file = Path.Combine(dataDir, "node.json");
        return File.Exists(file)
            ? JsonSerializer.Deserialize<NodeDefinition>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            : null;
    }

    private static long BitFlags(string monitorType) =>
        SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(Enum.Parse<AvailableMonitorType>(monitorType));

    /// <summary>The node configuration, or null when the data directory has no node.json.</summary>
    public static byte[]? Configuration(string dataDir, string baseUrl)
    {
        var node = Read(dataDir);
        if (node == null)
            return null;
        var sets = node.MonitorSets.Select(s => new FeederSyntheticMonitorSet(s.Group, s.MonitorTypes.Aggregate(0L, (flags, t) => flags | BitFlags(t)),
            AvailableSyntheticMonitorSetFlags.None, s.JobsPerCore) { Id = s.Group, IsActive = true, IsHeavy = s.Heavy, Name = "group " + s.Group }).ToArray();
        var config = new SyntheticNodeConfigurationData(baseUrl + "/hawkscheduleserver/sn.ashx", baseUrl + "/hawklogserver/sn.ashx",
            baseUrl + "/hawkcaptureserver/up.ashx", 1, null, DateTime.UtcNow, sets, null)
        {
            CoresPerMachine = node.CoresPerMachine,
            SyntheticNetworkType = AvailableSyntheticNetworkType.Enterprise,
            SyntheticLocationName = "stand-in",
        };
        config.Write(out JsonObject json);
        return Encoding.UTF8.GetBytes(json.ToString());
    }

    /// <summary>The due tests for a node's test request, or null when the data directory has no node.json.</summary>
    public static byte[]? DueTests(string dataDir, NameValueCollection query, string readableCopy)
    {
        var node = Read(dataDir);
        if (node == null)
            return null;
        var maxTestsPerGroup = new Dictionary<byte, byte>();
        var hasGroups = ScheduleServerUtility.ParseMonitorGroupDetailsString(query["mgd"], maxTestsPerGroup);
        var now = DateTime.UtcNow;
        var due = new List<JsonObject>();
        lock (NextDue)
        {
            foreach (var t in node.Tests)
            {
                if (NextDue.TryGetValue(t.Id, out var next) && now < next)
                    continue;
                if (hasGroups && !(maxTestsPerGroup.TryGetValue(t.Group, out var max) && 0 < max))
                    continue;
                if (!hasGroups && query["m"] != null && (query["m"] != ((byte)Enum.Parse<AvailableMonitorType>(t.MonitorType)).ToString() || due.Count >= int.Parse(query["n"] ?? "1")))
                    continue;
                if (hasGroups)
                    maxTestsPerGroup[t.Group]--;
                NextDue[t.Id] = now.AddSeconds(Math.Max(1, t.EverySec));
                var test = new SyntheticNodeTest
                {
                    TestId = t.Id, TestName = "test " + t.Id, Url = t.Url, GroupNumber = t.Group, MonitorTypeBitFlags = BitFlags(t.MonitorType),
                    ExpectedRuntime = now, ActualRuntime = now, ReportWindowTime = now, RunMinutesFrequency = Math.Max(1, t.EverySec / 60),
                };
                File.AppendAllText(readableCopy, $"test={t.Id} key={test.TestKey} expected-runtime={now:o}\n");
                var fields = new Dictionary<byte, JsonObject>();
                test.Write(fields);
                due.Add(new JsonObject(fields));
            }
        }
        if (due.Count == 0)
            return Encoding.ASCII.GetBytes("0");
        using var stream = new MemoryStream();
        new JsonObject(due).Write(new BinaryWriter(stream), true);
        return stream.ToArray();
    }

    /// <summary>One line per result of a log-server post: test, monitor type, error code, times and the results data.</summary>
    public static string DescribeResults(byte[] body, NameValueCollection query)
    {
        if (query["z"] == "1")
        {
            using var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress);
            using var plain = new MemoryStream();
            gzip.CopyTo(plain);
            body = plain.ToArray();
        }
        var list = query["n"] is null or "1"
            ? new List<Results> { BinaryFileUtility.ConvertFromByteArray<Results>(body) }
            : BinaryFileUtility.ConvertFromByteArrayToList<Results>(body) ?? new List<Results>();
        var text = new StringBuilder();
        foreach (var r in list)
            text.AppendLine($"test={r.TestId} monitor={r.MonitorTypeValue} error={r.ErrorCode} total-ms={r.TotalTimeMSec} url={r.TestUrl} data={Content(r.ResultsDataFinal)}");
        return text.ToString();
    }

    /// <summary>The results data's own monitor page (its measured values), as one line of text.</summary>
    private static string Content(object data)
    {
        if (data is not BaseVersionedData versioned)
            return data?.ToString() ?? "";
        string html;
        try { html = versioned.GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat.Text); }
        catch (NotImplementedException) { return data.GetType().Name; }
        return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
    }
}
