namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  using System.Collections.Generic;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;
  using Org.BouncyCastle.X509;
  using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
  using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

  /// <summary>
  /// The certificate-policies extension reader and the OCSP address lookup of the Linux provider.
  /// </summary>
  internal partial class LinuxSslDataProvider
  {
    private static void StoreCertExtCertificatePolicies(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      // The raw DER is parsed again with BouncyCastle to reach the policy qualifiers. The item
      // must name an extension present in this certificate, or the chain hits a null.
      var policies = CertificatePolicies.GetInstance(new X509CertificateParser().ReadCertificate(certificate.RawData).CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier(item.Oid.Value)).GetParsedValue().ToAsn1Object()).GetPolicyInformation();

      // For formatting the certificate policies to windows style: one entry per policy, and per
      // qualifier when the policy has any.
      StringBuilder buffer = new StringBuilder();
      for (int index = 0; index < policies.Length; index++)
      {
        string policyIdentifier = policies[index].PolicyIdentifier.Id;
        Asn1Sequence qualifiers = policies[index].PolicyQualifiers;
        // A policy without qualifiers still gets one line, with qualifier index 0.
        if (qualifiers == null || qualifiers.Count == 0)
        {
          buffer.AppendLine(CreateWindowsFormattedCertPoliciesOutput(index + 1, 0, policyIdentifier, null, null));
          continue;
        }

        for (int internalIndex = 0; internalIndex < qualifiers.Count; internalIndex++)
        {
          var qualifier = Org.BouncyCastle.Asn1.X509.PolicyQualifierInfo.GetInstance(qualifiers[internalIndex]);
          // A CPS qualifier is an IA5 string and prints as its text; a user notice or any other
          // form falls back to ToString of the ASN.1 object.
          string qualifierText = qualifier.Qualifier is DerIA5String ia5 ? ia5.GetString() : qualifier.Qualifier.ToString();
          // Both indices are 1-based. Example: the second qualifier of the first policy is written
          // with (1, 2).
          buffer.AppendLine(CreateWindowsFormattedCertPoliciesOutput(index + 1, internalIndex + 1, policyIdentifier, qualifier.PolicyQualifierId.Id, qualifierText));
        }
      }

      // With no policies this is an empty string; otherwise every entry ends with a line break
      // from AppendLine.
      currentMetric.CertificatePolicies = buffer.ToString();
    }

    /// <summary>
    /// The OCSP responder URLs of the Authority Information Access extension; empty when there are none.
    /// </summary>
    private List<string> GetAuthorityInformationAccessOcspUrl(X509Certificate certificate)
    {
      var urls = new List<string>();
      Asn1Object extension = GetExtensionValue(certificate, X509Extensions.AuthorityInfoAccess.Id);
      if (extension == null)
      {
        // Returns an empty list, never null, so callers can iterate without a check.
        return urls;
      }

      foreach (AccessDescription description in AuthorityInformationAccess.GetInstance(extension).GetAccessDescriptions())
      {
        // Only OCSP entries whose location is a URI are taken; CA-issuer entries and other name
        // forms are skipped.
        if (description.AccessMethod.Equals(AccessDescription.IdADOcsp) && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
        {
          urls.Add(DerIA5String.GetInstance(description.AccessLocation.Name).GetString());
        }
      }

      return urls;
    }
  }
}
