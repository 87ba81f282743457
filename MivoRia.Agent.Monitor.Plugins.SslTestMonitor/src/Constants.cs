/*
 * Holds the monitor's fixed strings: its display name, URI scheme IDs, an SSL error key and a list
 * of algorithm names treated as old. It also pairs each X.509 certificate extension's display name
 * with its dotted object identifier.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
    static class Constants
    {
        public const string MonitorName = "Mivoria Secure Sockets Layer (SSL) Monitor";
        public const string MonitorSslSchemeId = "cp-ssl";
        public const string HttpSecureSchemeId = "https";



        // Cert Extensions
        public const string CertExtKeyUsage = "Key Usage";
        public const string CertExtKeyUsageOIDValue = "2.5.29.15";

        public const string CertExtAuthorityInformationAccess = "Authority Information Access";
        /// <summary>
        /// The two OIDs that follow, under the 1.3.6.1.5.5.7.48 arc, name access methods listed
        /// inside this extension rather than separate extensions.
        /// </summary>
        public const string CertExtAuthorityInformationAccessOIDValue = "1.3.6.1.5.5.7.1.1";
        public const string CertExtAuthorityInformationAccessCRLOidValue = "1.3.6.1.5.5.7.48.2";
        public const string CertExtAuthorityInformationAccessOCSPOidValue = "1.3.6.1.5.5.7.48.1";

        public const string CertExtCertificatePolicies = "Certificate Policies";
        public const string CertExtCertificatePoliciesOIDValue = "2.5.29.32";
        /// <summary>
        /// These two are policy-qualifier IDs that appear inside Certificate Policies entries, not
        /// extension OIDs.
        /// </summary>
        public const string CertExtCertificatePolicyCPSOIDQualifier = "1.3.6.1.5.5.7.2.1";
        public const string CertExtCertificatePolicyUserNoticeOIDQualifier = "1.3.6.1.5.5.7.2.2";

        public const string CertExtBasicConstraints = "Basic Constraints";
        public const string CertExtBasicConstraintsOIDValue = "2.5.29.19";

        public const string CertExtCRLDistributionPoints = "CRL Distribution Points";
        public const string CertExtCRLDistributionPointsOIDValue = "2.5.29.31";

        public const string CertExtSubjectAlternativeName = "Subject Alternative Name";
        public const string CertExtSubjectAlternativeNameOIDValue = "2.5.29.17";

        public const string CertExtEnhancedKeyUsage = "Enhanced Key Usage";
        /// <summary>
        /// This is a key-purpose value listed inside Enhanced Key Usage rather than an extension
        /// OID, and it comes before the extension's own OID below.
        /// </summary>
        public const string CertExtEnhancedKeyUsageClientAuthentication = "1.3.6.1.5.5.7.3.2";
        public const string CertExtEnhancedKeyUsageOIDValue = "2.5.29.37";

        public const string CertExtSubjectKeyIdentifier = "Subject Key Identifier";
        public const string CertExtSubjectKeyIdentifierOIDValue = "2.5.29.14";

        public const string CertExtAuthorityKeyIdentifier = "Authority Key Identifier";
        public const string CertExtAuthorityKeyIdentifierOIDValue = "2.5.29.35";

        // SSL Error Key values
        public const string SslErrorKeyNoCertificate = "NoCertificate";
        /// <summary>
        /// The readonly modifier fixes only the reference, so the list itself stays mutable and is
        /// shared by all users. Both "SHA1" and "SHA-1" are listed as spellings of the same hash,
        /// and the entry "UNKNOWN" sits alongside them.
        /// </summary>
        public static readonly List<string> OldAlgorithms = new List<string> { "MD2", "MD5", "SHA1", "SHA-1", "UNKNOWN" };
    }
}
