using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;

/// <summary>
/// CRL fallback settings read from the monitor policy by property name; a missing or malformed setting takes its
/// default (check and cache on, one hour cache, 10 s download limit, 60 s idle connections, 4 parallel downloads).
/// </summary>
internal class CrlPolicy : ICrlPolicy
{
    private readonly ITestMonitorPolicy _monitorPolicy;

    public CrlPolicy(ITestMonitorPolicy monitorPolicy)
    {
        _monitorPolicy = monitorPolicy ?? throw new ArgumentNullException(nameof(monitorPolicy));
    }

    public Seconds CrlCacheEntryTtlSec => new Seconds(ReadInt(nameof(CrlCacheEntryTtlSec), 3600));

    public Seconds CrlConnectionIdleTimeoutSec => new Seconds(ReadInt(nameof(CrlConnectionIdleTimeoutSec), 60));

    public Seconds CrlDownloadMaxTimeoutSec => new Seconds(ReadInt(nameof(CrlDownloadMaxTimeoutSec), 10));

    public int CrlDownloadMaxConcurrentRequests => ReadInt(nameof(CrlDownloadMaxConcurrentRequests), 4);

    public bool IsCrlRevocationCheckEnabled => ReadBool(nameof(IsCrlRevocationCheckEnabled), true);

    public bool IsCrlCacheEnabled => ReadBool(nameof(IsCrlCacheEnabled), true);

    private int ReadInt(string name, int fallback) => int.TryParse(_monitorPolicy[name], out var value) ? value : fallback;

    private bool ReadBool(string name, bool fallback) => bool.TryParse(_monitorPolicy[name], out var value) ? value : fallback;
}
