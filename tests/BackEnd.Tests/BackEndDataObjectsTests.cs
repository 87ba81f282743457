using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

// Issue 18 jobs: the test definition handed to agents and a result the node writes for the log server.
public class BackEndDataObjectsTests
{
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
        var test = new SyntheticNodeTest { Url = "http://127.0.0.1:8080/index.html", MonitorTypeId = 8, MaxDownloadBytes = 5000000 };

        var fromBinary = BinaryRoundTrip(test.Write, r => { var t = new SyntheticNodeTest(); t.Read(r); return t; });
        Assert.Equal(test.Url, fromBinary.Url);
        Assert.Equal(test.MonitorTypeId, fromBinary.MonitorTypeId);
        fromBinary.Write(out JsonObject again);
        test.Write(out JsonObject first);
        Assert.Equal(first.ToString(), again.ToString());
        Assert.True(test.Equals(fromBinary));

        test.Write(out JsonObject json);
        string text = json.ToString();
        Assert.Contains("127.0.0.1:8080", text);
        var fromJson = new SyntheticNodeTest();
        fromJson.Read(JsonObject.ParseJson(text));
        Assert.Equal(test.Url, fromJson.Url);
        Assert.True(test.Equals(fromJson));
    }

    [Fact]
    public void Ping_results_round_trip_as_the_node_writes_them()
    {
        var results = new Results { MonitorTypeValue = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorType.SyntheticNodePing, ResultsData = new SyntheticNodePingTestResultsData() };

        var read = BinaryRoundTrip(results.Write, r => { var x = new Results(); x.Read(r); return x; });
        Assert.IsType<SyntheticNodePingTestResultsData>(read.ResultsData);
        Assert.True(read.Equals(results));
    }
}
