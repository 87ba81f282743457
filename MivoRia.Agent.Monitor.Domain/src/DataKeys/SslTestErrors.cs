/*
 * Defines SSL test error keys as a small tree: a root "cp-ssl.results.error." with private group
 * prefixes for trust lists, revocation lists, revocation checks, chains and single certificates,
 * plus a name-constraint group nested inside the certificate group. Public keys join a group
 * prefix with a suffix, and a few sit straight under the root.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SslTestErrors
    {
        private const string Prefix = "cp-ssl.results.error.";
        /// <summary>
        /// Each group prefix ends in a dot so a suffix can be appended directly, e.g.
        /// ErrorCertificateTrustListInvalidUsage =
        /// "cp-ssl.results.error.certificate-trust-list.invalid-usage".
        /// </summary>
        private const string CertificateTrustList =
            Prefix + "certificate-trust-list.";

        private const string CertificateRevocationList =
            Prefix + "certificate-revocation-list.";

        private const string CertificateRevocation =
            Prefix + "certificate-revocation.";

        private const string CertificateChain =
            Prefix + "certificate-chain.";

        private const string Certificate =
            Prefix + "certificate.";

        /// <summary>
        /// Nested one level below the certificate group: ErrorNameConstraintExcluded becomes
        /// "cp-ssl.results.error.certificate.name-constraint.excluded", so a scan of the
        /// "certificate." group also returns the name-constraint keys.
        /// </summary>
        private const string NameConstraint =
            Prefix + "certificate.name-constraint.";

        public const string ErrorCertificateChainCyclic =
            CertificateChain + "cyclic-error";

        public const string ErrorCertificateChainPartial =
            CertificateChain + "partial";

        public const string ErrorCertificateChainUntrustedRoot =
            CertificateChain + "untrusted-root-certificate";

        public const string ErrorCertificateChainWeakSignatureAlgorithm =
            CertificateChain + "weak-signature-algorithm";

        public const string ErrorCertificateInvalidBasicConstraints =
            Certificate + "invalid-basic-constraints";

        /// <summary>
        /// The value reverses the field name's word order: the key ends "common-name-invalid", not
        /// "invalid-common-name".
        /// </summary>
        public const string ErrorCertificateInvalidCommonName =
            Certificate + "common-name-invalid";

        public const string ErrorCertificateInvalidExtension =
            Certificate + "invalid-extension";

        public const string ErrorCertificateInvalidNameConstraints =
            Certificate + "invalid-name-constraints";

        public const string ErrorCertificateInvalidPolicyConstraints =
            Certificate + "invalid-policy-constraints";

        public const string ErrorCertificateInvalidTime =
            Certificate + "invalid-time";

        public const string ErrorCertificateIsRevoked =
            Certificate + "is-revoked";

        public const string ErrorCertificateNoPolicyExtension =
            Certificate + "no-policy-extension";

        public const string ErrorCertificateNotFound =
            Certificate + "not-found";

        /// <summary>
        /// The revocation-check keys use "certificate-revocation.", while
        /// ErrorCertificateRevocationListOffline uses the separate "certificate-revocation-list."
        /// group, although its field name starts the same way.
        /// </summary>
        public const string ErrorCertificateRevocationInvalidDistributionPointResponse =
            CertificateRevocation + "invalid-distribution-point-response";

        public const string ErrorCertificateRevocationInvalidOrMissingDistributionPoint =
            CertificateRevocation + "invalid-or-missing-distribution-point";

        public const string ErrorCertificateRevocationListOffline =
            CertificateRevocationList + "offline";

        public const string ErrorCertificateRevocationStatusUnknown =
            CertificateRevocation + "status-unknown";

        /// <summary>
        /// The suffix ends "-by-server", giving
        /// "...certificate-revocation.validation-request-rejected-by-server".
        /// </summary>
        public const string ErrorCertificateRevocationValidationRequestRejected =
            CertificateRevocation + "validation-request-rejected-by-server";

        public const string ErrorCertificateSignatureInvalid =
            Certificate + "signature-is-invalid";

        public const string ErrorCertificateSubjectAlternativeNameMissing =
            Certificate + "subject-alternative-name-missing";

        public const string ErrorCertificateTrustListInvalidSignature =
            CertificateTrustList + "invalid-signature";

        public const string ErrorCertificateTrustListInvalidTimeValue =
            CertificateTrustList + "invalid-time-value";

        public const string ErrorCertificateTrustListInvalidUsage =
            CertificateTrustList + "invalid-usage";

        public const string ErrorCertificateValidityPeriodNotNested =
            Certificate + "validity-period-not-nested";

        public const string ErrorCertificateInvalidKeyUsage =
            Certificate + "invalid-key-usage";

        public const string ErrorNameConstraintExcluded =
            NameConstraint + "excluded";

        public const string ErrorNameConstraintImpermissible =
            NameConstraint + "impermissible";

        public const string ErrorNameConstraintUndefined =
            NameConstraint + "undefined";

        public const string ErrorNameConstraintUnsupported =
            NameConstraint + "unsupported";

        /// <summary>
        /// This key and those below it attach straight to the root prefix rather than to a group,
        /// e.g. "cp-ssl.results.error.no-common-algorithm".
        /// </summary>
        public const string ErrorNoCommonAlgorithm =
            Prefix + "no-common-algorithm";

        /// <summary>
        /// The three pinning keys cover a missing certificate, a missing public key, or both; they
        /// spell "publickey" with no dash inside it, as in "pinned-publickey-not-found".
        /// </summary>
        public const string ErrorPinnedCertificateAndPublicKeyNotFound =
            Prefix + "pinned-certificate-and-pinned-publickey-not-found";

        public const string ErrorPinnedCertificateNotFound =
            Prefix + "pinned-certificate-not-found";

        public const string ErrorPinnedPublicKeyNotFound =
            Prefix + "pinned-publickey-not-found";

        public const string ErrorSslHandshakeFailure =
            Prefix + "ssl-handshake-failure";

        public const string ErrorUnknownHostPlatform =
            Prefix + "unknown-host-platform";
    }
}
