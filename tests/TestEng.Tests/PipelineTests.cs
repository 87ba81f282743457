using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Core.IO;
using AvailablePortTcpErrorCode = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePortTcpErrorCode;
using AvailableSmtpErrorCode = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableSmtpErrorCode;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// The TestEng jobs through the TestEng exe's wiring (TestEng.config.json): a test list arrives from
/// "CommEng" (the test), runs through the submit steps, TxEng runs it through the monitor plug-ins,
/// the results run through "ReceiveTest" and the legacy results processing, and TestEng hands the
/// log-server upload (/hawklogserver/sn.ashx) to CommEng. Peers: a TCP listener in the test,
/// python3-aiosmtpd, node (TxEng's interpreter).
/// </summary>
public class PipelineTests
{
    /// <summary>The results TestEng asks CommEng to upload to the log server, decoded with the Hawk data objects.</summary>
    private static List<Results> LogServerUploads(TestEngRun run)
    {
        var uploads = new List<Results>();
        foreach (var message in run.ReceivedBytes().Where(m => Encoding.UTF8.GetString(m).Contains("/hawklogserver/sn.ashx?a=l")))
        {
            // MivoRia.Agent.Services.Messages wire form: Int32 length + JSON body, then Int32 length + each data buffer
            // (here the gzipped body)
            var jsonLength = BinaryPrimitives.ReadInt32BigEndian(message);
            var bufferLength = BinaryPrimitives.ReadInt32BigEndian(message.AsSpan(4 + jsonLength));
            using var gzip = new GZipStream(new MemoryStream(message, 8 + jsonLength, bufferLength), CompressionMode.Decompress);
            using var body = new MemoryStream();
            gzip.CopyTo(body);
            // n = number of results in the post (the stand-in reads them the same way)
            if (Encoding.UTF8.GetString(message, 4, jsonLength).Contains("&n=1&"))
                uploads.Add(BinaryFileUtility.ConvertFromByteArray<Results>(body.ToArray()));
            else
                uploads.AddRange(BinaryFileUtility.ConvertFromByteArrayToList<Results>(body.ToArray()));
        }
        return uploads;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>TestEng (results go to the log server through CommEng, not to the legacy node) and TxEng.</summary>
    private static TestEngRun Start(params (string Key, string Value)[] settings)
    {
        var run = new TestEngRun();
        run.StartTxEng();
        run.StartTestEng([("WfTestResultsForwardToLegacyService_Enabled", "false"), .. settings]);
        return run;
    }

    [Fact]
    public void PortAndSmtpTests_RunThroughPlugins_AndTheirResultsGoToCommEng()
    {
        using var tcpPeer = new TcpListener(IPAddress.Loopback, 0);
        tcpPeer.Start();
        _ = Task.Run(async () =>
        {
            using var client = await tcpPeer.AcceptTcpClientAsync();
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("hello\r\n"));
            await Task.Delay(2000);
        });
        var port = ((IPEndPoint)tcpPeer.LocalEndpoint).Port;
        using var smtp = SmtpPeer.Start(out var smtpPort);
        using var run = Start();

        run.PostTestsAvailable(TestEngRun.HawkTest(9001, AvailableMonitorTypeFlags.SyntheticNodePortTcp, $"tcp://127.0.0.1:{port}"),
                               TestEngRun.HawkTest(9002, AvailableMonitorTypeFlags.SyntheticNodeSmtp, $"smtp://127.0.0.1:{smtpPort}"));

        Assert.True(TestEngRun.WaitFor(() => LogServerUploads(run).Count == 2, 90), "no log-server upload: " + run.TestEng.Output);
        var uploads = LogServerUploads(run);
        var portData = ((SyntheticNodePortTcpTestResultsData)uploads.Single(u => u.TestId == 9001).ResultsDataFinal).PortTcp;
        Assert.Equal(AvailablePortTcpErrorCode.NoError, portData.ErrorCode);
        Assert.Equal(port, portData.Port);
        Assert.Equal(7, portData.ReceiveSize); // "hello\r\n"
        var smtpData = ((SyntheticNodeSmtpTestResultsData)uploads.Single(u => u.TestId == 9002).ResultsDataFinal).Smtp;
        Assert.Equal(AvailableSmtpErrorCode.NoError, smtpData.ErrorCode);
        Assert.Equal(smtpPort, smtpData.Port);
        Assert.NotNull(smtpData.MailGreetingTimeMSec); // the server's 220 greeting
        Assert.NotNull(smtpData.MailHeloTimeMSec);     // its 250 reply to EHLO
        Assert.Contains(run.Received(), m => m.Contains("CommEng:ReportTestResultsMessage") && m.Contains("\"TestId\":\"S9001\""));
    }

