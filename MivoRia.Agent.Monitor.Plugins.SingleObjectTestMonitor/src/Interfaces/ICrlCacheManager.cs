/*
 * Disposable string-keyed cache for revocation verdicts and parsed BouncyCastle X509Crl objects.
 * Each entry is added with its own TTL in Seconds, and TryGetCrl also reports the remaining TTL.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using Org.BouncyCastle.X509;
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICrlCacheManager : IDisposable
    {
        bool TryGetRevocationStatus(string key, out bool isRevoked);

        void AddOrUpdateRevocationStatus(string key, bool isRevoked, Seconds entryTtl);

        bool TryGetCrl(string key,
                       out X509Crl crl, out Seconds remainingTtl);

        void AddOrUpdateCrl(string key, X509Crl crl, Seconds entryTtl);
    }
}
