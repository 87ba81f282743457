using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Returns true only when a CRL signed by the PEM issuer lists the PEM certificate; callers read
    /// IsCrlRevocationCheckEnabled first.
    /// </summary>
    public interface ICrlCertRevocationChecker : System.IDisposable
    {
        bool IsCertRevokedByCrl(string pemCertString, string pemIssuerString, string uniqueLogId, CancellationToken cancellationToken);

        bool IsCrlRevocationCheckEnabled { get; }
    }
}
