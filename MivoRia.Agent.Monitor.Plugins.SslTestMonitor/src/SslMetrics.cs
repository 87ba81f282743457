/*
 * Carries the certificate details and validation outcome of one SSL check and exposes them as a
 * keyed metric dictionary. MetricData builds the store only on its first read, while MetricsStore
 * is still null. It reads base.MetricData, which must leave MetricsStore created, then adds one
 * entry for each field that is set. Unset fields are skipped, judged by type: null references,
 * null or empty strings, DateTime.MinValue dates and empty lists; IsValid is always written. Later
 * reads return the cached store, so fields must be filled before MetricData is first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  internal class SslMetrics : MetricItem
  {
    public Byte? VersionNumber { get; set; }

    public Byte[] SerialNumber { get; set; }

    public String SignatureAlgorithm { get; set; }

    public String Issuer { get; set; }

    public String Subject { get; set; }

    /// <summary>
    /// DateTime.MinValue is the unset marker, and MetricData leaves the valid-from entry out while
    /// it holds that value.
    /// </summary>
    public DateTime ValidFrom { get; set; } = DateTime.MinValue;

    public DateTime ValidTo { get; set; } = DateTime.MinValue;

    public Byte[] PublicKey { get; set; }

    public Byte[] PublicKeyParameters { get; set; }

    public String AuthorityKeyIdentifier { get; set; }

    public String SubjectKeyIdentifier { get; set; }

    public String SubjectAlternativeName { get; set; }

    public String EnhancedKeyUsage { get; set; }

    public String CrlDistributionPoints { get; set; }

    public String CertificatePolicies { get; set; }

    public String AuthorityInformationAccess { get; set; }

    public String KeyUsage { get; set; }

    public String BasicConstraints { get; set; }

    public String Thumbprint { get; set; }

    public List<String> CertificationPath { get; set; }

    public Boolean IsValid { get; set; }

    /// <summary>
    /// Starts empty rather than null so MetricData can call Any() without a null check; assigning
    /// null would make that call throw.
    /// </summary>
    public IDictionary<String, List<String>> StatusCodes { get; set; } = new Dictionary<String, List<String>>();

    /// <summary>
    /// Has no initializer and may stay null, so MetricData guards it with a null-conditional Count
    /// check.
    /// </summary>
    public List<String> ExpectedThumbprints { get; set; }

    public List<String> ActualThumbprints { get; set; } = new List<String>();

    public List<String> ExpectedPublicKeys { get; set; }

    public List<String> ActualPublicKeys { get; set; } = new List<String>();

    public override IReadOnlyDictionary<String, Object> MetricData
    {
      get
      {
        // This guard makes the dictionary get built once, so writes to properties after the first
        // read never reach the cached store.
        if (MetricsStore == null)
        {
          // Read first because the writes below index into MetricsStore and assume the base getter
          // has created it.
          var baseData = base.MetricData;

          if (VersionNumber.HasValue)
          {
            MetricsStore["cp-ssl.results.version-number"] = VersionNumber;
          }
          if (SerialNumber != null)
          {
            MetricsStore["cp-ssl.results.serial-number"] = SerialNumber;
          }
          if (!String.IsNullOrEmpty(SignatureAlgorithm))
          {
            MetricsStore["cp-ssl.results.signature-algorithm"] = SignatureAlgorithm;
          }
          if (!String.IsNullOrEmpty(Issuer))
          {
            MetricsStore["cp-ssl.results.issuer"] = Issuer;
          }
          if (!String.IsNullOrEmpty(Subject))
          {
            MetricsStore["cp-ssl.results.subject"] = Subject;
          }
          if (ValidFrom != DateTime.MinValue)
          {
            MetricsStore["cp-ssl.results.valid-from"] = ValidFrom;
          }
          if (ValidTo != DateTime.MinValue)
          {
            MetricsStore["cp-ssl.results.valid-to"] = ValidTo;
          }
          if (PublicKey != null)
          {
            MetricsStore["cp-ssl.results.public-key"] = PublicKey;
          }
          if (PublicKeyParameters != null)
          {
            MetricsStore["cp-ssl.results.public-key-parameters"] = PublicKeyParameters;
          }
          if (!String.IsNullOrEmpty(AuthorityKeyIdentifier))
          {
            MetricsStore["cp-ssl.results.authority-key-identifier"] = AuthorityKeyIdentifier;
          }
          if (!String.IsNullOrEmpty(SubjectKeyIdentifier))
          {
            MetricsStore["cp-ssl.results.subject-key-identifier"] = SubjectKeyIdentifier;
          }
          if (!String.IsNullOrEmpty(SubjectAlternativeName))
          {
            MetricsStore["cp-ssl.results.subject-alternative-name"] = SubjectAlternativeName;
          }
          if (!String.IsNullOrEmpty(EnhancedKeyUsage))
          {
            MetricsStore["cp-ssl.results.enhanced-key-usage"] = EnhancedKeyUsage;
          }
          if (!String.IsNullOrEmpty(CrlDistributionPoints))
          {
            MetricsStore["cp-ssl.results.crl-distribution-points"] = CrlDistributionPoints;
          }
          if (!String.IsNullOrEmpty(CertificatePolicies))
          {
            MetricsStore["cp-ssl.results.certificate-policies"] = CertificatePolicies;
          }
          if (!String.IsNullOrEmpty(AuthorityInformationAccess))
          {
            MetricsStore["cp-ssl.results.authority-information-access"] = AuthorityInformationAccess;
          }
          if (!String.IsNullOrEmpty(KeyUsage))
          {
            MetricsStore["cp-ssl.results.key-usage"] = KeyUsage;
          }
          if (!String.IsNullOrEmpty(BasicConstraints))
          {
            MetricsStore["cp-ssl.results.basic-constraints"] = BasicConstraints;
          }
          if (!String.IsNullOrEmpty(Thumbprint))
          {
            MetricsStore["cp-ssl.results.thumbprint"] = Thumbprint;
          }
          // Emitted only when the list has at least one element; a null list and an empty list are
          // both skipped by the null-conditional Count check.
          if (CertificationPath?.Count > 0)
          {
            MetricsStore["cp-ssl.results.certification-path"] = CertificationPath;
          }

          // Written every time, so an IsValid that was never set reports false rather than being
          // left out.
          MetricsStore["cp-ssl.results.is-certificate-valid"] = IsValid;

          if (StatusCodes.Any())
          {
            MetricsStore["cp-ssl.results.certificate-status-codes"] = StatusCodes;
          }

          if (ActualThumbprints.Any())
          {
            MetricsStore["cp-ssl.results.thumbprint-actual"] = ActualThumbprints;
          }

          if (ActualPublicKeys.Any())
          {
            MetricsStore["cp-ssl.results.public-key-actual"] = ActualPublicKeys;
          }

          // Pinned values are published under the same key names as the policy capabilities, so
          // the results carry the expected and actual lists side by side.
          if (ExpectedThumbprints?.Count > 0)
          {
            MetricsStore["cp-ssl.pinned-thumbprints"] = ExpectedThumbprints;
          }

          if (ExpectedPublicKeys?.Count > 0)
          {
            MetricsStore["cp-ssl.pinned-public-keys"] = ExpectedPublicKeys;
          }
        }

        // Returns the cached store on every read; the cast needs the runtime type of MetricsStore
        // to implement IReadOnlyDictionary<string, object>, or it throws InvalidCastException.
        return (IReadOnlyDictionary<string, object>)MetricsStore;
      }
    }
  }
}
