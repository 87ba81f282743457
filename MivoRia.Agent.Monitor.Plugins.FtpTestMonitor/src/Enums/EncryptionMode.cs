/*
 * Lists the encryption choices passed when creating a secure FTP client.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Enums
{
    internal enum EncryptionMode
    {
        None,
        Implicit,
        Explicit
    }
}
