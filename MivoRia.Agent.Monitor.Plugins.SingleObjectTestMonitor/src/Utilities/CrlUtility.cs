/*
 * Static BouncyCastle helpers for CRL-based revocation checks. They parse a PEM certificate, find
 * the first HTTP(S) CRL distribution point in it, and derive cache keys for a certificate's
 * revocation status and for a distribution point. They also parse downloaded CRL bytes, read the
 * CRL's next-update time and test whether the certificate's serial number appears in the CRL. Bad
 * arguments raise ArgumentNullException or ArgumentException, and parse failures are wrapped in
 * InvalidOperationException.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.OpenSsl;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal static class CrlUtility
    {
        public static X509Certificate GetX509CertificateFromPemString(string pemCert)
        {
            if (string.IsNullOrWhiteSpace(pemCert))
            {
                throw new ArgumentNullException(nameof(pemCert), "Certificate PEM should not be null or empty.");
            }

            try
            {
                using (var sr = new StringReader(pemCert))
                {
                    using (var pemReader = new PemReader(sr))
                    {
                        // Only the first PEM object is read. If it is not a certificate the cast
                        // throws and is rewrapped below; a null result from the reader passes
                        // through the cast as null.
                        return (X509Certificate)pemReader.ReadObject();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to parse certificate from PEM.", ex);
            }
        }

        public static string GetRevocationStatusCacheKey(X509Certificate cert)
        {
            ArgumentNullException.ThrowIfNull(cert, nameof(cert));

            // The key is the Base64 DER encoding of the issuer name followed by the serial in
            // upper-case hex, so equal serials under different issuers get different keys. For
            // example, serial 4095 gives the suffix FFF.
            string serialNumberHex = cert.SerialNumber?.ToString(16)?.ToUpperInvariant() ?? string.Empty;
            string issuerPub = (cert.IssuerDN)?.GetEncoded() is byte[] issuerBytes
                ? Convert.ToBase64String(issuerBytes)
                : string.Empty;
            
            return issuerPub + serialNumberHex;
        }

        public static Uri? GetCdpUri(X509Certificate cert)
        {
            ArgumentNullException.ThrowIfNull(cert, nameof(cert));
            
            // Returns null when the certificate has no CRL distribution points extension.
            var cdpExtValue = cert.GetExtensionValue(X509Extensions.CrlDistributionPoints);
            
            if (cdpExtValue == null)
            {
                return null;
            }

            var crlDistPoint = CrlDistPoint.GetInstance(X509ExtensionUtilities.FromExtensionValue(cdpExtValue));
            var distributionPoints = crlDistPoint?.GetDistributionPoints();

            if (distributionPoints == null || distributionPoints.Length == 0)
            {
                return null;
            }

            foreach (var dp in distributionPoints)
            {
                var dpName = dp.DistributionPointName;
                // Only full-name distribution points are searched; relative names are skipped.
                if (dpName == null || dpName.Type != DistributionPointName.FullName)
                    continue;

                var generalNames = GeneralNames.GetInstance(dpName.Name)?.GetNames();
                if (generalNames == null || generalNames.Length == 0)
                    continue;

                foreach (var gn in generalNames)
                {
                    // Only URI general names are considered; directory names and other forms are
                    // skipped.
                    if (gn.TagNo != GeneralName.UniformResourceIdentifier)
                        continue;

                    var uriString = DerIA5String.GetInstance(gn.Name)?.GetString()?.Trim();
                    if (string.IsNullOrWhiteSpace(uriString))
                        continue;

                    if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
                        continue;

                    // The first absolute http or https URI wins, so an ldap entry listed first is
                    // passed over in favour of a later HTTP one.
                    if (Uri.UriSchemeHttp.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) ||
                        Uri.UriSchemeHttps.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                    {
                        return uri;
                    }
                }
            }

            // Reached when no distribution point holds a usable HTTP(S) URI.
            return null;
        }
        

        public static string GetCdpCacheKey(Uri cdpUri)
        {
            ArgumentNullException.ThrowIfNull(cdpUri, nameof(cdpUri));

            // Rejects exactly what GetCdpUri filters out, so any URI returned by GetCdpUri passes
            // this check.
            if (!cdpUri.IsAbsoluteUri || 
                (!Uri.UriSchemeHttp.Equals(cdpUri.Scheme, StringComparison.OrdinalIgnoreCase) && 
                 !Uri.UriSchemeHttps.Equals(cdpUri.Scheme, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("CDP URI must be an absolute HTTP(S) URI.", nameof(cdpUri));
            }

            // AbsoluteUri is the normalised, escaped form, so URIs that differ only in scheme or
            // host letter case map to the same key.
            return cdpUri.AbsoluteUri;            
        }

        public static DateTime? GetNextUpdateTimeFromCrl(X509Crl crl)
        {
            ArgumentNullException.ThrowIfNull(crl, nameof(crl));
            
            // Null when the CRL carries no next-update field.
            return crl.NextUpdate;
        }

        public static bool IsRevokedByCrl(X509Crl crl, X509Certificate cert)
        {
            if (crl == null || cert == null)
            {
                throw new ArgumentNullException("Provided parameters cannot be null.");
            }            
            
            // A certificate counts as revoked when the CRL has an entry for its serial number; no
            // other field of that entry is examined here.
            return crl.GetRevokedCertificate(cert.SerialNumber) != null;            
        }

        public static X509Crl ParseCrlBytes(byte[] crlBytes)
        {
            // Null and empty input both raise ArgumentNullException.
            if (crlBytes == null || crlBytes.Length == 0)
            {
                throw new ArgumentNullException(nameof(crlBytes), "CRL bytes cannot be null or empty");
            }

            try
            {
                var parser = new X509CrlParser();                
                return parser.ReadCrl(crlBytes);
            }
            catch (Exception ex)
            {
                // Any parser failure becomes InvalidOperationException, with the original
                // exception kept as the inner exception.
                throw new InvalidOperationException("Unable to parse CRL successfully.", ex);
            }
        }
    }
}
