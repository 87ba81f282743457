/*
 * Defines string keys for certificate-verification failures, each built at compile time by joining
 * one shared private prefix with a fixed kebab-case suffix, so every key reads
 * "results.error.openssl." followed by that suffix. Because the fields are public const, C# copies
 * their values into any assembly that reads them, so an edited suffix only reaches those callers
 * once they are rebuilt.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class OpenSslErrors
    {
        /// <summary>
        /// Unlike the error prefixes of the cp- test classes in this namespace, this one has no
        /// test segment; for example AkidSkidMismatch resolves to
        /// "results.error.openssl.akid-skid-mismatch".
        /// </summary>
        private const string Prefix = "results.error.openssl.";

        public const string AkidIssuerSerialMismatch =
            Prefix + "akid-issuer-serial-mismatch";

        public const string AkidSkidMismatch =
            Prefix + "akid-skid-mismatch";

        public const string ApplicationVerification =
            Prefix + "application-verification";

        public const string CertificateChainContainsPathLoop =
            Prefix + "certificate-chain-contains-path-loop";

        public const string CertificateChainTooLong =
            Prefix + "certificate-chain-too-long";

        public const string CertificateExpired =
            Prefix + "certificate-expired";

        public const string CertificateNotYetValid =
            Prefix + "certificate-not-yet-valid";

        public const string CertificateRejected =
            Prefix + "certificate-rejected";

        public const string CertificateRevoked =
            Prefix + "certificate-revoked";

        public const string CertificateSignatureFailure =
            Prefix + "certificate-signature-failure";

        public const string CertificateUntrusted =
            Prefix + "certificate-untrusted";

        public const string CrlExpired =
            Prefix + "crl-expired";

        public const string CrlNotYetValid =
            Prefix + "crl-not-yet-valid";

        public const string CrlSignatureFailure =
            Prefix + "crl-signature-failure";

        public const string DepthZeroSelfSignedCertificate =
            Prefix + "depth-zero-self-signed-certificate";

        /// <summary>
        /// The member name and the key differ here: the value spells out
        /// "name-constraint-violation-in-excluded-subtree", so a search for the stored key must use
        /// that suffix rather than the field name.
        /// </summary>
        public const string ErrorConstraintExcludedViolation =
            Prefix + "name-constraint-violation-in-excluded-subtree";

        /// <summary>
        /// Paired with the excluded-subtree key above; only the next-to-last word differs, giving
        /// "...-in-permitted-subtree".
        /// </summary>
        public const string ErrorConstraintPermittedViolation =
            Prefix + "name-constraint-violation-in-permitted-subtree";

        /// <summary>
        /// The four "error-in-...-field" keys form a set: two for certificate fields and two for
        /// CRL update fields, told apart only by their middle words.
        /// </summary>
        public const string ErrorInCertificateNotAfterField =
            Prefix + "error-in-certificate-not-after-field";

        public const string ErrorInCertificateNotBeforeField =
            Prefix + "error-in-certificate-not-before-field";

        public const string ErrorInCrlLastUpdateField =
            Prefix + "error-in-crl-last-update-field";

        public const string ErrorInCrlNextUpdateField =
            Prefix + "error-in-crl-next-update-field";

        /// <summary>
        /// The suffix writes "hostname" as one word, so the full key is
        /// "results.error.openssl.hostname-mismatch", not "host-name-mismatch".
        /// </summary>
        public const string HostNameMismatch =
            Prefix + "hostname-mismatch";

        public const string InvalidCA =
            Prefix + "invalid-ca";

        public const string InvalidNonCA =
            Prefix + "invalid-non-ca";

        public const string InvalidPurpose =
            Prefix + "invalid-purpose";

        public const string KeyUsageNoCertSign =
            Prefix + "key-usage-no-cert-sign";

        public const string KeyUsageNoCrlSign =
            Prefix + "key-usage-no-crl-sign";

        public const string KeyUsageNoDigitalSignature =
            Prefix + "key-usage-no-digital-signature";

        public const string OutOfMemory =
            Prefix + "out-of-memory";

        public const string PathLengthExceeded =
            Prefix + "path-length-exceeded";

        public const string ProxyCertificatesNotAllowed =
            Prefix + "proxy-certificates-not-allowed";

        public const string ProxyPathLengthExceeded =
            Prefix + "proxy-path-length-exceeded";

        public const string SelfSignedCertificateInChain =
            Prefix + "self-signed-certificate-in-chain";

        public const string SubjectIssuerMismatch =
            Prefix + "subject-issuer-mismatch";

        public const string UnableToDecodeIssuerPublicKey =
            Prefix + "unable-to-decode-issuer-public-key";

        public const string UnableToDecryptCertificateSignature =
            Prefix + "unable-to-decrypt-certificate-signature";

        public const string UnableToDecryptCrlSignature =
            Prefix + "unable-to-decrypt-crl-signature";

        public const string UnableToGetCrl =
            Prefix + "unable-to-get-crl";

        public const string UnableToGetCrlIssuer =
            Prefix + "unable-to-get-crl-issuer";

        /// <summary>
        /// This key and the next differ only by the trailing "-locally", so a prefix match on this
        /// value also matches "unable-to-get-issuer-certificate-locally".
        /// </summary>
        public const string UnableToGetIssuerCertificate =
            Prefix + "unable-to-get-issuer-certificate";

        public const string UnableToGetIssuerCertificateLocally =
            Prefix + "unable-to-get-issuer-certificate-locally";

        public const string UnableToVerifyLeafSignature =
            Prefix + "unable-to-verify-leaf-signature";

        public const string UnhandledCriticalCrlExtension =
            Prefix + "unhandled-critical-crl-extension";

        public const string UnhandledCriticalExtension =
            Prefix + "unhandled-critical-extension";
    }
}
