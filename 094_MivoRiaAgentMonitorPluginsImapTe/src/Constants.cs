/*
 * Holds the fixed monitor display name, the two scheme ids that pick plain or secure IMAP, the
 * matching IMAP URI schemes, and the MIME subtype used for message bodies.
 */
namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal static class Constants
    {
        public const string MonitorName = "Mivoria Internet Message Access Protocol(IMAP) Test Monitor";

        public const string MonitorNonSecureConnectionSchemeId = "cp-imap";

        public const string MonitorSecureConnectionSchemeId = "cp-imaps";

        public const string MimeMessageMediaSubtypePlainText = "plain";

        public const string ImapNonSecureConnectionScheme = "imap";

        public const string ImapSecureConnectionScheme = "imaps";
    }
}
