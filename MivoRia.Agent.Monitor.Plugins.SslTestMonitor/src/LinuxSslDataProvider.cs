/*
 * Checks a server certificate on Linux with BouncyCastle and records what it finds in an
 * SslMetrics object. BuildCertificateChain turns the system root stores into trust anchors and
 * treats every certificate supplied with the leaf as a candidate intermediate. It then builds a
 * PKIX path, records each certificate's display name, and optionally runs weak-algorithm, pinning
 * and revocation checks. Problems are not thrown; they are added as message keys to StatusCodes
 * through AddStatusCode, grouped by certificate name. Revocation uses OCSP when the leaf names a
 * responder and downloaded CRLs otherwise. StoreCertificateExtensions separately sends each
 * certificate extension, by OID, to a formatter that fills a text field of the metric.
 */
namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Security.Cryptography;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using System.Text.RegularExpressions;
  using MivoRia.Agent.Monitor.Sdk.Interfaces;
  using MivoRia.Common.Core.Utility;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.Ocsp;
  using Org.BouncyCastle.Asn1.X509;
  using Org.BouncyCastle.Math;
  using Org.BouncyCastle.Ocsp;
  using Org.BouncyCastle.Pkix;
  using Org.BouncyCastle.Utilities;
  using Org.BouncyCastle.Utilities.Collections;
  using Org.BouncyCastle.X509;
  using Org.BouncyCastle.X509.Store;
  using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
  using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

  internal partial class LinuxSslDataProvider : ISslDataProvider
  {
    /// <summary>
    /// Provides methods to retrieve SSl data from Linux machine.
    /// </summary>
    /// <param name="policy">The monitor policy that stores the test feature options.</param>
    public LinuxSslDataProvider(MonitorTestSessionPolicy policy, ILog log)
    {
      // Policy and log are only stored here; nothing below checks them for null before use.
      this._policy = policy;
      this._log = log;
    }

    /// <summary>
    /// Builds a certificate chain to the root CA.
    /// </summary>
    /// <param name="currentMetric">The metric collected as a result of the test.</param>
    /// <param name="certificate">The leaf certificate.</param>
    /// <param name="extraCertificates">The intermediate and root CA certificates.</param>
    /// <returns>A tuple of two values:
    /// Item1 : X509Chain - The certificate chain built for the defined certificate.
    /// Item2 : Boolean - A result which represents if chain was built up to the root CA sucessfully.</returns>
    public Tuple<X509Chain, bool> BuildCertificateChain(SslMetrics currentMetric, X509Certificate2 certificate, X509Certificate2Collection extraCertificates = null)
    {
      // Path-building inputs: rootCerts holds BouncyCastle TrustAnchor objects, and
      // intermediateCerts holds the converted certificates supplied alongside the leaf.
      List<X509Certificate> intermediateCerts = new List<X509Certificate>();
      HashSet rootCerts = new HashSet();

      // Fetching the current trust store in the system and passing all the certificate to rootCerts.
      this.SyncBouncyCastleTrustStoreWithMonoTrustStore(rootCerts);

      // Every supplied certificate, a root included, goes into the intermediate store; the builder
      // accepts only rootCerts as anchors, so a self-sent root does not make a chain trusted.
      this.PopulateRootAndIntermediateCAList(extraCertificates, rootCerts, intermediateCerts);

      PkixCertPathBuilder pathBuilder = new PkixCertPathBuilder();

      X509CertStoreSelector certSelect = new X509CertStoreSelector();
      // The leaf is converted from its DER bytes so the BouncyCastle selector can name it as the
      // path's target.
      certSelect.Certificate = new X509CertificateParser().ReadCertificate(certificate.RawData);

      X509CollectionStoreParameters prms = new X509CollectionStoreParameters(intermediateCerts);
      IX509Store intermediateStore = X509StoreFactory.Create("Certificate/Collection", prms);

      List<string> certificationPath = new List<string>();
      PkixBuilderParameters pkixBuildParams = new PkixBuilderParameters(rootCerts, certSelect);
      // The builder skips revocation; revocation is checked by OCSP or CRL further down, and only
      // when the policy asks for it.
      pkixBuildParams.IsRevocationEnabled = false;
      pkixBuildParams.AddStore(intermediateStore);

      try
      {
        // building the certificate chain.
        PkixCertPathBuilderResult result = pathBuilder.Build(pkixBuildParams);

        List<X509Certificate> finalCertPath = new List<X509Certificate>();
        // The built path runs from the leaf toward the anchor but leaves the trust anchor out, so
        // each entry is named here and the root is appended after the loop.
        foreach (var item in result.CertPath.Certificates)
        {
          X509Certificate elem = (X509Certificate)item;
          finalCertPath.Add(elem);

          UpdateCertificatePath(elem, certificationPath);
        }

        // adding the root certificate to the chain.
        var rootCertName = finalCertPath.Last().IssuerDN?.ToString();
        // Example: if the path is [leaf, intermediate] and the intermediate's issuer is "CN=Root",
        // a supplied certificate whose subject is "CN=Root" is used; otherwise the trust anchor's
        // own certificate is used.
        X509Certificate rootCert = intermediateCerts.Find(cert => cert.SubjectDN?.ToString() == rootCertName) ?? result.TrustAnchor.TrustedCert;
        finalCertPath.Add(rootCert);
        UpdateCertificatePath(rootCert, certificationPath);

        currentMetric.CertificationPath = certificationPath;

        // Weak-algorithm and pinning checks run only when the caller supplied the extra
        // certificates, because both inspect that collection rather than the built path.
        if (extraCertificates != null)
        {
          this.CheckWeakSignatureAlgorithm(extraCertificates, currentMetric);
          this.CheckCertificatePinning(extraCertificates, currentMetric);
        }

        // need to check for certificate revocation
        if (certificationPath.Count != 0 && this._policy.DefaultSecureCheckCertificateRevocation)
        {
          // The root appended above means finalCertPath has at least two entries, so index 1 is
          // always the leaf's issuer. A revoked leaf is reported under the leaf's name.
          if (this.CheckCertificateRevocation(finalCertPath[0], finalCertPath[1]))
          {
            this.AddStatusCode(certificationPath[0], "cp-ssl.results.error.certificate-is-revoked", currentMetric);
          }
        }

        // Item1 is null on both outcomes; only Item2 tells success from failure.
        return new Tuple<X509Chain, bool>(null, true);
      }
      catch (Exception ex)
      {
        // The leaf's common name values serve as the key for the failure status codes below.
        var certSubject = certSelect.Certificate.SubjectDN.GetValueList(new DerObjectIdentifier(CertificateCommonNameOid));
        // The cause is chosen by matching exception message text: the builder's no-issuer message
        // first, then "expired" in the inner exception, else a generic could-not-build code.
        if (ex.Message.Contains(CertificateBuildErrorUnTrustedRootCertError))
        {
          this.AddStatusCode((string)certSubject[0], "cp-ssl.results.error.certificate-chain-invalid-due-to-an-untrusted-root-certificate", currentMetric);
        }
        else if (ex.InnerException != null && ex.InnerException.Message.Contains(CertificateBuildErrorExpiredCertificate))
        {
          this.AddStatusCode((string)certSubject[0], "cp-ssl.results.error.certificate-time-is-not-valid", currentMetric);
        }
        else
        {
          this.AddStatusCode((string)certSubject[0], "cp-ssl.results.error.certificate-chain-could-not-be-built-up-to-the-root-certificate", currentMetric);
        }

        // Build failures are reported through status codes, so the exception itself is kept only
        // at debug level.
        this._log.Debug(string.Format("{0}.{1} - Exception: {2}", "SslTestMonitor", nameof(this.BuildCertificateChain), ex).ToString(CultureInfo.InvariantCulture));
      }

      // Failure result, reached only after the catch block has recorded a status code.
      return new Tuple<X509Chain, bool>(null, false);
    }

    /// <summary>
    /// Update the Certificate Extension result.
    /// </summary>
    /// <param name="cert">The leaf certificate.</param>
    /// <param name="currentMetric">The metric collected as a result of the test.</param>
    public void StoreCertificateExtensions(X509Certificate2 cert, SslMetrics currentMetric)
    {
      // Passed to X509Extension.Format, which chooses between a single-line and a multi-line
      // rendering.
      var multiLine = this._policy.FormatMultiLine;
      X509ExtensionEnumerator enumerator = cert.Extensions.GetEnumerator();
      while (enumerator.MoveNext())
      {
        X509Extension item = enumerator.Current;
        try
        {
          // Looks up the formatter by the extension's OID; an unlisted OID makes the dictionary
          // throw, and the catch below logs it, so unsupported extensions are skipped and the
          // remaining ones are still processed.
          StoreSslCertificateExtension[item.Oid.Value].Invoke(cert, currentMetric, item, multiLine);
        }
        catch (Exception ex)
        {
          this._log.Debug(string.Format("{0}.{1} - Certificate Extension Not Found!{2}{3}", "SslTestMonitor", nameof(this.StoreCertificateExtensions), Environment.NewLine, ex).ToString(CultureInfo.InvariantCulture));
        }
      }
    }

    /// <summary>
    /// StatusCodes maps a certificate name to a list of message keys; the list is created on the
    /// first code for a key, and repeated codes are appended again without any duplicate check.
    /// </summary>
    private void AddStatusCode(string key, string value, SslMetrics CurrentMetric)
    {
      List<string> valueList;
      if (CurrentMetric.StatusCodes.TryGetValue(key, out valueList))
      {
        valueList.Add(value);
      }
      else
      {
        valueList = new List<string>
                        {
                          // Add the new entry.
                          value
                        };
        CurrentMetric.StatusCodes[key] = valueList;
      }
    }

    /// <summary>
    /// A missing pin list counts as found in both helpers, so codes appear only for pin types the
    /// policy actually configures; the name used is always that of the collection's first
    /// certificate.
    /// </summary>
    private void CheckCertificatePinning(X509Certificate2Collection hostCertificates, SslMetrics CurrentMetric)
    {
      bool pinnedCertificateFound = this.IsPinnedCertificatesFound(hostCertificates, CurrentMetric);
      bool pinnedPublicKeyFound = this.IsPinnedPublicKeysFound(hostCertificates, CurrentMetric);

      // Both pin types failing gives one combined code instead of two separate ones.
      if (!pinnedCertificateFound && !pinnedPublicKeyFound)
      {
        this.AddStatusCode(this.GetCertificateName(hostCertificates[0]), "cp-ssl.results.error.both-pinned-certificate-and-pinned-publickey-not-found", CurrentMetric);
        return;
      }

      if (!pinnedCertificateFound)
      {
        this.AddStatusCode(this.GetCertificateName(hostCertificates[0]), "cp-ssl.results.error.pinned-certificate-not-found", CurrentMetric);
        return;
      }

      if (!pinnedPublicKeyFound)
      {
        this.AddStatusCode(this.GetCertificateName(hostCertificates[0]), "cp-ssl.results.error.pinned-publickey-not-found", CurrentMetric);
      }
    }

    private bool CheckCertificateRevocation(X509Certificate certificate, X509Certificate issuerCertificate)
    {
      bool revoked = false;
      try
      {
        // Reads the leaf's Authority Information Access extension; if it is absent or unreadable,
        // the exception is caught below and the result is false.
        var authInfoExtension = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier("1.3.6.1.5.5.7.1.1"));
        var authorityInformationAccess = AuthorityInformationAccess.GetInstance(authInfoExtension.GetParsedValue().ToAsn1Object()).GetAccessDescriptions();

        // OID for OCSP is 1.3.6.1.5.5.7.48.1
        if (authorityInformationAccess.Any(x => x.AccessMethod.Id == "1.3.6.1.5.5.7.48.1"))
        {
          // OCSP is preferred: the CRL route is taken only when no OCSP access method is listed
          // but a CA-issuers entry is.
          revoked = this.CheckCertificateRevocationUsingOCSP(certificate, issuerCertificate);
        }

        // OID for CA issuers is 1.3.6.1.5.5.7.48.2
        else if (authorityInformationAccess.Any(x => x.AccessMethod.Id == "1.3.6.1.5.5.7.48.2"))
        {
          // The choice depends on the AIA entries; the CRL distribution points are read only after
          // this branch is chosen.
          revoked = this.CheckCertificateRevocationUsingCrlList(certificate, issuerCertificate);
        }

        return revoked;
      }
      catch (Exception)
      {
        // Any failure in the OCSP or CRL work, including network or signature errors, ends as "not
        // revoked".
        return revoked;
      }
    }

    private bool CheckCertificateRevocationUsingCrlList(X509Certificate certificate, X509Certificate issuerCertificate)
    {
      // CRL Distribution Points extension; a missing extension raises an exception, which the
      // caller turns into false.
      var crlDPextension = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier("2.5.29.31"));
      var crlDp = CrlDistPoint.GetInstance(crlDPextension.GetParsedValue().ToAsn1Object()).GetDistributionPoints();

      foreach (var dp in crlDp)
      {
        var dpn = dp.DistributionPointName;

        // looking for DistributionPointName.FULL_NAME = 0
        if (dpn == null)
        {
          // A distribution point without a name ends the whole check with false, and later points
          // are not examined.
          return false;
        }

        // Point type 0 is the fullName choice, a list of general names; relative names are
        // ignored.
        if (dpn.PointType == 0)
        {
          GeneralName[] genNames = GeneralNames.GetInstance(dpn.Name).GetNames();

          for (int j = 0; j < genNames.Length; ++j)
          {
            // General name tag 6 is the URI form; other name forms are skipped.
            if (genNames[j].TagNo == 6)
            {
              string uri = DerIA5String.GetInstance(genNames[j].Name).ToAsn1Object().ToString();
              WebClient wbc = new WebClient();
              // Each URI is downloaded synchronously on every call, with no caching between
              // checks.
              var content = wbc.DownloadData(new Uri(uri));
              var crl = new X509CrlParser().ReadCrl(content);

              // Only a CRL signed by the certificate's issuer counts; Verify throws otherwise.
              crl.Verify(issuerCertificate.GetPublicKey());
              // The first CRL that lists the certificate ends the search with true.
              if (crl.IsRevoked(certificate))
              {
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    private bool CheckCertificateRevocationUsingOCSP(X509Certificate leafCert, X509Certificate issuerCert)
    {
      // Find the OCSP Url
      List<string> urlList = this.GetAuthorityInformationAccessOcspUrl(leafCert);
      // With no OCSP URL the certificate is treated as not revoked; only the first URL is ever
      // queried.
      if (urlList.Count == 0)
      {
        return false;
      }

      // Build OCSP Request
      var ocspReq = this.GenerateOcspRequest(issuerCert, leafCert.SerialNumber);

      // Get OCSP response
      var response = this.PostData(urlList[0], ocspReq.GetEncoded(), OcspRequestContentType, OcspResponseAcceptInfo);

      // Verify OCSP response
      return this.ProcessOcspResponse(leafCert, issuerCert, response);
    }

    private void CheckWeakSignatureAlgorithm(X509Certificate2Collection chain, SslMetrics CurrentMetric)
    {
      // The loop stops before the last entry, so the final certificate in the collection is not
      // checked.
      for (int index = 0; index < chain.Count - 1; index++)
      {
        // Check if any of the certificate in chain is signed using the mentioned algorithms
        if (Constants.OldAlgorithms.Any(s => chain[index].SignatureAlgorithm.FriendlyName.ToUpper().StartsWith(s)))
        {
          // The signature algorithm name is upper-cased and tested as a prefix against each entry
          // of Constants.OldAlgorithms; a flagged certificate is reported under its own name.
          this.AddStatusCode(this.GetCertificateName(chain[index]), "cp-ssl.results.error.the-certificate-chain-contains-a-certificate-signed-using-weak-algorithm", CurrentMetric);
        }
      }
    }

    private static string CreateWindowsFormattedAuthorityInfoAccessOutput(string id, string accessLocation, int index)
    {
      // Example: id "1.3.6.1.5.5.7.48.1" at index 1 gives "[1]Authority Info Access", then "Access
      // Method=On-line Certificate Status Protocol (1.3.6.1.5.5.7.48.1)" and the URL line. Any id
      // missing from the dictionary throws.
      return $"[{index}]Authority Info Access{Environment.NewLine}     Access Method={WindowsFormattedAuthorityInfoAccessOutput[id]} ({id}){Environment.NewLine}     Alternative Name:{Environment.NewLine}          URL={accessLocation}";
    }

    private static string CreateWindowsFormattedCertPoliciesOutput(int index, int internalindex, string policyIdentifier, string policyQualifierId, string qualifierURL)
    {
      string extensionValue = null;
      if (policyQualifierId != null)
      {
        // Item1 is an index prefix such as "[1,1]" placed before "Policy Qualifier Info"; Item2 is
        // the qualifier label.
        Tuple<string, string> policywithQualifierId = FormatCertPoliciesWithPolicyQualifierId(policyQualifierId, index, internalindex);
        extensionValue = $"[{index}]Certificate Policy:{Environment.NewLine}     Policy Identifier={policyIdentifier}{Environment.NewLine}     {policywithQualifierId.Item1}Policy Qualifier Info:{Environment.NewLine}          Policy Qualifier Id={policywithQualifierId.Item2}{Environment.NewLine}          Qualifier:{Environment.NewLine}               {qualifierURL}";
      }
      else
      {
        extensionValue = $"[{index}]Certificate Policy:{Environment.NewLine}     Policy Identifier={policyIdentifier}";
      }

      return extensionValue;
    }

    private static string CreateWindowsFormattedCRLDistributionPointListOutput(int index, int tagno, string distPointName)
    {
      // The tag number indexes CRLListFullNameOptions, so tag 6 yields "URL=..."; a tag outside 0
      // to 8 would throw.
      return $"[{index}]CRL Distribution Point{Environment.NewLine}     Distribution Point Name:{Environment.NewLine}          Full Name:{Environment.NewLine}               {CRLListFullNameOptions[tagno]}={distPointName}";
    }

    private static Tuple<string, string> FormatCertPoliciesWithPolicyQualifierId(string policyQualifierId, int index, int internalindex)
    {
      Tuple<string, string> policywithQualifierId = new Tuple<string, string>(string.Empty, string.Empty);
      // A CPS qualifier gets the "[index,internalindex]" prefix; a User Notice qualifier gets no
      // prefix; any other qualifier id gives two empty strings.
      if (policyQualifierId == "1.3.6.1.5.5.7.2.1")
      {
        policywithQualifierId = new Tuple<string, string>($"[{index},{internalindex}]", PolicyQualifierIdCPS);
      }
      else if (policyQualifierId == "1.3.6.1.5.5.7.2.2")
      {
        policywithQualifierId = new Tuple<string, string>(string.Empty, PolicyQualifierIdUserNotice);
      }

      return policywithQualifierId;
    }

    /// <summary>
    /// The OCSP certificate ID combines SHA-1 hashes of the issuer's name and key with the leaf's
    /// serial number; ValidateCertificateId rebuilds the same ID to check the response.
    /// </summary>
    private OcspReq GenerateOcspRequest(X509Certificate issuerCert, BigInteger serialNumber)
    {
      // Generate the id for the certificate we are looking for
      CertificateID id = new CertificateID(CertificateID.HashSha1, issuerCert, serialNumber);

      return this.GenerateOcspRequest(id);
    }

    private OcspReq GenerateOcspRequest(CertificateID id)
    {
      // basic request generation with nonce
      OcspReqGenerator gen = new OcspReqGenerator();

      gen.AddRequest(id);

      // create details for nonce extension
      IList oids = new ArrayList();
      Hashtable values = new Hashtable();

      oids.Add(OcspObjectIdentifiers.PkixOcsp);
      // The extension value is a fixed byte array wrapped in two DER octet strings.
      Asn1OctetString noceValue = new DerOctetString(new DerOctetString(new byte[] { 1, 3, 6, 1, 5, 5, 7, 48, 1, 1 }));
      // The extension is registered under the PkixOcsp identifier and marked non-critical.
      values.Add(OcspObjectIdentifiers.PkixOcsp, new Org.BouncyCastle.Asn1.X509.X509Extension(false, noceValue));

      // create nonce extension
      gen.SetRequestExtensions(new X509Extensions(oids, values));

      // Produces an unsigned request holding the single certificate ID and the extension above.
      return gen.Generate();
    }

    private string GetCertificateName(X509Certificate2 certificate)
    {
      // A null certificate still yields a usable key for StatusCodes.
      if (certificate == null)
      {
        return "NoCertificate";
      }

      string result = string.Empty;
      // The simple name is tried first; when it is empty, the full subject string is used instead.
      result = certificate.GetNameInfo(X509NameType.SimpleName, false);

      if (string.IsNullOrEmpty(result))
      {
        result = certificate.Subject;
      }

      return result;
    }

    private static Asn1Object GetExtensionValue(X509Certificate cert, string oid)
    {
      if (cert == null)
      {
        return null;
      }

      // Returns the raw extension octets, or null when the certificate lacks the extension.
      Asn1OctetString encoded = cert.GetExtensionValue(new DerObjectIdentifier(oid));

      if (encoded == null)
      {
        return null;
      }

      // The octets are themselves DER, so they are parsed once more to give the extension's ASN.1
      // value.
      return new Asn1InputStream(encoded.GetOctets()).ReadObject();
    }

    private bool IsPinnedCertificatesFound(X509Certificate2Collection hostCertificates, SslMetrics CurrentMetric)
    {
      // A null pin list means no pinning is configured, which counts as found; a non-null empty
      // list can never match.
      bool pinnedThumbprintsFound = true;
      if (this._policy.PinnedThumbprints != null)
      {
        pinnedThumbprintsFound = false;
        var pinnedThumbprints = this._policy.PinnedThumbprints;
        foreach (var certificate in hostCertificates)
        {
          var thumprint = certificate.Thumbprint;
          // Thumbprints are recorded only up to the first match, because the loop breaks there.
          CurrentMetric.ActualThumbprints.Add(thumprint);

          // The comparison ignores case, so upper-case and lower-case hex thumbprints match.
          if (pinnedThumbprints.Contains(thumprint, StringComparer.InvariantCultureIgnoreCase))
          {
            pinnedThumbprintsFound = true;
            break;
          }
        }
      }

      return pinnedThumbprintsFound;
    }

    private bool IsPinnedPublicKeysFound(X509Certificate2Collection hostCertificates, SslMetrics CurrentMetric)
    {
      bool pinnedPublicKeysFound = true;
      if (this._policy.PinnedPublicKeys != null)
      {
        pinnedPublicKeysFound = false;
        var pinnedPublicKeys = this._policy.PinnedPublicKeys;
        foreach (var cert in hostCertificates)
        {
          // The public key bytes are hashed into a string with CertificateUtility.GetHashString,
          // and that string is compared with the policy's pinned values.
          var hashKey = CertificateUtility.GetHashString(cert.GetPublicKey());
          CurrentMetric.ActualPublicKeys.Add(hashKey);
          // As with thumbprints, the search stops at the first match, and ActualPublicKeys holds
          // only the hashes seen up to it.
          if (pinnedPublicKeys.Contains(hashKey, StringComparer.InvariantCultureIgnoreCase))
          {
            pinnedPublicKeysFound = true;
            break;
          }
        }
      }

      return pinnedPublicKeysFound;
    }

    private X509Certificate PopulateRootAndIntermediateCAList(X509Certificate2Collection extraCertificates, HashSet rootCerts, List<X509Certificate> intermediateCerts)
    {
      X509Certificate rootCert = null;

      // Without extra certificates the intermediate list stays empty, and the path can only reach
      // an anchor when the leaf was issued by a trusted root.
      if (extraCertificates == null)
      {
        return rootCert;
      }

      foreach (X509Certificate2 cert in extraCertificates)
      {
        // Each certificate is converted from its DER bytes, because the PKIX builder works only
        // with BouncyCastle certificates.
        X509Certificate certificate = new X509CertificateParser().ReadCertificate(cert.RawData);
        intermediateCerts.Add(certificate);
      }

      return rootCert;
    }

    private byte[] PostData(string url, byte[] data, string contentType, string accept)
    {
      // A synchronous HTTP POST; network errors and HTTP error statuses surface as exceptions to
      // the caller.
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
      req.Method = "POST";
      req.ContentType = contentType;
      req.ContentLength = data.Length;
      req.Accept = accept;
      Stream stream = req.GetRequestStream();
      stream.Write(data, 0, data.Length);
      stream.Close();

      // The whole response body is read into memory before it is parsed.
      Stream respStream = ((HttpWebResponse)req.GetResponse()).GetResponseStream();

      byte[] respBytes = this.ToByteArray(respStream);
      respStream.Close();

      return respBytes;
    }

    private bool ProcessOcspResponse(X509Certificate eeCert, X509Certificate issuerCert, byte[] binaryResp)
    {
      // Parsing happens outside the try block, so a malformed response throws to
      // CheckCertificateRevocation, which returns false.
      OcspResp ocspResponse = new OcspResp(binaryResp);

      bool revokedStatus = false;
      Exception ocspVerifyFail = null;

      try
      {
        // Response status 0 means successful; any other status is treated as not revoked.
        if (ocspResponse.Status != 0)
        {
          return revokedStatus;
        }

        BasicOcspResp brep = (BasicOcspResp)ocspResponse.GetResponseObject();

        if (brep.Responses.Length == 0)
        {
          return revokedStatus;
        }

        // Only the first single response is examined, even if the responder returned more than
        // one.
        SingleResp singleResponse = (SingleResp)brep.Responses[0];

        // validate the single response this should be the certificate we are checking against
        this.ValidateCertificateId(issuerCert, eeCert, singleResponse.GetCertID());

        // get the certificate status
        object certStatus = singleResponse.GetCertStatus();

        // A good status is represented by a null value, so the equality test works for it.
        if (certStatus == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
        {
          revokedStatus = false;
        }
        else if (certStatus is RevokedStatus)
        {
          revokedStatus = true;
        }
        else if (certStatus is UnknownStatus)
        {
          // An unknown status is turned into an exception, which the catch below logs; the result
          // stays false.
          throw new Exception("Invalid certificate ID in response");
        }
        else
        {
          throw new Exception(string.Format("Unknown status {0}.", ocspResponse.Status));
        }
      }
      catch (Exception ex)
      {
        // Mismatched IDs and unknown statuses end up here; they are only logged at debug level.
        ocspVerifyFail = ex;
      }

      if (ocspVerifyFail != null)
      {
        this._log.Debug(string.Format("{0}.{1} - certificate revocation check failed: {2}", "SslTestMonitor", nameof(this.ProcessOcspResponse), ocspVerifyFail).ToString(CultureInfo.InvariantCulture));
      }

      return revokedStatus;
    }

    private static void StoreCertExtKeyUsage(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      // The framework's own text rendering is stored as-is, honoring the multi-line flag.
      currentMetric.KeyUsage = item.Format(multiLine);
    }

    private static void StoreCertExtAuthorityInformationAccess(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      // The certificate is parsed again with BouncyCastle to read the AIA extension as structured
      // access descriptions.
      var authorityInformationAccess = AuthorityInformationAccess.GetInstance(new X509CertificateParser().ReadCertificate(certificate.RawData).CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier(item.Oid.Value)).GetParsedValue().ToAsn1Object()).GetAccessDescriptions();

      // For formmating authorityInformationAccess to windows style
      StringBuilder buffer = new StringBuilder();
      for (int v = 0; v < authorityInformationAccess.Length; v++)
      {
        // Indexes are numbered from 1 and each entry becomes one block of the Windows-style text.
        string stringOutput = CreateWindowsFormattedAuthorityInfoAccessOutput(authorityInformationAccess[v].AccessMethod.Id, authorityInformationAccess[v].AccessLocation.Name.ToAsn1Object().ToString(), v + 1);
        buffer.AppendLine(stringOutput);
      }

      // If any access method is not in the dictionary, the formatter throws first, and this field
      // is left unset.
      currentMetric.AuthorityInformationAccess = buffer.ToString();
    }

    private static void StoreCertExtCRLDistributionPoints(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      // The CRL Distribution Points extension is read from a BouncyCastle copy of the certificate,
      // the same way as for AIA.
      var crlDPextension = new X509CertificateParser().ReadCertificate(certificate.RawData).CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier(item.Oid.Value));

      var distPtsArray = CrlDistPoint.GetInstance(crlDPextension.GetParsedValue().ToAsn1Object()).GetDistributionPoints();

      // For formmating CRLDistributionPoints to windows style
      StringBuilder buffer = new StringBuilder();
      int crlListIndex = 0;
      // The counter runs across all distribution points, so entries are numbered consecutively,
      // [1], [2] and so on.
      foreach (var dp in distPtsArray)
      {
        DistributionPointName dpn = dp.DistributionPointName;

        // looking for DistributionPointName.FullName
        if (dpn != null && dpn.PointType == DistributionPointName.FullName)
        {
          // Each name is read as an IA5 string, which fits the URI and DNS forms.
          GeneralName[] genNames = GeneralNames.GetInstance(dpn.Name).GetNames();

          for (int j = 0; j < genNames.Length; ++j)
          {
            Asn1Encodable asnEnc = DerIA5String.GetInstance(genNames[j].Name);

            // ++crlListIndex increments first, so numbering starts at 1.
            string stringOutput = CreateWindowsFormattedCRLDistributionPointListOutput(++crlListIndex, genNames[j].TagNo, asnEnc.ToAsn1Object().ToString());
            buffer.AppendLine(stringOutput);
          }
        }
      }

      currentMetric.CrlDistributionPoints = buffer.ToString();
    }

    private static void StoreCertExtAuthorityKeyIdentifier(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      // The key identifier's hex string loses its leading '#' and is split into pairs; for example
      // "a1b2c3" becomes "KeyID=a1 b2 c3".
      string v = new DerOctetString(AuthorityKeyIdentifier.GetInstance(new X509CertificateParser().ReadCertificate(certificate.RawData).CertificateStructure.TbsCertificate.Extensions.GetExtension(new DerObjectIdentifier(item.Oid.Value)).GetParsedValue().ToAsn1Object()).GetKeyIdentifier()).ToAsn1Object().ToString().TrimStart(new char[] { '#' });

      // Split the string into chunks of 2
      currentMetric.AuthorityKeyIdentifier = "KeyID=" + Regex.Replace(v, ".{2}", "$0 ").TrimEnd(new char[] { ' ' });
    }

    private static void StoreCertExtBasicConstraints(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      currentMetric.BasicConstraints = item.Format(multiLine);
    }

    private static void StoreCertExtSubjectAlternativeName(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      currentMetric.SubjectAlternativeName = item.Format(multiLine);
    }

    private static void StoreCertExtEnhancedKeyUsage(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      string result = item.Format(multiLine);

      if (result != null)
      {
        // The framework may render this OID as unknown, so that label is replaced with "Client
        // Authentication"; a null result leaves the field unset.
        currentMetric.EnhancedKeyUsage = result.Replace("Unknown Key Usage (1.3.6.1.5.5.7.3.2)", "Client Authentication (1.3.6.1.5.5.7.3.2)");
      }
    }

    private static void StoreCertExtSubjectKeyIdentifier(X509Certificate2 certificate, SslMetrics currentMetric, X509Extension item, bool multiLine)
    {
      currentMetric.SubjectKeyIdentifier = item.Format(multiLine);
    }

    private void SyncBouncyCastleTrustStoreWithMonoTrustStore(HashSet rootCerts)
    {
      // Mono kept the system roots in the user store (cert-sync); .NET on Linux has them in the machine store.
      foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
      {
      // Both the current-user and the machine Root stores are read, and every certificate found
      // becomes a trust anchor.
      X509Store rootStore = new X509Store(StoreName.Root, location);
      rootStore.Open(OpenFlags.ReadOnly);

      foreach (X509Certificate2 cert in rootStore.Certificates)
      {
        X509Certificate certificate = new X509CertificateParser().ReadCertificate(cert.RawData);
        // Anchors are created without name constraints.
        rootCerts.Add(new TrustAnchor(certificate, null));
      }
      }
    }

    private byte[] ToByteArray(Stream stream)
    {
      // The stream is read in chunks of BufferSize bytes until Read returns 0, so the body length
      // does not need to be known in advance.
      var byteArray = new byte[BufferSize];
      var memoryStream = new MemoryStream();

      int bytesRead;
      while ((bytesRead = stream.Read(byteArray, 0, byteArray.Length)) > 0)
      {
        memoryStream.Write(byteArray, 0, bytesRead);
      }

      return memoryStream.ToArray();
    }

    private void ValidateCertificateId(X509Certificate issuerCert, X509Certificate eeCert, CertificateID certificateId)
    {
      // The expected ID is rebuilt with the same SHA-1 method the request used.
      CertificateID check = new CertificateID(CertificateID.HashSha1, issuerCert, eeCert.SerialNumber);

      // The serial number must match, or the response is about a different certificate.
      if (!check.SerialNumber.Equals(certificateId.SerialNumber))
      {
        throw new Exception("Invalid certificate ID in response");
      }

      // The issuer name hash must also match; either mismatch throws, and the caller logs it as a
      // failed check.
      if (!Arrays.AreEqual(check.GetIssuerNameHash(), certificateId.GetIssuerNameHash()))
      {
        throw new Exception("Invalid certificate Issuer in response");
      }
    }

    private static void UpdateCertificatePath(X509Certificate certificateElement, List<string> certificatePath)
    {
      // An empty subject adds a null entry, so each certificate in the path still has exactly one
      // position in the list.
      if (string.IsNullOrEmpty(certificateElement.SubjectDN.ToString()))
      {
        // Insert an empty certificate for certificate with no common name.
        certificatePath.Add(null);
        return;
      }

      // Only the common name attribute is looked up; the first value found is used.
      var certSubject = certificateElement.SubjectDN.GetValueList(new DerObjectIdentifier(CertificateCommonNameOid));

      if (certSubject != null && certSubject.Count != 0)
      {
        // Insert the first available Common Name.
        certificatePath.Add(certSubject[0].ToString());
      }
      else
      {
        // If no Common Name is available, insert the DN starting from DC.
        string dn = certificateElement.SubjectDN.ToString();
        // Without a common name the DN components are reversed; for example,
        // "O=Org,DC=example,DC=com" becomes "DC=com,DC=example,O=Org".
        certificatePath.Add(string.Join(",", dn.Split(',').Reverse()));
      }
    }

    /// <summary>Contains the policy instance sent by the Hawk Agent Framework.</summary>
    private MonitorTestSessionPolicy _policy;

    /// <summary>Contains the logger passed by the Hawk Agent Framework.</summary>
    private ILog _log;

    #region PInvoke library import.

    /// <summary> CRL list full options defined in windows pInvoke.</summary>
    private static readonly string[] CRLListFullNameOptions = new string[] { "OtherName", "Rfc822Name", "DnsName", "URL", "DirectoryName", "EdiPartyName", "URL", "IPAddress", "RegisteredID" };

    /// <summary>
    /// Dictionary of authority information access method.
    /// </summary>
    private static readonly Dictionary<string, string> WindowsFormattedAuthorityInfoAccessOutput = new Dictionary<string, string>() { { "1.3.6.1.5.5.7.48.2", "Certification Authority Issuer" }, { "1.3.6.1.5.5.7.48.1", "On-line Certificate Status Protocol" } };
    #endregion

    #region ExtensionMethods and Private data members.

    /// <summary> Private member to store dictionary of certificate extension with its equivalent method name. </summary>
    private static Dictionary<string, Action<X509Certificate2, SslMetrics, X509Extension, bool>> StoreSslCertificateExtension = new Dictionary<string, Action<X509Certificate2, SslMetrics, X509Extension, bool>>
                                                                                                                                      {
                                                                                                                                        { "2.5.29.15", StoreCertExtKeyUsage },
                                                                                                                                        { "1.3.6.1.5.5.7.1.1", StoreCertExtAuthorityInformationAccess },
                                                                                                                                        { "2.5.29.32", StoreCertExtCertificatePolicies },
                                                                                                                                        { "2.5.29.31", StoreCertExtCRLDistributionPoints },
                                                                                                                                        { "2.5.29.35", StoreCertExtAuthorityKeyIdentifier },
                                                                                                                                        { "2.5.29.19", StoreCertExtBasicConstraints },
                                                                                                                                        { "2.5.29.17", StoreCertExtSubjectAlternativeName },
                                                                                                                                        { "2.5.29.37", StoreCertExtEnhancedKeyUsage },
                                                                                                                                        { "2.5.29.14", StoreCertExtSubjectKeyIdentifier }
                                                                                                                                      };

    #endregion ExtensionMethods and Private data members.

    #region CheckCertificateRevocation constants

    private const string AuthorityInfoAccess = "Authority Info Access";
    private const string AccessMethod = "Access Method";
    private const string AlternativeName = "Alternative Name";
    /// <summary>
    /// Looked for in the inner exception's message to detect an expired certificate in the chain.
    /// </summary>
    private const string CertificateBuildErrorExpiredCertificate = "expired";
    /// <summary>
    /// Exact text matched against the path builder's exception message to report an untrusted root.
    /// </summary>
    private const string CertificateBuildErrorUnTrustedRootCertError = "No issuer certificate for certificate in certification path found.";
    /// <summary>
    /// Chunk size in bytes used by ToByteArray.
    /// </summary>
    private const int BufferSize = 32768;

    private const string CertificatePolicy = "Certificate Policy";
    private const string CertificationAuthorityIssuer = "Certification Authority Issuer";
    /// <summary>
    /// Attribute OID of the common name in a distinguished name.
    /// </summary>
    private const string CertificateCommonNameOid = "2.5.4.3";
    private const string EnhancedKeyUsageClientAuthenticationOid = "Client Authentication (1.3.6.1.5.5.7.3.2)";
    private const string OnlineCertificateStatusProtocol = "On-line Certificate Status Protocol";
    private const string PolicyIdentifier = "Policy Identifier";
    private const string PolicyQualifierId = "Policy Qualifier Id";
    private const string PolicyQualifierIdCPS = "CPS";
    private const string PolicyQualifierIdUserNotice = "User Notice";
    private const string PolicyQualifierInfo = "Policy Qualifier Info";
    /// <summary>
    /// Content-Type of the OCSP POST; the next constant is sent as its Accept header.
    /// </summary>
    private const string OcspRequestContentType = "application/ocsp-request";
    private const string OcspResponseAcceptInfo = "application/ocsp-response";
    private const string x509StoreType = "Certificate/Collection";
    #endregion CheckCertificateRevocation constants
  }
}
