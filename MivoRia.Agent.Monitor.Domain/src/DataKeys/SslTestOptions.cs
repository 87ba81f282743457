/*
 * Defines SSL test option keys under the internal "cp-ssl.test." prefix: a revocation mode and the
 * expected thumbprints for the certificate and for its public key.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SslTestOptions
    {
        internal const string Prefix = "cp-ssl.test.";

        private const string CertificateRevocation =
            Prefix + ".certificate-revocation.";

        public const string CertificateRevocationMode =
            CertificateRevocation + "mode";

        public const string CertificateThumbprint =
            Prefix + "certificate-thumbprint";

        public const string PublicKeyThumbprint =
            Prefix + "public-key-thumbprint";
    }
}
