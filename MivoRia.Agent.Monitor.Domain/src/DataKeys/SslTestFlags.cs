/*
 * Defines one flag key, built from two private prefixes as
 * "cp-ssl.test.flags.certificate-revocation.disabled", nested the same way as the error groups.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SslTestFlags
    {
        private const string Prefix =
            "cp-ssl.test.flags.";
        private const string CertificateRevocation =
            Prefix + "certificate-revocation.";

        public const string CertificateRevocationDisabled =
            CertificateRevocation + "disabled";
    }
}
