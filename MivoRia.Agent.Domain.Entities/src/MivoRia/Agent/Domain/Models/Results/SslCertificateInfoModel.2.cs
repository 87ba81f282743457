/*
 * Summary of a server certificate: version, issuer, expiry, days left, handshake text and chain
 * entries as strings. Expiry and days remaining are nullable, and the chain defaults to empty.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Results
{
    public class SslCertificateInfoModel
    {
        public int Version { get; internal set; }

        public string Issuer { get; internal set; }

        public DateTime? ValidToUtc { get; internal set; }

        public int? DaysRemaining { get; internal set; }

        public string HandshakeData { get; internal set; }

        public IReadOnlyList<string> CertificateChain { get; internal set; } = Array.Empty<string>();
    }
}
