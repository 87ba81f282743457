using System.Net;
using System.Net.Sockets;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Connectivity;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.WebMonitor;
using Xunit;

namespace CommonServer.Tests;

/// <summary>A monitor page registered with the process's MonitorQuerySingleton.</summary>
public class TestMonitor : IMonitorQuery
{
    public string MonitorName => "test-status";
    public string MonitorDescription => "test status page";
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        => "<html><body>status ok</body></html>";
}

public class WebMonitorTests
{
    /// <summary>
    /// Asks the OS for an unused loopback port and releases it. Nothing holds the port until the
    /// caller binds it.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task WebMonitorService_serves_the_registered_monitor_pages_and_connectivity_reaches_it()
    {
        int port = FreePort();
        var parameters = new ConfigParameterContainer("test", ConfigParameterContainer.Options.None, ConfigParameter.InputTypes.CommandLine);
        WebMonitorService.AddParameters(parameters);
        // Sets the port as a command-line style argument, the input type the container was made
        // with.
        parameters.GetValues(new[] { "-WebMonitorServicePort=" + port });
        // The singleton is process-wide; the page is found by its MonitorName, "test-status".
        MonitorQuerySingleton.Instance.Add(new TestMonitor());

        Assert.True(WebMonitorService.StartHost());
        try
        {
            // Redirects are not followed, so the reply for an unknown name can be seen as a 302
            // with its Location.
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            string page = await client.GetStringAsync($"http://127.0.0.1:{port}/monitorservice/web/query?name=test-status");
            Assert.Contains("status ok", page);

            // An unknown monitor name redirects to the default (help) page.
            var redirect = await client.GetAsync($"http://127.0.0.1:{port}/monitorservice/web/query?name=no-such-monitor");
            Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
            Assert.Contains("name=help", redirect.Headers.Location.ToString());

            // The connectivity test runs its DNS, TCP and HTTP checks against the running monitor.
            var request = new ConnectivityTestRequest
            {
                Tests = new List<ConnectivityTest>
                {
                    new ConnectivityTest
                    {
                        // Uses the name localhost, unlike the page fetch above, so the DNS check
                        // has a name to resolve.
                        Endpoint = $"http://localhost:{port}/monitorservice/web/query?name=test-status",
                        DoPingTest = false,
                        HttpTestParameters = new ConnectivityHttpTestParameters(),
                    },
                },
            };
            var response = await ConnectivityTestSingleton.Init().GetConnectivityTestResponseAsync(request);
            var results = Assert.Single(response.ConnectivityTestResults);
            Assert.Empty(results.EnumerateDnsErrors());
            // The TCP check passes when its result for the monitor port carries no errors.
            Assert.Contains(results.TcpResults, r => r.Errors == null && r.Port == port);
            Assert.Contains(results.EnumerateSuccesfulHttpResults(), r => r.StatusCode == 200);
        }
        finally
        {
            // Stopped in finally, so a failed assertion does not leave the host on the port.
            WebMonitorService.StopHost();
        }
    }

    [Fact]
    public async Task ConnectivityTest_reports_a_closed_port()
    {
        int port = FreePort();
        // A bare host:port with no listener behind it, so the TCP check must carry errors.
        var request = new ConnectivityTestRequest
        {
            Tests = new List<ConnectivityTest> { new ConnectivityTest { Endpoint = "127.0.0.1:" + port, DoPingTest = false } },
        };
        var response = await ConnectivityTestSingleton.Init().GetConnectivityTestResponseAsync(request);
        // Exactly one test result, holding exactly one TCP result.
        var tcp = Assert.Single(Assert.Single(response.ConnectivityTestResults).TcpResults);
        Assert.NotEmpty(tcp.Errors);
    }
}

/// <summary>A record of the test data set: id and name.</summary>
public class CityData : BaseVersionedData, IKey, IName
{
    public long Id { get; set; }
    public string Name { get; set; }
    public object Key => Id;

