/*
 * Runs the SingleObjectTestMonitor plug-in through PluginHost against the shared NginxPeer
 * fixture. Each test calls Fetch, which builds a fresh director in the test's work folder, opens
 * one session for the URL's scheme and performs one Get. It returns the metric dictionary and any
 * error code the plug-in threw. The tests cover phase timings, the TLS phase, certificate
 * verification, revocation through stapled OCSP and CRLs, and HTTP and connection errors.
 */
using System.Net;
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Xunit;

namespace MonitorPlugins3.Tests;

/// <summary>
/// The SNO plug-in (MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor), run by Hosting, fetches one object through
/// libcurl (stubs/MivoRia.CurlSharp over Debian's libcurl4) from nginx on 127.0.0.1, over HTTP and over HTTPS with a
/// certificate made by the test.
/// Needs the Debian packages nginx-light (or nginx), libcurl4 and openssl.
/// </summary>
public class SingleObjectPluginTests(NginxPeer nginx) : IClassFixture<NginxPeer>, IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own work folder, removed
    /// in Dispose.
    /// </summary>
    private readonly string _work = PluginHost.TempDir();

    private const string Waterfall = "common.results.waterfall.";
    private const string Phase = "common.results.metrics.timeframe.";

    [Fact]
    public void HttpGet_ReportsStatusHeadersBytesAndPhaseTimings()
    {
        var data = Fetch($"cp-sno-http://127.0.0.1:{nginx.HttpPort}/index.html", out var error);

        Assert.Null(error);
        Assert.False(data.ContainsKey(Waterfall + "error-code"));
        Assert.Equal(HttpStatusCode.OK, data[Waterfall + "protocol.http-status-code"]);
        Assert.Equal(NginxPeer.Page, Encoding.UTF8.GetString(((EncodedDataBuffer)data[Waterfall + "response.body.encoded-data"]).Data.ToArray()));
        // NginxPeer.Page is 48 bytes.
        Assert.Contains("Content-Length: 48", Text(data[Waterfall + "response.headers.encoded-data"]));
        Assert.StartsWith("GET /index.html HTTP/1.1", Text(data[Waterfall + "request.headers.encoded-data"]));
        // All four phases must be valid and in order: each ends no later than the next begins.
        var phases = new[] { "dns", "connect", "send", "receive" }.Select(p => (TimeFrame)data[Phase + p]).ToArray();
        Assert.All(phases, frame => Assert.False(frame.IsInvalid));
        for (var i = 1; i < phases.Length; i++)
            Assert.True(phases[i - 1].End <= phases[i].Begin);
        // Plain HTTP records no TLS phase.
        Assert.False(data.ContainsKey(Phase + "ssl"));
    }

    [Fact]
    public void HttpsGet_TimesTheTlsHandshakeBetweenConnectAndSend()
    {
        // The certificate is self-signed, so errors are ignored to get a response.
        var data = Fetch($"cp-sno-https://127.0.0.1:{nginx.HttpsPort}/index.html", out var error, ignoreSslErrors: true);

        Assert.Null(error);
        Assert.Equal(HttpStatusCode.OK, data[Waterfall + "protocol.http-status-code"]);
        var connect = (TimeFrame)data[Phase + "connect"];
        var ssl = (TimeFrame)data[Phase + "ssl"];
        var send = (TimeFrame)data[Phase + "send"];
        Assert.False(ssl.IsInvalid);
        Assert.True(connect.End <= ssl.Begin && ssl.Begin <= ssl.End && ssl.End <= send.Begin);
    }

    [Fact]
    public void HttpsGet_SelfSignedCertificate_FailsOpenSslVerification()
    {
        // Without the ignore flag the same server fails OpenSSL's depth-zero check.
        Fetch($"cp-sno-https://127.0.0.1:{nginx.HttpsPort}/index.html", out var error);

        Assert.Equal("results.error.openssl.depth-zero-self-signed-certificate", error);
    }

    [Fact]
    public void HttpsGet_StapledOcspForAnotherCertificate_FallsBackToTheCrl()
    {
        // The staple answers for serial 42 while the served certificate has serial 16, so
        // Test-CA's CRL, which revokes 16, decides the result.
        var data = Fetch($"cp-sno-https://127.0.0.1:{nginx.StapledPort}/index.html", out _, trustedCa: Path.Combine(nginx.Dir, "ca.pem"));

        Assert.Equal("common.results.error.ssl-cert-revoked", data[Waterfall + "error-code"]);
    }

    [Fact]
    public void HttpsGet_CrlOfAnotherCa_DoesNotRevokeTheCertificate()
    {
        // other.crl lists this certificate's serial but is signed by Other-CA, not its issuer, so
        // no error is expected.
        var data = Fetch($"cp-sno-https://127.0.0.1:{nginx.ForeignCrlPort}/index.html", out var error, trustedCa: Path.Combine(nginx.Dir, "ca.pem"));

        Assert.Null(error);
        Assert.False(data.ContainsKey(Waterfall + "error-code"), data.GetValueOrDefault(Waterfall + "error-code") as string);
    }

    [Fact]
    public void HttpsGet_CrlCachedLongerThanTheTimerTakes_StillRevokesTheCertificate()
    {
        // Re-issues crl.pem with 100 days of validity before the fetch; the revoked entry stays.
        using (var openssl = System.Diagnostics.Process.Start("openssl", $"ca -config {nginx.Dir}/ca.cnf -gencrl -crldays 100 -keyfile {nginx.Dir}/ca.key -cert {nginx.Dir}/ca.pem -out {nginx.Dir}/www/crl.pem"))
            openssl.WaitForExit();

        // 8640000 seconds is 100 days (8640000 / 86400), matching the CRL's validity.
        var data = Fetch($"cp-sno-https://127.0.0.1:{nginx.StapledPort}/index.html", out _, trustedCa: Path.Combine(nginx.Dir, "ca.pem"), crlCacheEntryTtlSec: "8640000");

        Assert.Equal("common.results.error.ssl-cert-revoked", data.GetValueOrDefault(Waterfall + "error-code"));
    }

    [Fact]
    public void MissingPage_TakesTheResponseCodeErrorPath()
    {
        // nginx answers 404; the plug-in raises the response-code error and still reports the
        // status.
        var data = Fetch($"cp-sno-http://127.0.0.1:{nginx.HttpPort}/missing.html", out var error);

        Assert.Equal("common.results.error.other.response-code-failure", error);
        Assert.Equal(HttpStatusCode.NotFound, data[Waterfall + "protocol.http-status-code"]);
    }

    [Fact]
    public void RefusedConnection_TakesTheConnectionErrorPath()
    {
        // FreePort's probe listener is already closed, so nothing listens there and the connection
        // is refused.
        Fetch($"cp-sno-http://127.0.0.1:{NginxPeer.FreePort()}/index.html", out var error);

        Assert.Equal("common.results.error.other.connection-failure", error);
    }

    /// <summary>
    /// One test session through the WebDriver-style path; a failed test ends with the plug-in's TestErrorException,
    /// whose error code is returned, and the session's results are read after it. A trusted CA is added to the bundle
    /// that the plug-in copied from the system's.
    /// </summary>
    private IReadOnlyDictionary<string, object> Fetch(string url, out string errorCode, bool ignoreSslErrors = false, string trustedCa = null, string crlCacheEntryTtlSec = null)
    {
        using var director = PluginHost.CreateDirector("SingleObjectTestMonitor", _work,
            new Dictionary<string, string> { ["IsKerberosEnabled"] = "false", ["CrlCacheEntryTtlSec"] = crlCacheEntryTtlSec });
        // Fails early with the recorded load and initialization messages.
        Assert.Empty(director.Failures);
        // Appended after the director exists, to the plug-in's bundle in its data folder
        // <work>/SingleObjectTestMonitor.
        if (trustedCa != null)
            File.AppendAllText(Path.Combine(_work, "SingleObjectTestMonitor", "MivoRia-Ca-Bundle.crt"), File.ReadAllText(trustedCa));
        // The session is chosen by scheme, e.g. cp-sno-https.
        using var session = director.CreateMonitorTestSession(new Uri(url).Scheme, CancellationToken.None);
        // Each step may take 10 seconds; ignore-ssl-errors carries the test's flag.
        var test = ((ICommandExecutorSessionTemporary)session).BeginSession(PluginHost.Caps(
            ("common.test.max-step-time", new Seconds(10)), ("common.test.flag.ignore-ssl-errors", ignoreSslErrors)));
        errorCode = null;
        try
        {
            // Only TestErrorException is caught; any other exception fails the test.
            test.Get(new Uri(url));
        }
        catch (TestErrorException ex)
        {
            errorCode = ex.ErrorCode;
        }
        // Results are read even after a failed Get, so error tests can still check status codes
        // and error-code entries.
        return PluginHost.Metric(session.EndSession());
    }

    public void Dispose() => Directory.Delete(_work, true);

    private static string Text(object buffer) => Encoding.UTF8.GetString(((EncodedDataBuffer)buffer).Data.ToArray());
}
