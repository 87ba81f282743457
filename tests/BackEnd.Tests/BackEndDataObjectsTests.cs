/*
 * Round-trips back-end data objects through their serializers and runs feeder jobs against an
 * in-memory context. BackEndDataObjectsTests writes test definitions and results through binary,
 * JSON, protobuf and the BinaryFileUtility byte-array formats, and reads each one back: it checks
 * selected fields and then the object's Equals against the original. FeederJobTests starts from
 * EmptyFeederContext, which puts an empty ListDbSet in every table of the feeder's
 * HawkDataContextFake; the test then assigns the table its job reads. The job makes a full pass
 * through RunAsync, and DoWork then runs the next pass, so its delta behavior can be checked. The
 * jobs are reached through static Instance properties, some falling back to Init or Instantiate
 * when no instance exists yet.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

// Back-end jobs: the test definition handed to agents, the results the node writes for the log server, a feeder job's feed file.
public class BackEndDataObjectsTests
{
    /// <summary>
    /// Writes into a fresh MemoryStream and rewinds it to the start before reading; without the
    /// rewind, the reader would begin at the end of the written data.
    /// </summary>
    static T BinaryRoundTrip<T>(Action<BinaryWriter> write, Func<BinaryReader, T> read)
    {
        var ms = new MemoryStream();
        write(new BinaryWriter(ms));
        ms.Position = 0;
        return read(new BinaryReader(ms));
    }

    [Fact]
    public void SyntheticNodeTest_round_trips_through_binary_and_json()
    {
        // Url, MonitorTypeId and MaxDownloadBytes are set; every other member keeps its default
        // for all three round trips.
        var test = new SyntheticNodeTest { Url = "http://127.0.0.1:8080/index.html", MonitorTypeId = 8, MaxDownloadBytes = 5000000 };

        var fromBinary = BinaryRoundTrip(test.Write, r => { var t = new SyntheticNodeTest(); t.Read(r); return t; });
        Assert.Equal(test.Url, fromBinary.Url);
        Assert.Equal(test.MonitorTypeId, fromBinary.MonitorTypeId);
        // Comparing the JSON text of the binary copy with that of the original covers every member
        // the JSON writer emits, beyond the two fields asserted above.
        fromBinary.Write(out JsonObject again);
        test.Write(out JsonObject first);
        Assert.Equal(first.ToString(), again.ToString());
        Assert.True(test.Equals(fromBinary));

        // The JSON path: serialize to text, parse it back into a JsonObject, then Read into a
        // fresh instance.
        test.Write(out JsonObject json);
        string text = json.ToString();
        Assert.Contains("127.0.0.1:8080", text);
        var fromJson = new SyntheticNodeTest();
        fromJson.Read(JsonObject.ParseJson(text));
        Assert.Equal(test.Url, fromJson.Url);
        Assert.True(test.Equals(fromJson));
    }

    [Fact]
    public void SyntheticNodeTest_round_trips_through_protobuf_and_prints_its_monitor_content()
    {
        // protobuf reads through the property setters, which hold these four to their limits (a zero becomes the default)
        var test = new SyntheticNodeTest { Url = "http://127.0.0.1:8080/index.html", MonitorTypeId = 8, MaxDownloadBytes = 5000000,
            Width = 1024, Height = 768, FtpTestUploadFileSize = 102400, ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = 3, TestName = "home page" };

        // The list is converted in the ProtoBuf format and deserialized straight back as a
        // List<SyntheticNodeTest>, so the bytes hold a list message with one element.
        byte[] bytes = SyntheticNodeTest.ConvertToByteArray(new List<SyntheticNodeTest> { test }, BinarySerializationFormat.ProtoBuf);
        var read = ProtoBufSerializer.Deserialize<List<SyntheticNodeTest>>(new MemoryStream(bytes));
        Assert.Single(read);
        Assert.Equal(test.Url, read[0].Url);
        Assert.True(test.Equals(read[0]));

        // The HTML report includes the URL, the test name, and the width and height written as
        // "1024 x 768".
        string html = read[0].GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat.Html);
        Assert.Contains("127.0.0.1:8080", html);
        Assert.Contains("home page", html);
        Assert.Contains("1024 x 768", html);
    }

    [Fact]
    public void Ping_results_round_trip_as_the_node_writes_them()
    {
        // Read has to recreate the ping results type, and the exact-type assertion checks that.
        var results = new Results { MonitorTypeValue = AvailableMonitorType.SyntheticNodePing, ResultsData = new SyntheticNodePingTestResultsData() };

        var read = BinaryRoundTrip(results.Write, r => { var x = new Results(); x.Read(r); return x; });
        Assert.IsType<SyntheticNodePingTestResultsData>(read.ResultsData);
        Assert.True(read.Equals(results));
    }

    [Fact]
    public void A_ping_summary_written_with_lower_case_keys_reads_back_its_failed_packets()
    {
        // as GlimpseTraceRouteRecord writes its hops
        var ping = new PingData { PacketsSent = 5, PacketsSentSuccess = 3 };
        // Writer and reader pass the same casing flag; PacketsSentFailure is never set, and it
        // reads back as 5 sent minus 3 successful, which is 2.
        var d = new Dictionary<string, JsonObject>();
        ping.WriteWithKeyCasing(d, false);

        var read = new PingData();
        read.ReadWithKeyCasing(d, false);
        Assert.Equal(2, read.PacketsSentFailure);
    }

    [Fact]
    public void Mqtt_results_with_the_broker_address_read_back_equal_from_binary()
    {
        // as MivoRia.Hawk.Synthetic.Library's TemporaryMqttImpl fills them and
        // BaseJob.ValidateBinaryResults checks them
        var data = new SyntheticNodeMqttTestResultsData(true) { Mqtt = new MqttData { Name = "cp-mqtt://127.0.0.1:1883/",
            Address = System.Net.IPAddress.Loopback, ConnectTimeMSec = 3, PublishTimeMSec = 2, PublishSize = 10, SubscribeTimeMSec = 4, SubscribeSize = 5 } };
        // TestTypeMqtt with MQTT result data that carries the broker's IPAddress; the address has
        // to come back equal after a binary round trip.
        var results = new Results { MonitorTypeValue = AvailableMonitorType.TestTypeMqtt, ResultsData = data };

        var read = BinaryRoundTrip(results.Write, r => { var x = new Results(); x.Read(r); return x; });
        Assert.Equal(System.Net.IPAddress.Loopback, Assert.IsType<SyntheticNodeMqttTestResultsData>(read.ResultsData).Mqtt.Address);
        Assert.True(read.Equals(results));
    }

    [Fact]
    public void A_results_instance_reused_for_a_bgp_peer_status_record_drops_the_secondary_data_it_read_before()
    {
        // The ping record carries secondary data and the BGP record carries none.
        var ping = new Results { MonitorTypeValue = AvailableMonitorType.SyntheticNodePing, ResultsData = new SyntheticNodePingTestResultsData(), ResultsDataSecondary = new SyntheticNodePingTestResultsData() };
        var bgp = new Results { MonitorTypeValue = AvailableMonitorType.BgpPeerStatus, ResultsData = new MivoRia.Hawk.Common.BackEndDataObjects.Bgp.BgpPeerStatusResultsData() };

        // The same Results instance reads the ping record and then the BGP record; the assertion
        // expects ResultsDataFinal to give the BGP data and not ping data left over from the first
        // read.
        var reused = new Results();
        BinaryRoundTrip(ping.Write, r => { reused.Read(r); return reused; });
        BinaryRoundTrip(bgp.Write, r => { reused.Read(r); return reused; });
        Assert.IsType<MivoRia.Hawk.Common.BackEndDataObjects.Bgp.BgpPeerStatusResultsData>(reused.ResultsDataFinal);
    }

    // As MivoRia.Hawk.Synthetic.Library's NonBrowserMonitorJob/SingleObjectWinHttpJob fill results and
    // LogServerResponseJob posts them: one result as Results.ConvertToByteArray, several as
    // BinaryFileUtility.ConvertToByteArray (count + each); the log server reads them back.
    static SyntheticNodeTest NodeTest(string url) => new SyntheticNodeTest { TestId = 42, DivisionId = 7, Url = url };
    /// <summary>
    /// A single UTC instant shared by the results tests, so written and expected records hold the
    /// same time.
    /// </summary>
    static readonly DateTime Start = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void Ssl_result_posted_alone_reads_back_on_the_log_server()
    {
        var test = NodeTest("https://127.0.0.1:8443/");
        var data = new SyntheticNodeSslTestResultsData(true)
        {
            Ssl = new SslData { Port = 8443, Issuer = "CN=MivoRia Test CA", Subject = "CN=127.0.0.1", CertificateVersionNumber = 3, SerialNumber = new byte[] { 1, 2, 3 },
                SignatureAlgorithm = "sha256RSA", ValidFrom = new DateTime(2025, 1, 1), ValidTo = new DateTime(2027, 1, 1), IsValid = true, DnsTimeMSec = 1, ConnectTimeMSec = 2, KeyExchangeTimeMSec = 5 }
        };
        // Copies the test's members, including TestId 42, onto the result data before the Results
        // record wraps it with the monitor type and start time.
        data.AssignSyntheticNodeTestMembers(test, true, Start);
        var results = new Results(test, Start, AvailableMonitorType.TestTypeSsl, data);

        // A single result goes through Results.ConvertToByteArray and is read back with
        // BinaryFileUtility.ConvertFromByteArray.
        var read = BinaryFileUtility.ConvertFromByteArray<Results>(results.ConvertToByteArray());
        var ssl = Assert.IsType<SyntheticNodeSslTestResultsData>(read.ResultsData).Ssl;
        Assert.Equal(42, read.TestId);
        Assert.Equal("CN=MivoRia Test CA", ssl.Issuer);
        // Assert.Equal compares the serial number arrays by content, so the bytes must survive the
        // round trip.
        Assert.Equal(new byte[] { 1, 2, 3 }, ssl.SerialNumber);
        Assert.Equal(new DateTime(2027, 1, 1), ssl.ValidTo);
        Assert.True(read.Equals(results));
    }

    [Fact]
    public void Http_waterfall_results_posted_together_read_back_on_the_log_server()
    {
        var list = new List<Results>();
        // Each result gets a URL that ends in its code, so after the list round trip read[1] can
        // be identified as the 404 entry.
        foreach (int code in new[] { 200, 404 })
        {
            var test = NodeTest($"http://127.0.0.1:8080/{code}");
            var data = new SyntheticNodeSingleObjectTestResultsData(true);
            data.AssignSyntheticNodeTestMembers(test, true, Start);
            // The int code is cast to the metric's ushort ReturnCode.
            data.PageMetric = new SyntheticNodeWaterfallMetric(test.Url, 0) { ReturnCode = (ushort)code, DnsTimeMSec = 3, ConnectTimeMSec = 4, WaitTimeMSec = 20, ReceiveTimeMSec = 6, ContentBytes = 1500 };
            list.Add(new Results(test, Start, AvailableMonitorType.Synthetic, data));
        }

        // The list is packed with BinaryFileUtility.ConvertToByteArray and unpacked into a list of
        // the same order and count.
        var read = BinaryFileUtility.ConvertFromByteArrayToList<Results>(BinaryFileUtility.ConvertToByteArray(list, 8192));
        Assert.Equal(2, read.Count);
        var metric = Assert.IsType<SyntheticNodeSingleObjectTestResultsData>(read[1].ResultsData).PageMetric;
        Assert.Equal("http://127.0.0.1:8080/404", metric.Name);
        Assert.Equal(404, metric.ReturnCode);
        Assert.Equal(20, metric.WaitTimeMSec);
        Assert.True(read[0].Equals(list[0]) && read[1].Equals(list[1]));
    }
}

// A feeder job writes its dictionary from HawkDataContextFake, whose tables a test assigns (a list standing in for the table).
public class FeederJobTests
{
    /// <summary>
    /// A DbSet subclass whose IQueryable members all forward to the rows' LINQ-to-objects
    /// queryable, so any query a job builds runs in memory over the given rows.
    /// </summary>
    sealed class ListDbSet<T> : Microsoft.EntityFrameworkCore.DbSet<T>, IQueryable<T> where T : class
    {
        readonly IQueryable<T> _rows;
        public ListDbSet(params T[] rows) => _rows = rows.AsQueryable();
        public override Microsoft.EntityFrameworkCore.Metadata.IEntityType EntityType => null;
        Type IQueryable.ElementType => _rows.ElementType;
        System.Linq.Expressions.Expression IQueryable.Expression => _rows.Expression;
        IQueryProvider IQueryable.Provider => _rows.Provider;
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _rows.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _rows.GetEnumerator();
    }

    /// <summary>The feeders' EF fake, whose tables stay null until assigned, with an empty list in every one.</summary>
    static HawkDataContextFake EmptyFeederContext()
    {
        // The context comes from the feeder utility; the tests assign tables on it and expect the
        // jobs to read this same context.
        var context = FeederGenericJobUtility.InitializeContextForFeederTestingEF();
        // Reflection finds every writable DbSet<T> property; Activator passes the empty T[] as the
        // single argument that the params constructor receives.
        foreach (var p in typeof(HawkDataContextFake).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Microsoft.EntityFrameworkCore.DbSet<>)))
            p.SetValue(context, Activator.CreateInstance(typeof(ListDbSet<>).MakeGenericType(p.PropertyType.GetGenericArguments()), new object[] { Array.CreateInstance(p.PropertyType.GetGenericArguments()[0], 0) }));
        return context;
    }

    [Fact]
    public void Product_feeder_loads_active_products_and_writes_its_feed_file()
    {
        var context = EmptyFeederContext();
        context.Product = new ListDbSet<Product>(
            new Product { Id = 5, DivisionId = 7, Name = "web shop", StatusTypeId = 0, ChangeDate = DateTime.UtcNow },
            new Product { Id = 6, DivisionId = 7, Name = "retired", StatusTypeId = 1, ChangeDate = DateTime.UtcNow });

        FeederProductJob.AddParameters(new MivoRia.Common.Core.Configuration.ConfigParameterContainer(), false); // the writer's settings, as the feeder registers them
        var job = FeederProductJob.Instance;
        // Each run writes into a new temporary directory, so earlier runs leave no feed file
        // behind.
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // one pass of the job's loop: initialize, full write, terminate

        Assert.Equal(1, job.Count); // the full feed takes the active product only (StatusTypeId 0)
        var header = new MivoRia.Common.Server.Feeder.DeltaFullFeederFileHeader();
        var feed = new List<FeederProduct>();
        // Reads back the file the job wrote, filling the full/delta header and the product list.
        BinaryFile.Deserialize(job.DirectoryOutputFileName, header, feed, true, null);
        Assert.True(header.IsFullFeed);
        Assert.Equal("web shop", Assert.Single(feed).Name);
        Assert.True(feed[0].IsActive); // the schedule server hands out only tests of active products
    }

    [Fact]
    public void A_delta_write_keeps_the_version_lookups_of_the_rows_it_did_not_feed()
    {
        var context = EmptyFeederContext();
        // Both rows are dated ten minutes back; in the second table only machine 6's row gets a
        // current ChangeDate and a new version.
        var before = DateTime.UtcNow.AddMinutes(-10);
        AssociatedApplicationVersion Row(int id, long machineId, string version, DateTime changeDate) => new AssociatedApplicationVersion { Id = id,
            ObjectTypeId = (byte)AvailableObjectType.Machine, ObjectId = machineId, ApplicationTypeId = (short)AvailableApplicationType.ScheduleServer, ApplicationVersion = version, ChangeDate = changeDate };
        context.AssociatedApplicationVersion = new ListDbSet<AssociatedApplicationVersion>(Row(1, 5, "1.0", before), Row(2, 6, "1.0", before));

        FeederAssociatedApplicationVersionJob.AddParameters(new MivoRia.Common.Core.Configuration.ConfigParameterContainer(), false);
        // Reuses the singleton if an earlier test already created it, otherwise initializes one.
        var job = FeederAssociatedApplicationVersionJob.Instance ?? FeederAssociatedApplicationVersionJob.Init(true, true);
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // full write
        context.AssociatedApplicationVersion = new ListDbSet<AssociatedApplicationVersion>(Row(1, 5, "1.0", before), Row(2, 6, "2.0", DateTime.UtcNow));
        Assert.True(job.DoWork()); // the loop's next pass, a delta write: only machine 6's row changed

        Assert.True(job.CurrentIsDelta);
        // Machine 6's version comes from the delta; machine 5's row was not fed again, and its
        // lookup must still give the version from the full write.
        Assert.Equal("2.0", job.GetVersion(AvailableApplicationType.ScheduleServer, 6, 0).ApplicationVersion);
        Assert.Equal("1.0", job.GetVersion(AvailableApplicationType.ScheduleServer, 5, 0)?.ApplicationVersion);
    }

    [Fact]
    public void A_throttle_setting_edited_after_the_full_feed_is_fed_on_the_next_pass()
    {
        var context = EmptyFeederContext();
        // Created an hour ago; the edit below keeps CreateDate and moves only ChangeDate to now,
        // with latency going from 50 to 80.
        var created = DateTime.UtcNow.AddHours(-1);
        context.BandwidthThrottleSettings = new ListDbSet<BandwidthThrottleSettings>(
            new BandwidthThrottleSettings { Id = 3, Name = "dsl", LatencyMSec = 50, CreateDate = created, ChangeDate = created });

        var job = FeederBandwidthThrottleSettingsJob.Instance ?? FeederBandwidthThrottleSettingsJob.Init(true);
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // first feed: full
        context.BandwidthThrottleSettings = new ListDbSet<BandwidthThrottleSettings>(
            new BandwidthThrottleSettings { Id = 3, Name = "dsl", LatencyMSec = 80, CreateDate = created, ChangeDate = DateTime.UtcNow });
        Assert.True(job.DoWork()); // the loop's next pass, the same day

        var feed = new List<FeederBandwidthThrottleSettings>();
        // Reads the file from the second pass with the feed's current version header; it must hold
        // the edited row alone, with latency 80.
        BinaryFile.Deserialize(job.DirectoryOutputFileName, new BaseFileHeader(FeederBandwidthThrottleSettings.CurrentVersionValue), feed, true, null);
        Assert.Equal(80, Assert.Single(feed).LatencyMSec);
    }

    [Fact]
    public void A_full_feed_of_a_generic_job_with_the_default_query_feeds_the_active_rows_of_the_table()
    {
        var context = EmptyFeederContext();
        context.SmsConfiguration = new ListDbSet<SmsConfiguration>(
            new SmsConfiguration { Id = 3, Name = "default", StatusTypeId = 0, ChangeDate = DateTime.UtcNow },
            new SmsConfiguration { Id = 4, Name = "retired", StatusTypeId = 1, ChangeDate = DateTime.UtcNow });

        // Falls back to the generic Instantiate with this job's type arguments when no instance
        // exists yet.
        var job = FeederSmsConfigurationJob.Instance ?? FeederGenericJob<int, FeederSmsConfiguration, SmsConfiguration>.Instantiate<FeederSmsConfigurationJob>();
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-generic-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // initialize, full write, terminate

        Assert.Equal(1, job.Count); // the default full query keeps StatusTypeId 0 only
    }

    [Fact]
    public void A_full_feed_of_internet_service_overrides_completes_on_the_feeder_that_keeps_no_dictionary()
    {
        var context = EmptyFeederContext();
        context.InternetServiceOverride = new ListDbSet<InternetServiceOverride>(
            new InternetServiceOverride { Id = 3, ObjectTypeId = (byte)AvailableObjectType.Test, ObjectId = 42, OverrideType = 1, StatusTypeId = 0, ChangeDate = DateTime.UtcNow });

        // Same singleton-or-instantiate pattern for the override feeder.
        var job = FeederInternetServiceOverrideJob.Instance ?? FeederGenericJob<int, FeederInternetServiceOverride, InternetServiceOverride>.Instantiate<FeederInternetServiceOverrideJob>();
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-generic-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // initialize, full write, terminate
        // Forces the next pass to be a full feed again rather than a delta.
        job.ForceFullFeed(false);

        Assert.True(job.DoWork()); // the next full write succeeds, so its file goes on to the log servers
        // The forced full write still counts the one override row.
        Assert.Equal(1, job.Count);
    }
}
