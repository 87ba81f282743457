/*
 * Defines keys for SSL test results: three for expected and observed pins directly under
 * "cp-ssl.results.", and the rest under an internal "certificate." group with one key per
 * attribute named by the suffix. Endings such as ".hex-encoded", ".epoch-seconds", ".boolean",
 * ".number" and ".list-string" are part of each key string.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SslTestResults
    {
        internal const string Prefix =
            "cp-ssl.results.";

        public const string ExpectedPublicKey =
            Prefix + "public-key-expected.hex-encoded";

        public const string ExpectedThumbprint =
            Prefix + "thumbprint-expected.hex-encoded";

        /// <summary>
        /// Shares its member name with SslTestOptions.PublicKeyThumbprint but not its value: this
        /// is "cp-ssl.results.public-key-thumbprint.hex-encoded", that one
        /// "cp-ssl.test.public-key-thumbprint".
        /// </summary>
        public const string PublicKeyThumbprint =
            Prefix + "public-key-thumbprint.hex-encoded";

        /// <summary>
        /// Internal, so other code in this assembly can add certificate keys; e.g. Issuer expands
        /// to "cp-ssl.results.certificate.issuer".
        /// </summary>
        internal const string ResultsCertificate =
            Prefix + "certificate.";

        public const string AuthorityInformationAccess =
            ResultsCertificate + "authority-information-access";

        public const string AuthorityKeyIdentifier =
            ResultsCertificate + "authority-key-identifier";

        public const string BasicConstraints =
            ResultsCertificate + "basic-constraints";

        public const string CertificatePolicies =
            ResultsCertificate + "certificate-policies";

        /// <summary>
        /// The ".list-string" ending is kept in the key:
        /// "cp-ssl.results.certificate.certification-path.list-string".
        /// </summary>
        public const string CertificationPath =
            ResultsCertificate + "certification-path.list-string";

        public const string CrlDistributionPoints =
            ResultsCertificate + "crl-distribution-points";

        public const string EnhancedKeyUsage =
            ResultsCertificate + "enhanced-key-usage";

        public const string IsCertificateValid =
            ResultsCertificate + "is-certificate-valid.boolean";

        public const string Issuer =
            ResultsCertificate + "issuer";

        public const string KeyUsage =
            ResultsCertificate + "key-usage";

        public const string PublicKey =
            ResultsCertificate + "public-key.hex-encoded";

        public const string PublicKeyAlgorithm =
            ResultsCertificate + "public-key-algorithm";

        public const string PublicKeyParameters =
            ResultsCertificate + "public-key-parameters.hex-encoded";

        public const string SerialNumber =
            ResultsCertificate + "serial-number.hex-encoded";

        public const string Signature =
            ResultsCertificate + "signature";

        public const string SignatureAlgorithm =
            ResultsCertificate + "signature-algorithm";

        public const string SignedCertificateTimestamps =
            ResultsCertificate + "signed-certificate-timestamps";

        public const string Subject =
            ResultsCertificate + "subject";

        public const string SubjectAlternativeName =
            ResultsCertificate + "subject-alternative-name";

        public const string SubjectKeyIdentifier =
            ResultsCertificate + "subject-key-identifier";

        /// <summary>
        /// Differs from PublicKeyThumbprint above by group: this one is
        /// "cp-ssl.results.certificate.thumbprint.hex-encoded".
        /// </summary>
        public const string Thumbprint =
            ResultsCertificate + "thumbprint.hex-encoded";

        /// <summary>
        /// Both validity keys carry ".epoch-seconds", e.g.
        /// "cp-ssl.results.certificate.valid-to.epoch-seconds" for ValidTo.
        /// </summary>
        public const string ValidFrom =
            ResultsCertificate + "valid-from.epoch-seconds";

        public const string ValidTo =
            ResultsCertificate + "valid-to.epoch-seconds";

        public const string VersionNumber =
            ResultsCertificate + "version.number";
    }
}
