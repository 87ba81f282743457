/*
 * Tests the cp-ssl plug-in end to end against a real TLS server. Each test builds RSA certificates
 * in memory with CertificateRequest, writes the leaf, its key and the chain as PEM files, and
 * starts openssl s_server on a loopback port. It then runs SslTestMonitor through Hosting and
 * checks the metric dictionary. WithTrustedCa wraps every test so the generated CA is in the
 * current user's root store only while the body runs.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins2.Tests;

/// <summary>SSL certificate plug-in (cp-ssl) against `openssl s_server` with certificates made by the test.</summary>
public class SslTests
{
    /// <summary>
    /// Self-signs when issuer is null, otherwise signs with the issuer's key; Create returns a
    /// certificate without a private key, so CopyWithPrivateKey attaches the new key that
    /// StartServer later exports to leaf.key.
    /// </summary>
    private static X509Certificate2 MakeCertificate(string cn, X509Certificate2 issuer, DateTimeOffset notAfter, bool ca = false, string crlUrl = null)
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={cn}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks the certificate as a CA or not, with no path-length limit, as a critical
        // extension.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(ca, false, 0, true));
        if (!ca)
        {
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
        }
        if (crlUrl != null) // the plug-in reads the CRL when the AIA names a CA-issuers URL and no OCSP one
        {
            request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
            request.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(null, new[] { crlUrl.Replace(".crl", ".cer") }));
        }
        // A notAfter already past gives a window ending there, e.g. notAfter one day ago gives
        // notBefore 31 days ago; otherwise a leaf starts a day back and a CA 60 days back, so the
        // CA's window opens first.
        var notBefore = notAfter < DateTimeOffset.UtcNow ? notAfter.AddDays(-30) : DateTimeOffset.UtcNow.AddDays(ca ? -60 : -1);
        var cert = issuer == null
            ? request.CreateSelfSigned(notBefore, notAfter)
            : request.Create(issuer, notBefore, notAfter, RandomNumberGenerator.GetBytes(8)).CopyWithPrivateKey(key);
        return cert;
    }

    private static Peer StartServer(X509Certificate2 leaf, X509Certificate2 chain)
    {
        var dir = Peer.NewDir();
        var port = Peer.FreePort();
        File.WriteAllText(Path.Combine(dir, "leaf.pem"), leaf.ExportCertificatePem());
        File.WriteAllText(Path.Combine(dir, "leaf.key"), leaf.GetRSAPrivateKey()!.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(dir, "chain.pem"), (chain ?? leaf).ExportCertificatePem());
        // -cert_chain makes s_server send the CA certificate after the leaf during the handshake.
        return Peer.Start(dir, port, "/usr/bin/openssl",
            $"s_server -quiet -accept 127.0.0.1:{port} -cert {dir}/leaf.pem -key {dir}/leaf.key -cert_chain {dir}/chain.pem");
    }

    /// <summary>
    /// Gives the step a 20-second limit and hands the run's results to Hosting.Metric.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Run(int port) => Hosting.Metric(Hosting.Run("SslTestMonitor",
        $"cp-ssl://127.0.0.1:{port}", new Dictionary<string, object> { ["common.test.max-step-time"] = new Seconds(20) }));

    /// <summary>Runs the body with a test CA in the user's root store (the plug-in trusts the user and machine roots).</summary>
    private static void WithTrustedCa(Action<X509Certificate2> body)
    {
        using var ca = MakeCertificate("mivoria-test-ca", null, DateTimeOffset.UtcNow.AddYears(1), ca: true);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Only a copy made from RawData goes into the store, so the CA's private key is not added
        // with it.
        using var caPublic = X509CertificateLoader.LoadCertificate(ca.RawData);
        store.Add(caPublic);
        try { body(ca); }
        finally { store.Remove(caPublic); }
    }

    [Fact]
    public void TrustedChain_GivesSubjectExpiryAndPath() => WithTrustedCa(ca =>
    {
        var notAfter = DateTimeOffset.UtcNow.AddDays(90);
        using var leaf = MakeCertificate("mivoria-test-leaf", ca, notAfter);
        using var server = StartServer(leaf, ca);
        var metric = Run(server.Port);

        Assert.False(metric.ContainsKey("common.results.waterfall.error-code"), metric.GetValueOrDefault("common.results.waterfall.error-code") as string);
        Assert.Equal("CN=mivoria-test-leaf", metric["cp-ssl.results.subject"]);
        Assert.Equal("CN=mivoria-test-ca", metric["cp-ssl.results.issuer"]);
        // Certificate times keep whole seconds only, so valid-to is compared within two seconds.
        Assert.Equal(notAfter.UtcDateTime, ((DateTime)metric["cp-ssl.results.valid-to"]).ToUniversalTime(), TimeSpan.FromSeconds(2));
        Assert.Equal(new[] { "mivoria-test-leaf", "mivoria-test-ca" }, ((List<string>)metric["cp-ssl.results.certification-path"]).Take(2));
        Assert.True((bool)metric["cp-ssl.results.is-certificate-valid"]);
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.connect", "common.results.metrics.timeframe.ssl");
    });

    [Fact]
    public void ExpiredCertificate_IsReportedInvalid() => WithTrustedCa(ca =>
    {
        // With notAfter one day ago, MakeCertificate makes the leaf valid from 31 days ago to one
        // day ago.
        using var leaf = MakeCertificate("mivoria-expired", ca, DateTimeOffset.UtcNow.AddDays(-1));
        using var server = StartServer(leaf, ca);
        var metric = Run(server.Port);

        Assert.False((bool)metric["cp-ssl.results.is-certificate-valid"]);
        // Status codes come as lists under keys; they are flattened before searching.
        var codes = ((Dictionary<string, List<string>>)metric["cp-ssl.results.certificate-status-codes"]).Values.SelectMany(c => c);
        Assert.Contains("cp-ssl.results.error.certificate-time-is-not-valid", codes);
    });

    [Fact]
    public void CrlOfAnotherCa_DoesNotRevokeTheCertificate() => WithTrustedCa(ca =>
    {
        var crlDir = Peer.NewDir();
        var crlPort = Peer.FreePort();
        var crlUrl = $"http://127.0.0.1:{crlPort}/ca.crl";
        // The leaf's CRL distribution point and AIA point at the second HTTP server, so the
        // plug-in fetches this CRL.
        using var leaf = MakeCertificate("mivoria-crl-leaf", ca, DateTimeOffset.UtcNow.AddDays(90), crlUrl: crlUrl);
        using var otherCa = MakeCertificate("mivoria-other-ca", null, DateTimeOffset.UtcNow.AddYears(1), ca: true);
        var crl = new CertificateRevocationListBuilder();
        crl.AddEntry(leaf);
        // The CRL lists the leaf but is signed by otherCa, with CRL number 1 and a next update one
        // day ahead.
        File.WriteAllBytes(Path.Combine(crlDir, "ca.crl"), crl.Build(otherCa, 1, DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        using var crlServer = Peer.Start(crlDir, crlPort, "/usr/bin/python3", $"-m http.server {crlPort} --bind 127.0.0.1 --directory {crlDir}");
        using var server = StartServer(leaf, ca);
        var metric = Run(server.Port);

        Assert.Equal("CN=mivoria-crl-leaf", metric["cp-ssl.results.subject"]);
        var codes = metric.GetValueOrDefault("cp-ssl.results.certificate-status-codes") as Dictionary<string, List<string>>;
        // The status-code entry may be absent; null falls back to an empty collection, which
        // passes.
        Assert.DoesNotContain("cp-ssl.results.error.certificate-is-revoked", codes?.Values.SelectMany(c => c) ?? []);
    });
}
