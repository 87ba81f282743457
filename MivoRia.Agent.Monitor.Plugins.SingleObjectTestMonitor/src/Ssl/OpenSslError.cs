namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl
{
    /// <summary>
    /// Values follow OpenSSL X509_V_ERR numbering; 1 is skipped on purpose, so the explicit values
    /// keep the later members lined up.
    /// </summary>
    enum OpenSslError
    {
        X509_V_OK,

        // x509 cert issuer not found
        X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT = 2,

        // x509 crl not found
        X509_V_ERR_UNABLE_TO_GET_CRL,

        X509_V_ERR_UNABLE_TO_DECRYPT_CERT_SIGNATURE,
        X509_V_ERR_UNABLE_TO_DECRYPT_CRL_SIGNATURE,
        X509_V_ERR_UNABLE_TO_DECODE_ISSUER_PUBLIC_KEY,

        // x509 cert signature invalid
        X509_V_ERR_CERT_SIGNATURE_FAILURE,

        // x509 crl signature invalid
        X509_V_ERR_CRL_SIGNATURE_FAILURE,

        // Cert not yet valid: certificate is dated in the future
        X509_V_ERR_CERT_NOT_YET_VALID,

        // Cert expired: certificate is dated in the past
        X509_V_ERR_CERT_HAS_EXPIRED,

        X509_V_ERR_CRL_NOT_YET_VALID,
        X509_V_ERR_CRL_HAS_EXPIRED,

        X509_V_ERR_ERROR_IN_CERT_NOT_BEFORE_FIELD,
        X509_V_ERR_ERROR_IN_CERT_NOT_AFTER_FIELD,

        X509_V_ERR_ERROR_IN_CRL_LAST_UPDATE_FIELD,
        X509_V_ERR_ERROR_IN_CRL_NEXT_UPDATE_FIELD,

        X509_V_ERR_OUT_OF_MEM,

        // Self-signed certificate: certificate signed with private key corresponding to its public key
        X509_V_ERR_DEPTH_ZERO_SELF_SIGNED_CERT,

        // Self-signed certificate in chain: certificate signed with private key corresponding to its public key
        X509_V_ERR_SELF_SIGNED_CERT_IN_CHAIN,

        X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT_LOCALLY,
        X509_V_ERR_UNABLE_TO_VERIFY_LEAF_SIGNATURE,
        X509_V_ERR_CERT_CHAIN_TOO_LONG,

        /// <summary>
        /// (Local certificate validation) certificate revoked
        /// </summary>
        X509_V_ERR_CERT_REVOKED,

        /// <summary>
        /// Invalid CA certificate
        /// </summary>
        X509_V_ERR_INVALID_CA,

        X509_V_ERR_PATH_LENGTH_EXCEEDED,
        X509_V_ERR_INVALID_PURPOSE,

        /// <summary>
        /// Signing of certificate rejected due to untrusted state
        /// </summary>
        X509_V_ERR_CERT_UNTRUSTED,

        /// <summary>
        /// Trust setting against certificate for SSL/TLS usage is explicitly rejected
        /// </summary>
        X509_V_ERR_CERT_REJECTED,

        X509_V_ERR_SUBJECT_ISSUER_MISMATCH,
        X509_V_ERR_AKID_SKID_MISMATCH,
        X509_V_ERR_AKID_ISSUER_SERIAL_MISMATCH,
        X509_V_ERR_KEYUSAGE_NO_CERTSIGN,

        X509_V_ERR_UNABLE_TO_GET_CRL_ISSUER,
        X509_V_ERR_UNHANDLED_CRITICAL_EXTENSION,

        /// <summary>
        /// (Local certificate validation) The key usage extension does not permit use of TLS CRL signing (clause #20)
        /// </summary>
        X509_V_ERR_KEYUSAGE_NO_CRL_SIGN,

        /// <summary>
        /// (Local certificate validation) Unrecognized or unsupported TLS certificate extension marked as critical
        /// </summary>
        X509_V_ERR_UNHANDLED_CRITICAL_CRL_EXTENSION,

        /// <summary>
        /// (Local certificate validation) Supplied certificate is not a Certification Authority (CA) certificate
        /// </summary>
        X509_V_ERR_INVALID_NON_CA,

        X509_V_ERR_PROXY_PATH_LENGTH_EXCEEDED,

        /// <summary>
        /// (Local certificate validation) The key usage extension does not permit use of TLS digital signatures (clause #16)
        /// </summary>
        X509_V_ERR_KEYUSAGE_NO_DIGITAL_SIGNATURE,

        X509_V_ERR_PROXY_CERTIFICATES_NOT_ALLOWED,
        /// <summary>
        /// Set to 50 by hand, apart from the run above it; it must not be moved into that run.
        /// </summary>
        X509_V_ERR_APPLICATION_VERIFICATION = 50,
    }
}
