/*
 * Each test starts a Python SMTP server with StartPeer, runs one direct dispatch of the SMTP
 * plug-in against it through PluginHost.Director, and then checks the single step's metrics or
 * error code. StartPeer writes the chosen script into a fresh temp dir, picks a port, and returns
 * once Peer sees the port accept connections. Caps supplies the login, relaxed certificate checks
 * and the message bytes. Whether mail was delivered is judged by received.eml in the peer's dir,
 * which both servers write only after DATA completes. Because the using blocks are nested, the
 * director is disposed before the server is stopped.
 */
using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The SMTP plug-in (MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor) against python3-aiosmtpd on 127.0.0.1: EHLO,
/// STARTTLS, AUTH PLAIN, MAIL/RCPT/DATA, QUIT. Needs the Debian packages python3-aiosmtpd and openssl.
/// Also against a small scripted SMTP server (python3 only): one that sends its EHLO reply in two
/// writes, and one that rejects the first of two recipients.
/// </summary>
public class SmtpPluginTests
{
    // aiosmtpd with a self-signed certificate and one account; it stores each message it accepts.
    // Like postfix it sends a multi-line EHLO reply in one write.
    private const string PeerScript = """
        import asyncio, ssl, sys
        from aiosmtpd.controller import Controller
        from aiosmtpd.smtp import SMTP, AuthResult
        port, workdir = int(sys.argv[1]), sys.argv[2]
        class OneWriteSMTP(SMTP):
            async def push(self, status):
                if status.startswith('250-'):
                    self._pending = getattr(self, '_pending', '') + status + '\r\n'
                    return
                pending, self._pending = getattr(self, '_pending', ''), ''
                await super().push(pending + status)
        class Store:
            async def handle_DATA(self, server, session, envelope):
                with open(workdir + '/received.eml', 'wb') as f:
                    f.write(envelope.content)
                return '250 OK stored'
        def auth(server, session, envelope, mechanism, data):
            return AuthResult(success=(data.login, data.password) == (b'probe', b'secret'), handled=False)
        class TlsController(Controller):
            def factory(self):
                context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
                context.load_cert_chain(workdir + '/cert.pem', workdir + '/key.pem')
                return OneWriteSMTP(self.handler, tls_context=context, authenticator=auth, hostname='localhost')
        controller = TlsController(Store(), hostname='127.0.0.1', port=port)
        controller.start()
        asyncio.get_event_loop().run_until_complete(asyncio.sleep(3600))
        """;

    // Serves one conversation. "split" sends the first EHLO line, waits, then the rest of the reply;
    // a recipient containing "reject" gets 550. An accepted message is stored in received.eml.
    private const string ScriptedPeerScript = """
        import socket, sys, time
        port, workdir, mode = int(sys.argv[1]), sys.argv[2], sys.argv[3]
        server = socket.socket()
        server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        server.bind(('127.0.0.1', port))
        server.listen(5)
        while True:
            conn, _ = server.accept()
            reader = conn.makefile('rb')
            conn.sendall(b'220 localhost ESMTP\r\n')
            for line in reader:
                command = line.decode().strip().upper()
                if command.startswith('EHLO') or command.startswith('HELO'):
                    if mode == 'split':
                        conn.sendall(b'250-localhost\r\n')
                        time.sleep(0.5)
                    conn.sendall(b'250-AUTH PLAIN\r\n250 HELP\r\n')
                elif command.startswith('AUTH PLAIN'):
                    conn.sendall(b'235 2.7.0 Authentication successful\r\n')
                elif command.startswith('MAIL FROM'):
                    conn.sendall(b'250 OK\r\n')
                elif command.startswith('RCPT TO'):
                    conn.sendall(b'550 5.1.1 no such user\r\n' if 'REJECT' in command else b'250 OK\r\n')
                elif command == 'DATA':
                    conn.sendall(b'354 go ahead\r\n')
                    body = b''
                    for data in reader:
                        if data == b'.\r\n':
                            break
                        body += data
                    with open(workdir + '/received.eml', 'wb') as f:
                        f.write(body)
                    conn.sendall(b'250 OK stored\r\n')
                elif command == 'QUIT':
                    conn.sendall(b'221 bye\r\n')
                    break
            conn.close()
        """;

