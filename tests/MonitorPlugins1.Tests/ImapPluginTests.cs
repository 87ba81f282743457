using System.Text;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The IMAP plug-in (MivoRia.Agent.Monitor.Plugins.ImapTestMonitor + 094, MailKit with the timed connect of
/// stubs/MailKit.Fork) against dovecot-imapd on 127.0.0.1: login, personal namespace and its folders, search and fetch.
/// Needs the Debian package dovecot-imapd and root (dovecot switches to the mail user).
/// </summary>
public class ImapPluginTests
{
    /// <summary>
    /// Braces are doubled for string.Format: {0} is the temp folder and {1} the IMAP port. ssl = no
    /// together with disable_plaintext_auth = no lets the plain login run over an unencrypted
    /// connection.
    /// </summary>
    private const string Config = """
        base_dir = {0}/run
        state_dir = {0}/run
        log_path = {0}/dovecot.log
        protocols = imap
        listen = 127.0.0.1
        ssl = no
        disable_plaintext_auth = no
        first_valid_uid = 1
        mail_location = maildir:{0}/mail/%u
        passdb {{
          driver = passwd-file
          args = scheme=PLAIN username_format=%u {0}/users
        }}
        userdb {{
          driver = static
          args = uid=mail gid=mail home={0}/mail/%u
        }}
        service imap-login {{
          inet_listener imap {{
            port = {1}
          }}
          inet_listener imaps {{
            port = 0
          }}
        }}
        namespace inbox {{
          inbox = yes
        }}
        """;

    [Fact]
    public void LoginSearchAndFetch_AreTimed()
    {
        using var peer = StartPeer(out var port);
        using var director = PluginHost.Director("ImapTestMonitor");

        // The users file holds probe/secret, so "secret" logs in and any other password fails.
        var results = director.TemporaryDirectDispatchTest(new Uri($"cp-imap://127.0.0.1:{port}"), Caps("secret"));

        var data = PluginHost.Metric(results);
        // The message shows the error code when the assertion fails.
        Assert.False(data.ContainsKey("cp-imap.results.error-code"), data.GetValueOrDefault("cp-imap.results.error-code")?.ToString());
        Assert.Equal("127.0.0.1", data["common.results.host.address"].ToString());
        foreach (var phase in new[] { "common.results.metrics.timeframe.dns", "cp-imap.results.connect-time", "cp-imap.results.waiting-time",
                     "cp-imap.results.authentication-time", "cp-imap.results.search-time", "cp-imap.results.fetch-time", "cp-imap.results.log-out-time" })
            Assert.False(((TimeFrame)data[phase]).IsInvalid, phase);
    }

    [Fact]
    public void WrongPassword_GivesAuthenticationFailure()
    {
        using var peer = StartPeer(out var port);
        using var director = PluginHost.Director("ImapTestMonitor");

        var results = director.TemporaryDirectDispatchTest(new Uri($"cp-imap://127.0.0.1:{port}"), Caps("wrong"));

        var data = PluginHost.Metric(results);
        Assert.Equal("cp-imap.results.error.authentication-failure", data["cp-imap.results.error-code"]);
        // After a failed login, the search step is never timed.
        Assert.False(data.ContainsKey("cp-imap.results.search-time"));
    }

    private static Peer StartPeer(out int port)
    {
        var dir = PluginHost.TempDir();
        port = PluginHost.FreePort();
        Directory.CreateDirectory(Path.Combine(dir, "mail"));
        // The passwd-file line is user:{PLAIN}password, matching scheme=PLAIN in the config.
        File.WriteAllText(Path.Combine(dir, "users"), "probe:{PLAIN}secret\n");
        File.WriteAllText(Path.Combine(dir, "dovecot.conf"), string.Format(Config, dir, port));
        // Dovecot runs as the mail user, so the temp folder must be traversable by others and the
        // mail folder owned by mail.
        PluginHost.Run("chmod", $"755 {dir}");
        PluginHost.Run("chown", $"mail:mail {dir}/mail");
        var peer = new Peer("/usr/sbin/dovecot", $"-F -c {dir}/dovecot.conf", port);

        // The mailbox holds one message the monitor's search can find.
        using var client = new ImapClient();
        // No TLS on the connection, matching ssl = no in the config.
        client.Connect("127.0.0.1", port, SecureSocketOptions.None);
        client.Authenticate("probe", "secret");
        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse("sender@example.test"));
        message.To.Add(MailboxAddress.Parse("probe@example.test"));
        message.Subject = "imap-probe";
        message.Body = new TextPart("plain") { Text = "hello from the IMAP test" };
        // The subject matches the "search: imap-probe" text that the monitor sends.
        client.Inbox.Append(new MailKit.AppendRequest(message));
        client.Disconnect(true);
        return peer;
    }

    private static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities Caps(string password) => PluginHost.Caps(
        ("common.test.auth-username", new TestUserName("probe")),
        ("common.test.auth-password", new TestPassword(password)),
        ("common.test.send-data-bytes", Encoding.UTF8.GetBytes("search: imap-probe")));
}
