using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The SMTP plug-in (101) against a small scripted SMTP server on 127.0.0.1 (python3 only): one
/// that sends its EHLO reply in two writes, and one that rejects the first of two recipients.
/// </summary>
public class SmtpClientTests
{
    // Serves one conversation. "split" sends the first EHLO line, waits, then the rest of the reply;
    // a recipient containing "reject" gets 550. An accepted message is stored in received.eml.
    private const string PeerScript = """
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

    [Fact]
    public void EhloReplyInTwoWrites_IsReadWhole_SoAuthAndMailSucceed()
    {
        const string message = "From: monitor@example.test\r\nTo: probe@example.test\r\nSubject: split-ehlo\r\n\r\nhello\r\n";
        var (dir, port) = StartPeer("split", out var peer);
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtp://127.0.0.1:{port}"), Caps(message));

            var data = PluginHost.Metric(results);
            Assert.False(data.ContainsKey("common.results.waterfall.error-code"), data.GetValueOrDefault("common.results.waterfall.error-code")?.ToString());
            Assert.Contains("Subject: split-ehlo", File.ReadAllText(Path.Combine(dir, "received.eml")));
        }
    }

    [Fact]
    public void FirstRecipientRejected_FailsTheStep_EvenWhenALaterOneIsAccepted()
    {
        const string message = "From: monitor@example.test\r\nTo: reject@example.test\r\nCc: probe@example.test\r\nSubject: two-recipients\r\n\r\nhello\r\n";
        var (dir, port) = StartPeer("whole", out var peer);
        using (peer)
        using (var director = PluginHost.Director("SmtpTestMonitor"))
        {
            var results = director.TemporaryDirectDispatchTest(new Uri($"cp-smtp://127.0.0.1:{port}"), Caps(message));

            Assert.Equal("cp-smtp.results.error.command-failure-recipients-to", PluginHost.Step(results).OtherData["common.results.error-code"]);
            Assert.False(File.Exists(Path.Combine(dir, "received.eml")));
        }
    }

    private static (string Dir, int Port) StartPeer(string mode, out Peer peer)
    {
        var dir = PluginHost.TempDir();
        File.WriteAllText(Path.Combine(dir, "peer.py"), PeerScript);
        var port = PluginHost.FreePort();
        peer = new Peer("/usr/bin/python3", $"{dir}/peer.py {port} {dir} {mode}", port);
        return (dir, port);
    }

    private static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities Caps(string message) => PluginHost.Caps(
        ("common.test.auth-username", new TestUserName("probe")),
        ("common.test.auth-password", new TestPassword("secret")),
        ("common.test.send-data-bytes", Encoding.UTF8.GetBytes(message)));
}
