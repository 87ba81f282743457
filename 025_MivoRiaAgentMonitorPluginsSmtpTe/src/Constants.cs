/*
 * Holds the SMTP test monitor's display name and its URI scheme identifiers: two "cp-" prefixed
 * ones and the plain smtp and smtps schemes.
 */
namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal static class Constants
    {
        public const string MonitorName = "Mivoria Simple Mail Transfer Protocol (SMTP) Test Monitor";

        public const string MonitorSmtpSchemeId = "cp-smtp";

        public const string MonitorSmtpsSchemeId = "cp-smtps";

        public const string SmtpSchemeId = "smtp";

        public const string SmtpSecureSchemeId = "smtps";
    }
}
