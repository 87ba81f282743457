/*
 * Checks a server's stapled OCSP response with BouncyCastle and maps it to an
 * OcspValidationStatus. The PEM certificate and issuer are parsed through CrlUtility. The
 * signature is checked against the issuer key or a delegated responder, and the update window is
 * compared with the current UTC time. Missing stapled data gives Unknown; otherwise the recorded
 * certificate status decides between Valid, Revoked and Unknown.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using System;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Ssl;

internal static class OcspStapledResponseValidator
{
    /// <summary>
    /// Only the first single response is examined. Any parse or cast failure, including a response
    /// object that is not BasicOcspResp, yields Invalid rather than throwing. The response must be
    /// for the given certificate, signed by its issuer (or by a responder the issuer certified) and
    /// current; otherwise it is Invalid too.
    /// </summary>
    public static OcspValidationStatus ValidateOcspStapledResponse(byte[] resp, string certificatePem, string issuerPem, ILog _log)
    {
        // An absent or empty staple yields Unknown rather than Invalid.
        if (resp == null || resp.Length == 0)
        {
            _log.Debug("ValidateOcspStapledResponse: Server did not provide any OCSP stapled data with response.OCSP Status Unknown.");
            return OcspValidationStatus.Unknown;
        }

        try
        {
            var ocspResp = new OcspResp(resp);

            if (ocspResp.Status != OcspRespStatus.Successful)
            {
                _log.Debug($"OCSP stapling: Response was not successful. OCSP Responder Status: {ocspResp.Status}");
                return OcspValidationStatus.Invalid;
            }

            var basicOcspResp = (BasicOcspResp)ocspResp.GetResponseObject();
            if (basicOcspResp == null)
            {
                _log.Debug("OCSP stapling: Response is missing the BasicOcspResp object.");
                return OcspValidationStatus.Invalid;
            }

            if (basicOcspResp.Responses.Length == 0)
            {
                _log.Debug("OCSP stapling: Basic response contains no certificate statuses.");
                return OcspValidationStatus.Invalid;
            }

            var singleResp = basicOcspResp.Responses[0];
            var certificate = CrlUtility.GetX509CertificateFromPemString(certificatePem);
            var issuer = CrlUtility.GetX509CertificateFromPemString(issuerPem);
            // Both the serial number and the issuer hashes in the CertID must match, so a response
            // stapled for another certificate from the same issuer is rejected.
            if (!singleResp.GetCertID().SerialNumber.Equals(certificate.SerialNumber) || !singleResp.GetCertID().MatchesIssuer(issuer))
            {
                _log.Debug("OCSP stapling: Response is for another certificate.");
                return OcspValidationStatus.Invalid;
            }

            // A delegated responder (OCSP signing key usage) must be certified by the issuer;
            // Verify throws otherwise.
            var responder = Array.Find(basicOcspResp.GetCerts(), c => c.GetExtendedKeyUsage()?.Contains(KeyPurposeID.id_kp_OCSPSigning) == true);
            responder?.Verify(issuer.GetPublicKey());
            // Array.Find takes the first embedded certificate with the OCSP signing usage. When
            // there is none, the issuer's own key must have signed the response.
            if (!basicOcspResp.Verify((responder ?? issuer).GetPublicKey()))
            {
                _log.Debug("OCSP stapling: Response is not signed by the certificate issuer.");
                return OcspValidationStatus.Invalid;
            }

            // Both bounds are compared against the current UTC time with no allowance for clock
            // skew, so a ThisUpdate in the future or a NextUpdate in the past is Invalid.
            if (singleResp.ThisUpdate > DateTime.UtcNow || singleResp.NextUpdate < DateTime.UtcNow)
            {
                _log.Debug("OCSP stapling: Response is outside its validity window.");
                return OcspValidationStatus.Invalid;
            }

            var certStatus = singleResp.GetCertStatus();

            if (certStatus is RevokedStatus)
            {
                _log.Debug("OCSP stapling: Validator confirmed certificate is REVOKED.");
                return OcspValidationStatus.Revoked;
            }

            if (certStatus is UnknownStatus)
            {
                _log.Debug("OCSP stapling: Validator confirmed certificate status is UNKNOWN.");
                return OcspValidationStatus.Unknown;
            }

            // BouncyCastle reports a good status as null, so this check follows the Revoked and
            // Unknown tests; any other status type falls through to Invalid.
            if (certStatus == null)
            {
                _log.Debug("OCSP stapling: Validator confirmed certificate status is GOOD.");
                return OcspValidationStatus.Valid;
            }
            _log.Debug("OCSP stapling: Unhandled certificate status type: " + certStatus.GetType().Name);
            return OcspValidationStatus.Invalid;
        }
        catch (Exception ex)
        {
            // Also covers a delegated responder certificate that fails verification against the
            // issuer key and PEM text that cannot be parsed; both are logged at Error.
            _log.Error("OCSP stapling: Exception while parsing stapled response. " + ex.Message);
            return OcspValidationStatus.Invalid;
        }
    }
}
