/*
 * Translates textual result keys into AvailableSslErrorCode values through two static, read-only
 * lookup tables. The first table takes keys under the cp-ssl.results.error and
 * common.results.error prefixes; the second takes keys under results.error.openssl. Both tables
 * are built once, when the class's static fields are first initialized, and hold no other state,
 * so lookups need no setup or call order. Several keys share one code, so a code alone cannot be
 * traced back to a single key. No key in one table starts with a prefix used by the other, so a
 * key found in one table is not present in the other.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SslMapper
{
    /// <summary>
    /// Holds only static members, so nothing here needs an instance. Each table is a field
    /// initializer built with a Dictionary collection initializer, which calls Add for every entry.
    /// A repeated key in either list makes Add throw ArgumentException during type initialization.
    /// That surfaces as TypeInitializationException on first use of the class and leaves both
    /// tables unusable, so every new entry needs a key that is not already listed.
    /// </summary>
    internal class SslMapperConstants
    {
        #region SSL Errors Table 

        /// <summary>
        /// Lookups use the default string comparer, which is ordinal and case-sensitive, so a key
        /// must match exactly, including case. An unlisted key makes the indexer throw
        /// KeyNotFoundException, while TryGetValue returns false; a null key throws
        /// ArgumentNullException either way. The mapping is many-to-one in the common group: both
        /// common.results.error.connect-timeout and
        /// common.results.error.other.tls-handshake-timeout yield GenericTimeout, and the four
        /// host-name or DNS keys yield DnsLookupFailed. Of the remaining common keys,
        /// unknown-connect-failure and secure-authentication-failure yield UnknownError, and
        /// unknown-failure and unknown-internal-failure yield InternalError.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableSslErrorCode> SslErrorsTable =
            new Dictionary<string, AvailableSslErrorCode>
            {
                {"cp-ssl.results.error.certificate-chain.cyclic-error", AvailableSslErrorCode.CertificateChainCyclicError},
                {"cp-ssl.results.error.certificate-chain.partial", AvailableSslErrorCode.CertificateChainPartial},
                {"cp-ssl.results.error.certificate-chain.untrusted-root-certificate", AvailableSslErrorCode.CertificateChainUntrustedRootCertificate},
                {"cp-ssl.results.error.certificate-chain.weak-signature-algorithm", AvailableSslErrorCode.CertificateChainWeakSignatureAlgorithm},
                {"cp-ssl.results.error.certificate.invalid-basic-constraints", AvailableSslErrorCode.CertificateInvalidBasicConstraints},
                {"cp-ssl.results.error.certificate.common-name-invalid", AvailableSslErrorCode.CertificateInvalidCommonName},
                {"cp-ssl.results.error.certificate.invalid-extension", AvailableSslErrorCode.CertificateInvalidExtension},
                {"cp-ssl.results.error.certificate.invalid-key-usage", AvailableSslErrorCode.CertificateInvalidKeyUsage},
                {"cp-ssl.results.error.certificate.invalid-name-constraints", AvailableSslErrorCode.CertificateInvalidNameConstraints},
                {"cp-ssl.results.error.certificate.invalid-policy-constraints", AvailableSslErrorCode.CertificateInvalidPolicyConstraints},
                {"cp-ssl.results.error.certificate.invalid-time", AvailableSslErrorCode.CertificateInvalidTime},
                {"cp-ssl.results.error.certificate.is-revoked", AvailableSslErrorCode.CertificateIsRevoked},
                {"cp-ssl.results.error.certificate.no-policy-extension", AvailableSslErrorCode.CertificateNoPolicyExtension},
                {"cp-ssl.results.error.certificate.not-found", AvailableSslErrorCode.CertificateNotFound},
                {"cp-ssl.results.error.certificate-revocation-list.offline", AvailableSslErrorCode.CertificateRevocationListOffline},
                {"cp-ssl.results.error.certificate-revocation.status-unknown", AvailableSslErrorCode.CertificateRevocationStatusUnknown},
                {"cp-ssl.results.error.certificate.signature-is-invalid", AvailableSslErrorCode.CertificateSignatureIsInvalid},
                {"cp-ssl.results.error.certificate.subject-alternative-name-missing", AvailableSslErrorCode.CertificateSubjectAlternativeNameMissing},
                {"cp-ssl.results.error.certificate-trust-list.invalid-signature", AvailableSslErrorCode.CertificateTrustListInvalidSignature},
                {"cp-ssl.results.error.certificate-trust-list.invalid-time-value", AvailableSslErrorCode.CertificateTrustListInvalidTime},
                {"cp-ssl.results.error.certificate-trust-list.invalid-usage", AvailableSslErrorCode.CertificateTrustListInvalidUsage},
                {"cp-ssl.results.error.certificate.validity-period-not-nested", AvailableSslErrorCode.CertificateValidityPeriodNotNested},
                {"cp-ssl.results.error.certificate.name-constraint.excluded", AvailableSslErrorCode.NameConstraintExcluded},
                {"cp-ssl.results.error.certificate.name-constraint.impermissible", AvailableSslErrorCode.NameConstraintImpermissible},
                {"cp-ssl.results.error.certificate.name-constraint.undefined", AvailableSslErrorCode.NameConstraintUndefined},
                {"cp-ssl.results.error.certificate.name-constraint.unsupported", AvailableSslErrorCode.NameConstraintUnsupported},
                {"cp-ssl.results.error.no-common-algorithm", AvailableSslErrorCode.NoCommonAlgorithm},
                {"cp-ssl.results.error.pinned-certificate-and-pinned-publickey-not-found", AvailableSslErrorCode.PinnedCertificateAndPinnedPublicKeyNotFound},
                {"cp-ssl.results.error.pinned-certificate-not-found", AvailableSslErrorCode.PinnedCertificateNotFound},
                {"cp-ssl.results.error.pinned-publickey-not-found", AvailableSslErrorCode.PinnedPublicKeyNotFound},
                {"cp-ssl.results.error.ssl-handshake-failure", AvailableSslErrorCode.SslHandshakeFailure},
                {"common.results.error.connect-timeout", AvailableSslErrorCode.GenericTimeout},
                {"common.results.error.other.tls-handshake-timeout", AvailableSslErrorCode.GenericTimeout},
                {"common.results.error.dns-resolution-failure", AvailableSslErrorCode.DnsLookupFailed},
                {"common.results.error.host-name-too-long", AvailableSslErrorCode.DnsLookupFailed},
                {"common.results.error.invalid-host-name", AvailableSslErrorCode.DnsLookupFailed},
                {"common.results.error.missing-host-name-or-address", AvailableSslErrorCode.DnsLookupFailed},
                {"common.results.error.unknown-connect-failure", AvailableSslErrorCode.UnknownError},
                {"common.results.error.other.invalid-url", AvailableSslErrorCode.BadUrl},
                {"common.results.error.unknown-failure", AvailableSslErrorCode.InternalError},
                {"common.results.error.secure-authentication-failure", AvailableSslErrorCode.UnknownError},
                {"common.results.error.unknown-internal-failure", AvailableSslErrorCode.InternalError}
            };

        #endregion

        #region OpenSsl Errors Table

        /// <summary>
        /// Follows the same exact-match lookup rules as SslErrorsTable. Most keys here get a code
        /// starting with OpenSsl, but three reuse codes found in SslErrorsTable.
        /// certificate-chain-contains-path-loop gives CertificateChainCyclicError and
        /// certificate-revoked gives CertificateIsRevoked. out-of-memory gives InternalError, the
        /// same code the common unknown-failure keys produce. For these three cases the caller
        /// cannot tell from the code which table produced it.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableSslErrorCode> OpenSslErrorsTable =
            new Dictionary<string, AvailableSslErrorCode>
            {
                {"results.error.openssl.akid-issuer-serial-mismatch", AvailableSslErrorCode.OpenSslAkidIssuerSerialMismatch},
                {"results.error.openssl.akid-skid-mismatch", AvailableSslErrorCode.OpenSslAkidSkidMismatch},
                {"results.error.openssl.application-verification", AvailableSslErrorCode.OpenSslApplicationVerification},
                {"results.error.openssl.certificate-chain-contains-path-loop", AvailableSslErrorCode.CertificateChainCyclicError},
                {"results.error.openssl.certificate-chain-too-long", AvailableSslErrorCode.OpenSslCertificateChainTooLong},
                {"results.error.openssl.certificate-expired", AvailableSslErrorCode.OpenSslCertificateExpired},
                {"results.error.openssl.certificate-not-yet-valid", AvailableSslErrorCode.OpenSslCertificateNotYetValid},
                {"results.error.openssl.certificate-rejected", AvailableSslErrorCode.OpenSslCertificateRejected},
                {"results.error.openssl.certificate-revoked", AvailableSslErrorCode.CertificateIsRevoked},
                {"results.error.openssl.certificate-signature-failure", AvailableSslErrorCode.OpenSslCertificateSignatureFailure},
                {"results.error.openssl.certificate-untrusted", AvailableSslErrorCode.OpenSslCertificateUntrusted},
                {"results.error.openssl.crl-expired", AvailableSslErrorCode.OpenSslCrlExpired},
                {"results.error.openssl.crl-not-yet-valid", AvailableSslErrorCode.OpenSslCrlNotYetValid},
                {"results.error.openssl.crl-signature-failure", AvailableSslErrorCode.OpenSslCrlSignatureFailure},
                {"results.error.openssl.depth-zero-self-signed-certificate", AvailableSslErrorCode.OpenSslDepthZeroSelfSignedCertificate},
                {"results.error.openssl.name-constraint-violation-in-excluded-subtree", AvailableSslErrorCode.OpenSslNameConstraintViolationExcludedSubtree},
                {"results.error.openssl.name-constraint-violation-in-permitted-subtree", AvailableSslErrorCode.OpenSslNameConstraintViolationPermittedSubtree},
                {"results.error.openssl.error-in-certificate-not-after-field", AvailableSslErrorCode.OpenSslErrorInCertificateNotAfterField},
                {"results.error.openssl.error-in-certificate-not-before-field", AvailableSslErrorCode.OpenSslErrorInCertificateNotBeforeField},
                {"results.error.openssl.error-in-crl-last-update-field", AvailableSslErrorCode.OpenSslErrorInCrlLastUpdateField},
                {"results.error.openssl.error-in-crl-next-update-field", AvailableSslErrorCode.OpenSslErrorInCrlNextUpdateField},
                {"results.error.openssl.hostname-mismatch", AvailableSslErrorCode.OpenSslHostnameMismatch},
                {"results.error.openssl.invalid-ca", AvailableSslErrorCode.OpenSslInvalidCa},
                {"results.error.openssl.invalid-non-ca", AvailableSslErrorCode.OpenSslInvalidNonCa},
                {"results.error.openssl.invalid-purpose", AvailableSslErrorCode.OpenSslInvalidPurpose},
                {"results.error.openssl.key-usage-no-cert-sign", AvailableSslErrorCode.OpenSslKeyUsageNoCertSign},
                {"results.error.openssl.key-usage-no-crl-sign", AvailableSslErrorCode.OpenSslKeyUsageNoCrlSign},
                {"results.error.openssl.key-usage-no-digital-signature", AvailableSslErrorCode.OpenSslKeyUsageNoDigitalSignature},
                {"results.error.openssl.out-of-memory", AvailableSslErrorCode.InternalError},
                {"results.error.openssl.path-length-exceeded", AvailableSslErrorCode.OpenSslPathLengthExceeded},
                {"results.error.openssl.proxy-certificates-not-allowed", AvailableSslErrorCode.OpenSslProxyCertificatesNotAllowed},
                {"results.error.openssl.proxy-path-length-exceeded", AvailableSslErrorCode.OpenSslProxyPathLengthExceeded},
                {"results.error.openssl.self-signed-certificate-in-chain", AvailableSslErrorCode.OpenSslSelfSignedCertificateInChain},
                {"results.error.openssl.subject-issuer-mismatch", AvailableSslErrorCode.OpenSslSubjectIssuerMismatch},
                {"results.error.openssl.unable-to-decode-issuer-public-key", AvailableSslErrorCode.OpenSslUnableToDecodeIssuerPublicKey},
                {"results.error.openssl.unable-to-decrypt-certificate-signature", AvailableSslErrorCode.OpenSslUnableToDecryptCertificateSignature},
                {"results.error.openssl.unable-to-decrypt-crl-signature", AvailableSslErrorCode.OpenSslUnableToDecryptCrlSignature},
                {"results.error.openssl.unable-to-get-crl", AvailableSslErrorCode.OpenSslUnableToGetCrl},
                {"results.error.openssl.unable-to-get-crl-issuer", AvailableSslErrorCode.OpenSslUnableToGetCrlIssuer},
                {"results.error.openssl.unable-to-get-issuer-certificate", AvailableSslErrorCode.OpenSslUnableToGetIssuerCertificate},
                {"results.error.openssl.unable-to-get-issuer-certificate-locally", AvailableSslErrorCode.OpenSslUnableToGetIssuerCertificateLocally},
                {"results.error.openssl.unable-to-verify-leaf-signature", AvailableSslErrorCode.OpenSslUnableToVerifyLeafSignature},
                {"results.error.openssl.unhandled-critical-crl-extension", AvailableSslErrorCode.OpenSslUnhandledCriticalCrlExtension},
                {"results.error.openssl.unhandled-critical-extension", AvailableSslErrorCode.OpenSslUnhandledCriticalExtension}
            };

        #endregion
    }
}
