using Xunit;

namespace HawkNode.Tests;

// FtpUtility (MivoRia.Hawk.Synthetic.Library) run through snsvctest against a local vsftpd.
public partial class SnsvctestTests
{
    /// <summary>Starts vsftpd for anonymous users on the given address; pub/file.txt may be deleted.</summary>
    static Peer StartVsftpd(int port, bool ipv6, out string pub)
    {
        int pasv = FreePort();
        var root = TempDir("ftproot");
        pub = Path.Combine(root, "pub");
        Directory.CreateDirectory(pub);
        File.SetUnixFileMode(pub, (UnixFileMode)0b111_111_111);   // 777: the anonymous user deletes here
        File.WriteAllText(Path.Combine(pub, "file.txt"), "hello ftp\n");
        Directory.CreateDirectory("/var/run/vsftpd/empty");
        File.WriteAllText(root + ".conf", string.Join("\n", ipv6 ? "listen=NO" : "listen=YES", ipv6 ? "listen_ipv6=YES" : "listen_ipv6=NO",
            ipv6 ? "listen_address6=::1" : "listen_address=127.0.0.1", $"listen_port={port}", "background=NO", "anonymous_enable=YES", $"anon_root={root}",
            "no_anon_password=YES", "local_enable=NO", "write_enable=YES", "anon_other_write_enable=YES", "secure_chroot_dir=/var/run/vsftpd/empty",
            "seccomp_sandbox=NO", "connect_from_port_20=NO", $"pasv_min_port={pasv}", $"pasv_max_port={pasv}") + "\n");
        return new Peer(port, "/usr/sbin/vsftpd", root + ".conf", udp: ipv6);   // the readiness probe dials 127.0.0.1, so ::1 only waits
    }

    [Fact]
    public void Ftp_test_gets_the_size_of_a_file_and_then_deletes_it()
    {
        int port = FreePort();
        using var vsftpd = StartVsftpd(port, false, out var pub);

        // ftp_flags 39: anonymous, passive, get the file size, delete (no download between them)
        var (code, output) = Run($"-url=ftp://127.0.0.1:{port}/pub/file.txt", "-monitor=16", "-ftp_flags=39");

        Assert.True(code == 0, output);
        Assert.Matches($@"<< FTP >>\r?\nname=""ftp://127\.0\.0\.1:{port}/pub/file\.txt"", get=\S+ \(size=10\), delete=", output);
        Assert.False(File.Exists(Path.Combine(pub, "file.txt")), output);
    }

    [Fact]
    public void Ftp_test_of_an_ipv6_address_downloads_the_file()
    {
        int port = FreePort();
        using var vsftpd = StartVsftpd(port, true, out _);

        // ftp_flags 11: anonymous, passive, download
        var (code, output) = Run($"-url=ftp://[::1]:{port}/pub/file.txt", "-monitor=16", "-ftp_flags=11");

        Assert.True(code == 0, output);
        Assert.Matches(@"<< FTP >>\r?\nname=""[^""]+"", download=\S+ \(size=10\)", output);
    }
}