    /// <summary>
    /// Read must take the fields in this same order: base, Id, Name.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(Id);
        // A null Name is written as empty, so it reads back as "" and not as null.
        writer.Write(Name ?? string.Empty);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        Id = reader.ReadInt64();
        Name = reader.ReadString();
    }

    public override string GetMonitorContent(MonitorFormat format) => $"<tr><td>{Id}</td><td>{Name}</td></tr>";
}

/// <summary>A feeder whose query yields three cities.</summary>
public class CityFeederJob : DictionaryFeederJob<long, CityData>
{
    public CityFeederJob(string dir, bool isProducer) : base(isProducer, "cities.dat", dir) { IsInUnitTestMode = true; }
    public override string MonitorName => "cities";
    public override string MonitorDescription => "test cities";
    protected override IBinaryReaderWriter CreateHeader() => new BaseFileHeader(1);
    protected override object GetMonitorItem(long id) => null;
    /// <summary>
    /// These three fixed cities give the keys 1, 2 and 3 that the tests expect.
    /// </summary>
    protected override void DoWorkWritingQuery()
    {
        Add(new CityData { Id = 1, Name = "Oslo" });
        Add(new CityData { Id = 2, Name = "Lima" });
        Add(new CityData { Id = 3, Name = "Kyiv" });
    }
}

public class FeederTests
{
    /// <summary>
    /// Keeps only the content type; the other calls are ignored.
    /// </summary>
    private class ResponseContext : IMonitorQueryResponseContext
    {
        public string ContentType { get; private set; }
        public string RequestHost => "127.0.0.1";
        public void SetHeader(string name, string value) { }
        public void SetContentType(string mimeType, string charset = "utf-8") => ContentType = mimeType;
        public void SetStatusCode(int statusCode) { }
        public void Redirect(string url) { }
    }

    [Fact]
    public void DictionaryFeederJob_writes_its_data_set_loads_it_and_serves_it()
    {
        string root = Path.Combine(Path.GetTempPath(), "feeder-" + Guid.NewGuid().ToString("N"));
        string producerDir = Path.Combine(root, "producer"), consumerDir = Path.Combine(root, "consumer");
        Directory.CreateDirectory(Path.Combine(producerDir, "working"));
        // The consumer reads from input and works in working; the producer needs only working.
        Directory.CreateDirectory(Path.Combine(consumerDir, "input"));
        Directory.CreateDirectory(Path.Combine(consumerDir, "working"));

        // The producer runs its query and writes the data set file; the consumer picks it up from its input folder.
        var producer = new CityFeederJob(producerDir, true);
        Assert.True(producer.DoWork());
        // The consumer finds the file in its input folder under the producer's file name.
        File.Copy(producer.DirectoryOutputFileName, Path.Combine(consumerDir, "input", "cities.dat"));

        var consumer = new CityFeederJob(consumerDir, false);
        Assert.True(consumer.DoWork());
        Assert.Equal(new long[] { 1, 2, 3 }, consumer.GetDictionaryKeys().OrderBy(k => k));

        var context = new ResponseContext();
        // "^li" anchors at the start of a name, so only Lima matches.
        string page = consumer.GetMonitorResults(new Dictionary<string, string> { { FeederJob.MonitorParameterName, "^li" } }, context);
        Assert.Equal("text/html", context.ContentType);
        Assert.Contains("Lima", page);
        Assert.DoesNotContain("Oslo", page); // the name search is a case-insensitive regular expression
    }
}

public class MonitorInformationalVersionDataTests
{
    [Fact]
    public void Read_of_a_build_time_that_is_not_a_date_marks_the_record_invalid()
    {
        var json = new JsonObject();
        // Environment is valid; only BuildTime fails to parse.
        json.Parse("{\"BuildTime\":\"unknown\",\"Environment\":\"production\"}");
        var data = new MivoRia.Common.Server.Monitor.MonitorInformationalVersionData();

        data.Read(json);

        Assert.False(data.IsDataValid());
    }
}
