using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AvailablePortTcpErrorCode = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePortTcpErrorCode;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// The run a user makes: the core servers stand-in serves a port test, the real CommEng hands it to
/// TestEng, TxEng runs it through the port plug-in, and CommEng uploads the result to the stand-in's
/// log server, where the stored body is read back with the Hawk data objects.
/// </summary>
public class CommEngPipelineTests
{
    [Fact]
    public void PortTest_FromCoreServersThroughCommEng_IsUploadedToTheLogServer()
    {
        using var peer = new TcpListener(IPAddress.Loopback, 0);
        peer.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await peer.AcceptTcpClientAsync();
                await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("hello\r\n"));
            }
        });
        var port = ((IPEndPoint)peer.LocalEndpoint).Port;
        using var run = new TestEngRun(playCommEng: false);
        var commEng = run.StartCommEngAndCoreServers(TestEngRun.HawkTest(9005, AvailableMonitorTypeFlags.SyntheticNodePortTcp, $"tcp://127.0.0.1:{port}"));
        run.StartTxEng();
        run.StartTestEng(("WfTestResultsForwardToLegacyService_Enabled", "false"));

        var store = Path.Combine(run.Dir, "store");
        string Upload() => Directory.Exists(store)
            ? Directory.GetFiles(store, "*-hawklogserver-sn.bin").OrderBy(f => int.Parse(Path.GetFileName(f).Split('-')[0])).FirstOrDefault() : null;
        // the stand-in stores the body before it logs the request line
        string Post() => Upload() == null || !File.Exists(Path.Combine(store, "requests.log")) ? null : File.ReadLines(Path.Combine(store, "requests.log")).FirstOrDefault(l => l.StartsWith("POST /hawklogserver/sn.ashx?a=l"));
        Assert.True(TestEngRun.WaitFor(() => Post() != null, 120), "no upload: " + commEng.Output + run.TestEng.Output);

        // the stored body: gzipped Results (z=1), one or a list (n), as TestEng's legacy log-server job posts it
        var post = Post();
        using var gzip = new GZipStream(File.OpenRead(Upload()), CompressionMode.Decompress);
        using var body = new MemoryStream();
        gzip.CopyTo(body);
        var results = post.Contains("&n=1&") ? BinaryFileUtility.ConvertFromByteArray<Results>(body.ToArray())
            : BinaryFileUtility.ConvertFromByteArrayToList<Results>(body.ToArray())[0];
        Assert.Equal(9005, results.TestId);
        var portData = ((SyntheticNodePortTcpTestResultsData)results.ResultsDataFinal).PortTcp;
        Assert.Equal(AvailablePortTcpErrorCode.NoError, portData.ErrorCode);
        Assert.Equal(port, portData.Port);
        Assert.Equal(7, portData.ReceiveSize); // "hello\r\n"
    }
}
