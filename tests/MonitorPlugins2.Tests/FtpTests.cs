using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins2.Tests;

/// <summary>
/// FTP plug-in: cp-ftp and cp-ftps (explicit TLS) against vsftpd, cp-sftp against openssh-server;
/// connect, login, upload, size, download, delete.
/// </summary>
public class FtpTests
{
    private static Peer StartVsftpd()
    {
        Peer.EnsureTestUser();
        // vsftpd requires secure_chroot_dir to exist before it starts.
        Directory.CreateDirectory("/var/run/vsftpd/empty");
        var dir = Peer.NewDir();
        var port = Peer.FreePort();
        // pasv_min_port and pasv_max_port are both this port, so passive data uses exactly one
        // port.
        var pasv = Peer.FreePort();
        using (var key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity starts a day back, so a small clock difference cannot make the certificate
            // not yet valid.
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            File.WriteAllText(Path.Combine(dir, "cert.pem"), cert.ExportCertificatePem());
            File.WriteAllText(Path.Combine(dir, "key.pem"), key.ExportPkcs8PrivateKeyPem());
        }
        // Any \r is stripped so vsftpd reads LF-only lines even if this file has CRLF endings, and
        // the file ends with a newline.
        File.WriteAllText(Path.Combine(dir, "vsftpd.conf"), $"""
            listen=YES
            listen_ipv6=NO
            listen_address=127.0.0.1
            listen_port={port}
            background=NO
            anonymous_enable=NO
            local_enable=YES
            write_enable=YES
            chroot_local_user=YES
            allow_writeable_chroot=YES
            pam_service_name=vsftpd
            secure_chroot_dir=/var/run/vsftpd/empty
            seccomp_sandbox=NO
            connect_from_port_20=NO
            pasv_address=127.0.0.1
            pasv_min_port={pasv}
            pasv_max_port={pasv}
            ssl_enable=YES
            rsa_cert_file={dir}/cert.pem
            rsa_private_key_file={dir}/key.pem
            force_local_logins_ssl=NO
            force_local_data_ssl=NO
            require_ssl_reuse=NO
            ssl_ciphers=HIGH
            """.Replace("\r", "") + "\n");
        return Peer.Start(dir, port, "/usr/sbin/vsftpd", $"{dir}/vsftpd.conf");
    }

    /// <summary>
    /// The 4096 bytes to upload are what the size, download and upload asserts expect.
    /// </summary>
    private static IReadOnlyDictionary<string, object> Run(string url, string password, bool upload = true) => Hosting.Metric(Hosting.Run("FtpTestMonitor", url,
        new Dictionary<string, object>
        {
            ["common.test.max-step-time"] = new Seconds(30),
            ["common.test.test-id"] = new TestId(4712, 0),
            ["common.test.auth-username"] = new TestUserName(Peer.User),
            ["common.test.auth-password"] = new TestPassword(password),
            ["common.test.send-data-bytes"] = new Bytes(4096),
            ["common.test.flag.ignore-ssl-errors"] = true,
            ["cp-ftp.passive"] = true,
            ["cp-ftp.upload"] = upload,
            ["cp-ftp.file-size"] = true,
            ["cp-ftp.download"] = true,
            ["cp-ftp.delete"] = true,
        }));

    private static void AssertFullRun(IReadOnlyDictionary<string, object> metric, bool upload = true)
    {
        Assert.False(metric.ContainsKey("common.results.waterfall.error-code"), metric.GetValueOrDefault("common.results.waterfall.error-code") as string);
        // File size and download size both equal the 4096 bytes sent.
        Assert.Equal(4096L, Convert.ToInt64(metric["cp-ftp.results.metrics.get-file-size"]));
        Assert.Equal(4096L, Convert.ToInt64(metric["cp-ftp.results.metrics.download-size"]));
        Hosting.AssertPhases(metric, "cp-ftp.results.metrics.timeframe.connection", "cp-ftp.results.metrics.timeframe.files-size",
            "cp-ftp.results.metrics.timeframe.download", "cp-ftp.results.metrics.timeframe.delete");
        if (upload)
        {
            Assert.Equal(4096L, Convert.ToInt64(metric["cp-ftp.results.metrics.upload-size"]));
            Hosting.AssertPhases(metric, "cp-ftp.results.metrics.timeframe.upload");
        }
    }

    [Fact]
    public void Ftp_UploadSizeDownloadDelete()
    {
        using var ftpd = StartVsftpd();
        AssertFullRun(Run($"cp-ftp://127.0.0.1:{ftpd.Port}/mivoria-ftp.bin", Peer.Password));
    }

    /// <summary>
    /// No upload here: FluentFTP 33 closes a TLS data connection without close_notify, which vsftpd on
    /// OpenSSL 3 rejects (426); the file is put in place by the test instead.
    /// </summary>
    [Fact]
    public void Ftps_Explicit_RecordsSslTime()
    {
        using var ftpd = StartVsftpd();
        var file = $"/home/{Peer.User}/mivoria-ftps.bin";
        // 4096 zero bytes stand in for the upload that is skipped, matching the size asserts.
        // chown lets the test user delete the file in the delete phase.
        File.WriteAllBytes(file, new byte[4096]);
        Peer.Run("/usr/bin/chown", $"{Peer.User} {file}");
        var metric = Run($"cp-ftps://127.0.0.1:{ftpd.Port}/mivoria-ftps.bin", Peer.Password, upload: false);
        AssertFullRun(metric, upload: false);
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.ssl");
    }

    [Fact]
    public void Sftp_UploadSizeDownloadDelete()
    {
        using var sshd = SshTests.StartSshd();
        // SFTP paths are absolute, so the file goes into the test user's home folder.
        AssertFullRun(Run($"cp-sftp://127.0.0.1:{sshd.Port}/home/{Peer.User}/mivoria-sftp.bin", Peer.Password));
    }

    [Fact]
    public void Ftp_WrongPassword_IsAuthenticationFailure()
    {
        using var ftpd = StartVsftpd();
        var metric = Run($"cp-ftp://127.0.0.1:{ftpd.Port}/mivoria-ftp.bin", "not-the-password");
        Assert.Equal("cp-ftp.results.error.command-failure-authentication", metric["common.results.waterfall.error-code"]);
        // A failed login stops the run before any upload.
        Assert.False(metric.ContainsKey("cp-ftp.results.metrics.timeframe.upload"));
    }
}
