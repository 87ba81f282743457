/*
 * Builds a CRL-based certificate revocation checker from a host context. A policy built from the
 * host configuration is handed to both the downloader and the checker, so they share one instance.
 * The checker also receives a freshly created cache manager and the host logger.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class CrlCertRevocationCheckerFactory : ICrlCertRevocationCheckerFactory
{
    public ICrlCertRevocationChecker Create(ITestMonitorHostContext hostContext)
    {
        // Fails fast with ArgumentNullException before Configuration or Logger is read.
        ArgumentNullException.ThrowIfNull(hostContext, nameof(hostContext));

        // The policy must exist first because the downloader's constructor takes it.
        var crlPolicy = CreateCrlPolicy(hostContext.Configuration);
        // Each Create call makes a new cache manager instance rather than reusing one.
        var crlCacheManager = CreateCrlCacheManager();
        var crlDownloader = CreateCrlDownloader(crlPolicy);

        return CreateCrlRevocationChecker(hostContext.Logger, crlDownloader, crlCacheManager, crlPolicy);
    }

    private ICrlCacheManager CreateCrlCacheManager()
    {
        return new CrlCacheManager();
    }

    private ICrlPolicy CreateCrlPolicy(ITestMonitorPolicy monitorPolicy)
    {
        return new CrlPolicy(monitorPolicy);
    }

    private ICrlDownloader CreateCrlDownloader(ICrlPolicy crlPolicy)
    {
        return new CrlDownloader(crlPolicy);
    }

    private ICrlCertRevocationChecker CreateCrlRevocationChecker(
        ILoggerServices logServices,
        ICrlDownloader crlDownloader,
        ICrlCacheManager crlCacheManager,
        ICrlPolicy crlPolicy
    )
    {
        return new CrlCertRevocationChecker(logServices, crlDownloader, crlCacheManager, crlPolicy);
    }
}
