using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins2.Tests;

/// <summary>SSH plug-in (cp-ssh) against openssh-server on a high port: connect, key exchange, password login, command.</summary>
public class SshTests
{
    internal static Peer StartSshd()
    {
        Peer.EnsureTestUser();
        // sshd refuses to start without its privilege-separation directory /run/sshd.
        Directory.CreateDirectory("/run/sshd");
        var dir = Peer.NewDir();
        var port = Peer.FreePort();
        // A fresh ed25519 host key in the temporary folder, so the server uses no system keys.
        Peer.Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"\" -f {dir}/host_key");
        // UsePAM off with password authentication on lets sshd check the password itself.
        // Keyboard-interactive is off, so login must use the password method, and AllowUsers
        // admits only the test user.
        File.WriteAllText(Path.Combine(dir, "sshd_config"), $"""
            Port {port}
            ListenAddress 127.0.0.1
            HostKey {dir}/host_key
            PidFile {dir}/sshd.pid
            UsePAM no
            PasswordAuthentication yes
            KbdInteractiveAuthentication no
            AllowUsers {Peer.User}
            Subsystem sftp internal-sftp
            """);
        // -D keeps sshd in the foreground and -e sends its log to standard error.
        return Peer.Start(dir, port, "/usr/sbin/sshd", $"-D -e -f {dir}/sshd_config");
    }

    /// <summary>
    /// The remote shell expands $((6*7)) to 42, so the expected output is "mivoria-42". This proves
    /// a shell ran the command rather than just echoing it back.
    /// </summary>
    private static Dictionary<string, object> Caps(string password) => new()
    {
        ["common.test.max-step-time"] = new Seconds(20),
        ["common.test.auth-username"] = new TestUserName(Peer.User),
        ["common.test.auth-password"] = new TestPassword(password),
        ["common.test.send-data-bytes"] = Encoding.UTF8.GetBytes("echo mivoria-$((6*7))"),
    };

    [Fact]
    public void Login_RunsCommand_WithPhaseTimings()
    {
        using var sshd = StartSshd();
        var metric = Hosting.Metric(Hosting.Run("SshTestMonitor", $"cp-ssh://127.0.0.1:{sshd.Port}", Caps(Peer.Password)));

        Assert.False(metric.ContainsKey("common.results.waterfall.error-code"), metric.GetValueOrDefault("common.results.waterfall.error-code") as string);
        // The expected text has no trailing newline, although echo prints one.
        Assert.Equal("mivoria-42", metric["cp-ssh.results.metrics.command-execution-result-text"]);
        Assert.Equal(0, metric["cp-ssh.results.metrics.command-execution-return-code"]);
        Assert.NotEmpty((byte[])metric["cp-ssh.results.metrics.host-fingerprint"]);
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.connect", "cp-ssh.results.metrics.key-exchange-time",
            "cp-ssh.results.metrics.authentication-time", "cp-ssh.results.metrics.command-execution-time");
    }

    [Fact]
    public void WrongPassword_IsAuthenticationFailure()
    {
        using var sshd = StartSshd();
        var metric = Hosting.Metric(Hosting.Run("SshTestMonitor", $"cp-ssh://127.0.0.1:{sshd.Port}", Caps("not-the-password")));

        Assert.Equal("cp-ssh.results.error.authentication-failed", metric["common.results.waterfall.error-code"]);
        // Authentication failed, so no command ran and no command time is reported.
        Assert.False(metric.ContainsKey("cp-ssh.results.metrics.command-execution-time"));
    }
}