    [Fact]
    public void PortTestOfADownTarget_ComesBackWithItsErrorClassification()
    {
        var closedPort = FreePort();
        using var run = Start();

        run.PostTestsAvailable(TestEngRun.HawkTest(9003, AvailableMonitorTypeFlags.SyntheticNodePortTcp, $"tcp://127.0.0.1:{closedPort}"));

        Assert.True(TestEngRun.WaitFor(() => LogServerUploads(run).Count == 1, 90), "no log-server upload: " + run.TestEng.Output);
        var upload = LogServerUploads(run).Single();
        var portData = ((SyntheticNodePortTcpTestResultsData)upload.ResultsDataFinal).PortTcp;
        // the plug-in's "cp-port.results.error.socket-failure" classified as the Hawk port error SocketError
        Assert.Equal(AvailablePortTcpErrorCode.SocketError, portData.ErrorCode);
        Assert.Equal((int)AvailablePortTcpErrorCode.SocketError, upload.ErrorCode);
        Assert.Equal(0, portData.ReceiveSize);
    }

    [Fact]
    public void ExpiredTest_IsDroppedByTheExpiryFilter()
    {
        using var run = new TestEngRun();
        // the node ages its tests by an hour (the filter's debug setting), past the 5-minute expiry
        run.StartTestEng(("TestExpiryCalculator_DebugForcedTestAging", "3600"));

        run.PostTestsAvailable(TestEngRun.HawkTest(9004, AvailableMonitorTypeFlags.SyntheticNodePortTcp, "tcp://127.0.0.1:9"));

        Assert.True(run.TestEng.WaitForOutput("Test S9004 of monitor set 1 was not submitted: Workflow step WfTestExpiryFilter " +
            "encountered an error condition and terminated the workflow: the test has expired and will be dropped", TimeSpan.FromSeconds(60)), run.TestEng.Output);
        Assert.DoesNotContain(run.Received(), m => m.Contains("S9004"));
    }

    [Fact]
    public void TestOfADeactivatedMonitor_IsDroppedByTheMonitorEnabledFilter()
    {
        using var run = new TestEngRun();
        // port tests run as cp-transport-tcp:// (MivoRia.Agent.Dto MonitorTypeSchemeIdTable); the list is
        // comma-separated
        run.StartTestEng(("SubmitTestWorkflow_DeactivatedTestMonitorIdsList", "cp-ftp, cp-transport-tcp"));

        run.PostTestsAvailable(TestEngRun.HawkTest(9005, AvailableMonitorTypeFlags.SyntheticNodePortTcp, "tcp://127.0.0.1:9"));

        Assert.True(run.TestEng.WaitForOutput("Test S9005 of monitor set 1 was not submitted: Workflow step WfTestMonitorEnabledFilter " +
            "encountered an error condition and terminated the workflow: filter step does not allow processing", TimeSpan.FromSeconds(60)), run.TestEng.Output);
        Assert.DoesNotContain(run.Received(), m => m.Contains("S9005"));
    }
}

/// <summary>python3-aiosmtpd on 127.0.0.1 that answers a multi-line EHLO in one write, as postfix does.</summary>
internal sealed class SmtpPeer : IDisposable
{
    private const string Script = """
        import asyncio, sys
        from aiosmtpd.controller import Controller
        from aiosmtpd.smtp import SMTP
        class OneWriteSMTP(SMTP):
            async def push(self, status):
                if status.startswith('250-'):
                    self._pending = getattr(self, '_pending', '') + status + '\r\n'
                    return
                pending, self._pending = getattr(self, '_pending', ''), ''
                await super().push(pending + status)
        class Store:
            async def handle_DATA(self, server, session, envelope):
                return '250 OK stored'
        class PlainController(Controller):
            def factory(self):
                return OneWriteSMTP(self.handler, hostname='localhost')
        PlainController(Store(), hostname='127.0.0.1', port=int(sys.argv[1])).start()
        asyncio.get_event_loop().run_until_complete(asyncio.sleep(3600))
        """;

    private readonly Process _process;

    private SmtpPeer(Process process) => _process = process;

    public static SmtpPeer Start(out int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var psi = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardError = true };
        psi.ArgumentList.Add("-c");
        psi.ArgumentList.Add(Script);
        psi.ArgumentList.Add(port.ToString());
        var peer = new SmtpPeer(Process.Start(psi)!);
        var p = port;
        Assert.True(TestEngRun.WaitFor(() => { try { using var c = new TcpClient("127.0.0.1", p); return true; } catch (SocketException) { return false; } }, 30), "aiosmtpd did not start");
        return peer;
    }

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit();
    }
}
