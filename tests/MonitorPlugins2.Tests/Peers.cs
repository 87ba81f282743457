/*
 * Peer starts one server process, drains its output, and waits until its TCP port accepts
 * connections or, for UDP, just waits a fixed time. Dispose kills the whole process tree and
 * deletes the peer's dir. NewDir and FreePort prepare that dir and port, and EnsureTestUser
 * provides the local account the servers authenticate against.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MonitorPlugins2.Tests;

/// <summary>
/// A Debian server started by a test on 127.0.0.1 with config files in its own temp dir; stopped on Dispose.
/// Needs root (the servers check system passwords or drop privileges).
/// </summary>
internal sealed class Peer : IDisposable
{
    public const string User = "mivoriatest";
    public const string Password = "Mon-Test-2718";

    private readonly Process _process;
    public string Dir { get; }
    public int Port { get; }

    /// <summary>
    /// Instances come only from Start, which also carries out the startup wait.
    /// </summary>
    private Peer(Process process, string dir, int port) { _process = process; Dir = dir; Port = port; }

    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "mp2-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick the port; the socket is closed on return, so the port is
    /// unused but not reserved. Pass SocketType.Dgram for a UDP port.
    /// </summary>
    public static int FreePort(SocketType type = SocketType.Stream)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Stream ? ProtocolType.Tcp : ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint!).Port;
    }

    /// <summary>Starts the server and waits until its TCP port accepts (udp: a short settle time).</summary>
    public static Peer Start(string dir, int port, string file, string args, bool udp = false)
    {
        var psi = new ProcessStartInfo(file, args) { RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
        var process = Process.Start(psi)!;
        // Reading both streams asynchronously keeps the child from blocking on a full output pipe.
        process.BeginErrorReadLine();
        process.BeginOutputReadLine();
        var peer = new Peer(process, dir, port);
        var deadline = DateTime.UtcNow.AddSeconds(15);
        // This loop is skipped for UDP; it ends early if the process exits, which then leads to
        // the exception below.
        while (!udp && DateTime.UtcNow < deadline && !process.HasExited)
        {
            try { using var probe = new TcpClient("127.0.0.1", port); return peer; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        // A UDP port cannot be probed by connecting, so a running process gets a fixed 1.5 s to
        // settle.
        if (udp && !process.HasExited) { Thread.Sleep(1500); return peer; }
        // On a failed start, the process is killed and its dir deleted before the exception is
        // thrown.
        peer.Dispose();
        throw new InvalidOperationException($"{file} did not start on port {port}");
    }

    public static void Run(string file, string args, string stdin = null)
    {
        var psi = new ProcessStartInfo(file, args) { RedirectStandardInput = stdin != null, UseShellExecute = false };
        using var process = Process.Start(psi)!;
        // Closing stdin lets chpasswd see the end of its input.
        if (stdin != null) { process.StandardInput.Write(stdin); process.StandardInput.Close(); }
        // The wait is capped at 30 s, and the exit code is not checked.
        process.WaitForExit(30000);
    }

    /// <summary>The local account the SSH, SFTP and FTP tests log in with (created once).</summary>
    public static void EnsureTestUser()
    {
        // The lock on the type keeps concurrent callers from running useradd twice.
        lock (typeof(Peer))
        {
            if (!File.ReadAllText("/etc/passwd").Contains(User + ":"))
                Run("/usr/sbin/useradd", $"-m -s /bin/bash {User}");
            // The password is reset on every call, even for an existing account.
            Run("/usr/sbin/chpasswd", null, $"{User}:{Password}\n");
        }
    }

    public void Dispose()
    {
        try { if (!_process.HasExited) { _process.Kill(entireProcessTree: true); _process.WaitForExit(5000); } } catch (InvalidOperationException) { }
        _process.Dispose();
        try { Directory.Delete(Dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
