/*
 * Details of a TLS certificate. ValidToUtc and DaysRemaining are nullable, and the chain is a list
 * of strings that starts empty.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class SslCertificateInfoModel
{
    public int Version { get; internal set; }
    public string Issuer { get; internal set; } = null!;
    public DateTime? ValidToUtc { get; internal set; }
    public int? DaysRemaining { get; internal set; }
    public string? HandshakeData { get; internal set; }
    public IReadOnlyList<string> CertificateChain { get; internal set; }= Array.Empty<string>();
}