    /// <summary>
    /// This is the default message for Caps; its Subject line is what the delivery check looks for
    /// in received.eml.
    /// </summary>
    private const string Message = "From: monitor@example.test\r\nTo: probe@example.test\r\nSubject: smtp-probe\r\n\r\nhello from the SMTP monitor\r\n";

    [Fact]
    public void StartTlsAuthAndMail_AreTimedAndDelivered()
    {
        // With the defaults this runs the aiosmtpd script with a freshly generated self-signed
        // certificate.
        var (dir, port) = StartPeer(out var peer);
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            // The aiosmtpd server offers STARTTLS with a self-signed certificate, and Caps sets
            // ignore-ssl-errors and turns off revocation checking for that handshake.
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtps://127.0.0.1:{port}"), Caps("secret"));

            // Metric calls Single three times (one monitor, one step, one metric), so any other
            // shape throws here instead of asserting.
            var data = PluginHost.Metric(results);
            // The error code, if present, becomes the assertion message, so a failure shows what
            // the plug-in reported.
            Assert.False(data.ContainsKey("common.results.waterfall.error-code"), data.GetValueOrDefault("common.results.waterfall.error-code")?.ToString());
            // Every timed phase (greeting, EHLO, AUTH, TLS handshake and send) must carry a valid
            // time frame.
            foreach (var phase in new[] { "cp-smtp.results.mail-greeting-time", "cp-smtp.results.mail-helo-time", "cp-smtp.results.mail-auth-time",
                         "common.results.metrics.timeframe.ssl", "common.results.metrics.timeframe.send" })
                Assert.False(((TimeFrame)data[phase]).IsInvalid, phase);
            // "250 OK stored" is the reply the server's Store handler sends only after it has
            // written received.eml.
            Assert.Contains("250 OK stored", (string)data["cp-smtp.results.server-data"]);
            Assert.Contains("Subject: smtp-probe", File.ReadAllText(Path.Combine(dir, "received.eml")));
        }
    }

    [Fact]
    public void WrongPassword_GivesAuthenticationFailure_AndSendsNoMail()
    {
        // The server's auth callback accepts only the pair probe/secret, so the password "wrong"
        // fails AUTH PLAIN.
        var (dir, port) = StartPeer(out var peer);
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtps://127.0.0.1:{port}"), Caps("wrong"));

            // A failed command is reported in the step's OtherData under
            // common.results.error-code, not in the metric data.
            Assert.Equal("cp-smtp.results.error.command-failure-authentication", PluginHost.Step(results).OtherData["common.results.error-code"]);
            // No file means the plug-in stopped before DATA.
            Assert.False(File.Exists(Path.Combine(dir, "received.eml")));
        }
    }

    [Fact]
    public void EhloReplyInTwoWrites_IsReadWhole_SoAuthAndMailSucceed()
    {
        // A distinct Subject keeps this delivery apart from the default message's.
        const string message = "From: monitor@example.test\r\nTo: probe@example.test\r\nSubject: split-ehlo\r\n\r\nhello\r\n";
        // In "split" mode the server sends the first EHLO line, sleeps 0.5 s, and then sends the
        // rest, so the plug-in must keep reading until the final "250 " line.
        var (dir, port) = StartPeer(out var peer, ScriptedPeerScript, "split");
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            // The scripted server has no TLS, so plain cp-smtp is used; it answers any AUTH PLAIN
            // with 235.
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtp://127.0.0.1:{port}"), Caps("secret", message));

            var data = PluginHost.Metric(results);
            Assert.False(data.ContainsKey("common.results.waterfall.error-code"), data.GetValueOrDefault("common.results.waterfall.error-code")?.ToString());
            Assert.Contains("Subject: split-ehlo", File.ReadAllText(Path.Combine(dir, "received.eml")));
        }
    }

    [Fact]
    public void FirstRecipientRejected_FailsTheStep_EvenWhenALaterOneIsAccepted()
    {
        // The server upper-cases each command and answers 550 to any RCPT TO containing REJECT, so
        // the To recipient is refused and the Cc recipient would get 250 OK.
        const string message = "From: monitor@example.test\r\nTo: reject@example.test\r\nCc: probe@example.test\r\nSubject: two-recipients\r\n\r\nhello\r\n";
        // "whole" is any mode other than "split": the EHLO reply goes out in one write.
        var (dir, port) = StartPeer(out var peer, ScriptedPeerScript, "whole");
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtp://127.0.0.1:{port}"), Caps("secret", message));

            // The step fails on the rejected To recipient even though the Cc recipient would be
            // accepted.
            Assert.Equal("cp-smtp.results.error.command-failure-recipients-to", PluginHost.Step(results).OtherData["common.results.error-code"]);
            // No file means the plug-in never sent DATA after the rejection.
            Assert.False(File.Exists(Path.Combine(dir, "received.eml")));
        }
    }

    [Fact]
    public void BasicAuthenticationScheme_IsTakenFromTheTest_AndTheMailIsDelivered()
    {
        const string message = "From: monitor@example.test\r\nTo: probe@example.test\r\nSubject: basic-scheme\r\n\r\nhello\r\n";
        var (dir, port) = StartPeer(out var peer, ScriptedPeerScript, "whole");
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            // Caps' entries are copied and the authentication method is appended; PluginHost.Caps
            // sets the test id and step time again and applies the copied keys over them, so only
            // the new key is added.
            var caps = PluginHost.Caps(Caps("secret", message).Capabilities.Select(c => (c.Key, c.Value))
                .Append(("test.common.authentication-method", System.Net.AuthenticationSchemes.Basic)).ToArray());
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtp://127.0.0.1:{port}"), caps);

            // Success here is judged by the step's OtherData, not by metric data.
            Assert.False(PluginHost.Step(results).OtherData.ContainsKey("common.results.error-code"), PluginHost.Step(results).OtherData.GetValueOrDefault("common.results.error-code")?.ToString());
            Assert.Contains("Subject: basic-scheme", File.ReadAllText(Path.Combine(dir, "received.eml")));
        }
    }

    /// <param name="mode">the scripted peer's mode ("split" or "whole")</param>
    private static (string Dir, int Port) StartPeer(out Peer peer, string script = PeerScript, string mode = "")
    {
        // Each peer gets its own dir, so a received.eml from one test cannot satisfy or break
        // another.
        var dir = PluginHost.TempDir();
        // Only the aiosmtpd script loads a certificate; openssl writes an unencrypted key (-nodes)
        // and a one-day self-signed certificate for CN localhost into the dir the script reads.
        if (script == PeerScript)
            PluginHost.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -days 1 -keyout {dir}/key.pem -out {dir}/cert.pem");
        File.WriteAllText(Path.Combine(dir, "peer.py"), script);
        var port = PluginHost.FreePort();
        // Passing the port makes Peer poll for up to 15 s until the server accepts; the aiosmtpd
        // script reads only the port and dir, so the empty mode is ignored.
        peer = new Peer("/usr/bin/python3", $"{dir}/peer.py {port} {dir} {mode}", port);
        return (dir, port);
    }

    /// <summary>
    /// The user name is probe, which the aiosmtpd callback requires; the scripted server accepts
    /// any credentials.
    /// </summary>
    private static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities Caps(string password, string message = Message) => PluginHost.Caps(
        ("common.test.auth-username", new TestUserName("probe")),
        ("common.test.auth-password", new TestPassword(password)),
        ("common.test.flag.ignore-ssl-errors", true),
        ("common.test.network-check-cert-revocation", false),
        ("common.test.send-data-bytes", Encoding.UTF8.GetBytes(message)));
}
