/*
 * Settings for CRL checking: cache-entry TTL, connection idle and download timeouts in Seconds, a
 * cap on concurrent downloads, and flags that enable the check and the cache.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    public interface ICrlPolicy
    {
        Seconds CrlCacheEntryTtlSec { get; }

        Seconds CrlConnectionIdleTimeoutSec { get; }

        Seconds CrlDownloadMaxTimeoutSec { get; }

        int     CrlDownloadMaxConcurrentRequests { get; }

        bool    IsCrlRevocationCheckEnabled { get; }

        bool    IsCrlCacheEnabled { get; }
    }
}
