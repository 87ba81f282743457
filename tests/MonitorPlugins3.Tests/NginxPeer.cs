/*
 * Builds certificates, CRLs and an OCSP response with the openssl command line in a temporary
 * folder, writes an nginx configuration with four loopback servers and runs nginx in the
 * foreground as a child process. Ports are picked before the CA-issued certificates because those
 * embed the HTTP port in their CRL distribution points. The constructor returns only once every
 * port accepts a connection, and Dispose stops nginx and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MonitorPlugins3.Tests;

/// <summary>
/// Debian's nginx on 127.0.0.1 at two free high ports (plain HTTP and HTTPS), with its configuration, a page and a
/// self-signed certificate (made with openssl) in a temporary folder; a third port serves a certificate of a test CA
/// (ca.pem) that the CA's CRL (crl.pem, on the HTTP port) revokes, with a stapled OCSP "good" for another serial; a
/// fourth one a certificate of the same CA whose CRL distribution point serves another CA's CRL (other.crl) listing it.
/// </summary>
public sealed class NginxPeer : IDisposable
{
    private readonly Process _nginx;

    public NginxPeer()
    {
        Dir = PluginHost.TempDir();
        Directory.CreateDirectory(Path.Combine(Dir, "www"));
        File.WriteAllText(Path.Combine(Dir, "www", "index.html"), Page);
        Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -addext subjectAltName=IP:127.0.0.1 " +
                       $"-keyout {Dir}/key.pem -out {Dir}/cert.pem");
        HttpPort = FreePort();
        HttpsPort = FreePort();
        StapledPort = FreePort();
        ForeignCrlPort = FreePort();
        Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=Test-CA -keyout {Dir}/ca.key -out {Dir}/ca.pem");
        // Issued by Test-CA with serial 16 (hex 10); its key ca-key.pem is reused for
        // other-cert.pem below.
        Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -CA {Dir}/ca.pem -CAkey {Dir}/ca.key -set_serial 16 " +
                       $"-addext subjectAltName=IP:127.0.0.1 -addext crlDistributionPoints=URI:http://127.0.0.1:{HttpPort}/crl.pem -keyout {Dir}/ca-key.pem -out {Dir}/ca-cert.pem");
        // openssl's CA database with hex serials: 2A (42) is valid, 10 (16, the StapledPort
        // certificate) is revoked; both the CRL and the OCSP responder read it.
        File.WriteAllText(Path.Combine(Dir, "index.txt"), "V\t300101000000Z\t\t2A\tunknown\t/CN=other\nR\t300101000000Z\t250101000000Z\t10\tunknown\t/CN=localhost\n");
        // Section d is the default CA; section o, picked with -name o, has its own database so the
        // other CA's CRL lists only its entry.
        File.WriteAllText(Path.Combine(Dir, "ca.cnf"), $"[ca]\ndefault_ca=d\n[d]\ndatabase={Dir}/index.txt\ndefault_md=sha256\ndefault_crl_days=1\n" +
                                                      $"[o]\ndatabase={Dir}/other-index.txt\ndefault_md=sha256\ndefault_crl_days=1\n");
        Run("openssl", $"ca -config {Dir}/ca.cnf -gencrl -keyfile {Dir}/ca.key -cert {Dir}/ca.pem -out {Dir}/www/crl.pem");
        Run("openssl", $"req -x509 -key {Dir}/ca-key.pem -days 1 -subj /CN=localhost -CA {Dir}/ca.pem -CAkey {Dir}/ca.key -set_serial 17 " +
                       $"-addext subjectAltName=IP:127.0.0.1 -addext crlDistributionPoints=URI:http://127.0.0.1:{HttpPort}/other.crl -out {Dir}/other-cert.pem");
        // Must exist before the -name o CRL is generated; hex 11 is 17, the serial of
        // other-cert.pem.
        File.WriteAllText(Path.Combine(Dir, "other-index.txt"), "R\t300101000000Z\t250101000000Z\t11\tunknown\t/CN=localhost\n");
        Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=Other-CA -keyout {Dir}/other-ca.key -out {Dir}/other-ca.pem");
        Run("openssl", $"ca -config {Dir}/ca.cnf -name o -gencrl -keyfile {Dir}/other-ca.key -cert {Dir}/other-ca.pem -out {Dir}/www/other.crl");
        // An OCSP request for serial 42 without a nonce, so a response made ahead of time can be
        // stapled unchanged.
        Run("openssl", $"ocsp -issuer {Dir}/ca.pem -serial 42 -no_nonce -reqout {Dir}/ocsp-req.der");
        // Test-CA answers from index.txt and signs the response itself, giving a good status for
        // 42 valid one day.
        Run("openssl", $"ocsp -index {Dir}/index.txt -rsigner {Dir}/ca.pem -rkey {Dir}/ca.key -CA {Dir}/ca.pem -reqin {Dir}/ocsp-req.der -respout {Dir}/ocsp.der -ndays 1");
        // daemon off keeps nginx attached to the started process; the pid file and temp paths
        // point into Dir, and ssl_stapling_file staples ocsp.der as it is.
        File.WriteAllText(Path.Combine(Dir, "nginx.conf"), $$"""
            daemon off;
            worker_processes 1;
            pid {{Dir}}/nginx.pid;
            events { worker_connections 32; }
            http {
              access_log off;
              client_body_temp_path {{Dir}}/tmp;
              proxy_temp_path {{Dir}}/tmp;
              fastcgi_temp_path {{Dir}}/tmp;
              uwsgi_temp_path {{Dir}}/tmp;
              scgi_temp_path {{Dir}}/tmp;
              default_type text/html;
              server { listen 127.0.0.1:{{HttpPort}}; root {{Dir}}/www; }
              server { listen 127.0.0.1:{{HttpsPort}} ssl; ssl_certificate {{Dir}}/cert.pem; ssl_certificate_key {{Dir}}/key.pem; root {{Dir}}/www; }
              server { listen 127.0.0.1:{{StapledPort}} ssl; ssl_certificate {{Dir}}/ca-cert.pem; ssl_certificate_key {{Dir}}/ca-key.pem;
                       ssl_stapling on; ssl_stapling_file {{Dir}}/ocsp.der; root {{Dir}}/www; }
              server { listen 127.0.0.1:{{ForeignCrlPort}} ssl; ssl_certificate {{Dir}}/other-cert.pem; ssl_certificate_key {{Dir}}/ca-key.pem; root {{Dir}}/www; }
            }
            """);
        // -p sets the prefix to Dir and -e writes errors to error.log, which WaitForPort reads if
        // nginx exits.
        _nginx = Process.Start(new ProcessStartInfo("nginx", $"-c {Dir}/nginx.conf -p {Dir} -e {Dir}/error.log") { UseShellExecute = false })!;
        WaitForPort(HttpPort);
        WaitForPort(HttpsPort);
        WaitForPort(StapledPort);
        WaitForPort(ForeignCrlPort);
    }

    /// <summary>
    /// 48 bytes in UTF-8, the Content-Length the HTTP test expects.
    /// </summary>
    public const string Page = "<html><body>MivoRia single object</body></html>\n";

    public string Dir { get; }

    public int HttpPort { get; }

    public int HttpsPort { get; }

    public int StapledPort { get; }

    public int ForeignCrlPort { get; }

    public void Dispose()
    {
        // Kills the whole tree so workers stop too, and waits before the folder is deleted.
        if (!_nginx.HasExited)
            _nginx.Kill(entireProcessTree: true);
        _nginx.WaitForExit();
        Directory.Delete(Dir, true);
    }

    public static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener closes on return, leaving the
        // number for the caller.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static void Run(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardError = true, UseShellExecute = false })!;
        // Standard error is drained before waiting so a full pipe cannot block the child; its text
        // is dropped and only a nonzero exit code throws.
        process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{file} failed with {process.ExitCode}");
    }

    private void WaitForPort(int port)
    {
        // Up to 100 attempts 50 ms apart, about five seconds; the first successful connection
        // returns.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                // If nginx has exited, its error log goes into the exception instead of waiting
                // out the attempts.
                if (_nginx.HasExited)
                    throw new InvalidOperationException("nginx stopped: " + File.ReadAllText(Path.Combine(Dir, "error.log")));
                Thread.Sleep(50);
            }
        }
        throw new TimeoutException($"nginx does not listen on {port}");
    }
}
