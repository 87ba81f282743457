/*
 * Windows data provider that builds X509 chains under the session policy and copies recognised
 * certificate extensions into an SslMetrics as formatted text. The policy passed to the
 * constructor supplies the revocation mode, the revocation flag, the retrieval timeout and the
 * choice of single-line or multi-line formatting for every call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  /// <summary>
  /// Windows specific data provider to extend/trim the custom logic for the platform.
  /// </summary>
  internal class WindowsSslDataProvider : ISslDataProvider
  {
    private MonitorTestSessionPolicy _policy;
    private ILog _log;

    public WindowsSslDataProvider(MonitorTestSessionPolicy policy, ILog log)
    {
      _policy = policy;
      _log = log;
    }

    public Tuple<X509Chain, Boolean> BuildCertificateChain(SslMetrics CurrentMetric, X509Certificate2 certificate, X509Certificate2Collection extraCertificates = null)
    {
      X509Chain certificateChain = new X509Chain();
      // Revocation mode, flag and URL fetch timeout all come from the policy, so a session that
      // disables checking gets NoCheck here.
      certificateChain.ChainPolicy.RevocationMode = _policy.RevocationMode;
      certificateChain.ChainPolicy.RevocationFlag = _policy.RevocationFlag;
      certificateChain.ChainPolicy.UrlRetrievalTimeout = _policy.UrlRetrievalTimeout;
      // Validity is judged at the local current time of the call.
      certificateChain.ChainPolicy.VerificationTime = DateTime.Now;

      if (extraCertificates != null)
      {
        // Extra certificates are only offered to the chain builder as candidates for intermediate
        // links; they do not make a certificate trusted.
        certificateChain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
      }

      // The result of Build is returned alongside the chain instead of being thrown, so a caller
      // reads ChainStatus on the chain to learn why a result is false.
      Boolean chainBuildResult = certificateChain.Build(certificate);
      return new Tuple<X509Chain, Boolean>(certificateChain, chainBuildResult);
    }

    public void StoreCertificateExtensions(X509Certificate2 cert, SslMetrics CurrentMetric)
    {
      Boolean formatMultiline = _policy.FormatMultiLine;

      X509ExtensionEnumerator enumerator = cert.Extensions.GetEnumerator();
      while (enumerator.MoveNext())
      {
        X509Extension extension = enumerator.Current;
        // The dotted OID value is matched first; the friendly-name labels match only when Value is
        // null, since FriendlyName is used only then.
        switch (extension.Oid.Value ?? extension.Oid.FriendlyName)
        {
          case "Key Usage":
          case "2.5.29.15":
            // Each case overwrites its field, so if an extension appears twice the last one is
            // kept, and extensions not listed are ignored.
            CurrentMetric.KeyUsage = extension.Format(formatMultiline);
            break;
          case "Authority Information Access":
          case "1.3.6.1.5.5.7.1.1":
            CurrentMetric.AuthorityInformationAccess = extension.Format(formatMultiline);
            break;
          case "Certificate Policies":
          case "2.5.29.32":
            CurrentMetric.CertificatePolicies = extension.Format(formatMultiline);
            break;
          case "CRL Distribution Points":
          case "2.5.29.31":
            CurrentMetric.CrlDistributionPoints = extension.Format(formatMultiline);
            break;
          case "Authority Key Identifier":
          case "2.5.29.35":
            CurrentMetric.AuthorityKeyIdentifier = extension.Format(formatMultiline);
            break;
          case "Basic Constraints":
          case "2.5.29.19":
            CurrentMetric.BasicConstraints = extension.Format(formatMultiline);
            break;
          case "Subject Alternative Name":
          case "2.5.29.17":
            CurrentMetric.SubjectAlternativeName = extension.Format(formatMultiline);
            break;
          case "Enhanced Key Usage":
          case "2.5.29.37":
            CurrentMetric.EnhancedKeyUsage = extension.Format(formatMultiline);
            break;
          case "Subject Key Identifier":
          case "2.5.29.14":
            CurrentMetric.SubjectKeyIdentifier = extension.Format(formatMultiline);
            break;
        }
      }
    }
  }
}
