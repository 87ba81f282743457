using System.Collections.Concurrent;
using Time = MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Org.BouncyCastle.X509;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

/// <summary>
/// Coordinator for CRL-based revocation status determination. It orchestrates CRL caching and downloading by using
/// specialized components. Concurrent calls may occur.
/// </summary>
internal class CrlCertRevocationChecker : ICrlCertRevocationChecker
{
    #region Fields

    /// <summary>
    /// A certificate is treated as not revoked unless a CRL proves otherwise.
    /// </summary>
    private const bool DefaultIsRevokedState = false;

    private readonly string _instanceId;
    private readonly ILog _log;
    private readonly ICrlDownloader _crlDownloader;
    private readonly ICrlCacheManager _crlCacheManager;
    private readonly ICrlPolicy _crlPolicy;

    private readonly ConcurrentDictionary<string, RefCountedSemaphore> _cdpDownloadLocks;

    #endregion Fields

    #region Constructor

    public CrlCertRevocationChecker(
        ILoggerServices logServices,
        ICrlDownloader crlDownloader,
        ICrlCacheManager crlCacheManager,
        ICrlPolicy crlPolicy)
    {
        _log = logServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(logServices));
        _crlDownloader = crlDownloader ?? throw new ArgumentNullException(nameof(crlDownloader));
        _crlCacheManager = crlCacheManager ?? throw new ArgumentNullException(nameof(crlCacheManager));
        _crlPolicy = crlPolicy ?? throw new ArgumentNullException(nameof(crlPolicy));
        _cdpDownloadLocks = new ConcurrentDictionary<string, RefCountedSemaphore>();
        _instanceId = Guid.NewGuid().ToString("N").Substring(0, 8);
        _log.Debug($"[{_instanceId}]{nameof(CrlCertRevocationChecker)} - Created new instance. " +
                   $"IsCrlRevocationCheckEnabled={_crlPolicy.IsCrlRevocationCheckEnabled}, IsCrlCacheEnabled={_crlPolicy.IsCrlCacheEnabled}, " +
                   $"CrlCacheEntryTtlSec={_crlPolicy.CrlCacheEntryTtlSec}, CrlCacheManagerHashCode={_crlCacheManager.GetHashCode()}.");
    }

    #endregion Constructor

    #region Public Methods

    public bool IsCrlRevocationCheckEnabled => _crlPolicy.IsCrlRevocationCheckEnabled;

    /// <summary>
    /// Checks whether the given certificate string is revoked using CRLs.
    /// It supports both "client" and "server" certs by checking the CDP field of the given cert. Only a CRL signed
    /// by the given issuer counts; any other makes the check fail.
    /// </summary>
    public bool IsCertRevokedByCrl(string certificateString, string issuerCertificateString, string uniqueLogId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(certificateString)) throw new ArgumentNullException(nameof(certificateString));

        var logPrefix = $"[{uniqueLogId}][{_instanceId}]{nameof(CrlCertRevocationChecker)}.{nameof(IsCertRevokedByCrl)} - ";
        var isEndEntityCertRevoked = DefaultIsRevokedState;

        try
        {
            _log.Debug($"{logPrefix}Converting PEM cert to Bouncy Castle X509Certificate");
            var endEntityCertificate = CrlUtility.GetX509CertificateFromPemString(certificateString);
            var revocationStatusKey = CrlUtility.GetRevocationStatusCacheKey(endEntityCertificate);

            // Status hits skip both the CRL lookup and the download. A cached result stays valid
            // until its TTL ends, even if the CRL is updated sooner.
            if (_crlCacheManager.TryGetRevocationStatus(revocationStatusKey, out var isRevokedCached))
            {
                // End-Cert has been checked before, cached value is returned.
                _log.Debug($"{logPrefix}Existing cache entry ({revocationStatusKey}) found with status: {(isRevokedCached ? "Revoked" : "Valid")}.");
                return isRevokedCached;
            }

            _log.Debug($"{logPrefix}No cached revocation status entry ({revocationStatusKey}) found. Proceeding to resolve CDP URI.");

            var cdpUri = CrlUtility.GetCdpUri(endEntityCertificate);
            // Without a CDP URI the certificate is reported as not revoked, and the result is not
            // cached, so it is re-parsed on every call.
            if (cdpUri is null)
            {
                _log.Debug($"{logPrefix}No valid CRL Distribution Point URI found in the certificate.");
                return false;
            }

            _log.Debug($"{logPrefix}Resolved CDP URI: {cdpUri}.");
            var crl = GetCrl(cdpUri, logPrefix, cancellationToken, out Time.Seconds cacheEntryTtl);

            _log.Debug($"{logPrefix}Performing revocation check using CRL.");
            crl.Verify(CrlUtility.GetX509CertificateFromPemString(issuerCertificateString).GetPublicKey());
            isEndEntityCertRevoked = CrlUtility.IsRevokedByCrl(crl, endEntityCertificate);

            // Add new Revocation-Status-Key entry to the cache
            if (_crlPolicy.IsCrlCacheEnabled && cacheEntryTtl > Time.Seconds.MinValue)
            {
                _crlCacheManager.AddOrUpdateRevocationStatus(revocationStatusKey, isEndEntityCertRevoked, cacheEntryTtl);
            }

            var isRevokedCachedStr = isEndEntityCertRevoked ? "Revoked" : "Valid";
            _log.Debug($"{logPrefix}Added new revocation status entry ({revocationStatusKey}) with status: {isRevokedCachedStr} and TTL: {cacheEntryTtl}sec, to CRL cache.");
        }
        catch (Exception ex)
        {
            var exceptionMsg = $"{nameof(IsCertRevokedByCrl)}: Error while performing revocation check on end-entity certificate via CRL.";
            _log.Debug(logPrefix + exceptionMsg, ex);
            throw new CrlRevocationCheckException(exceptionMsg, ex);
        }

        return isEndEntityCertRevoked;
    }

    /// <summary>
    /// This instance disposes the injected cache manager and downloader, so it owns them. They must
    /// not be shared with anything that outlives it.
    /// </summary>
    public void Dispose()
    {
        _log.Debug($"[{_instanceId}]{nameof(CrlCertRevocationChecker)} - Disposing instance.");
        _crlCacheManager?.Dispose();
        _crlDownloader?.Dispose();
    }

    #endregion Public Methods

    #region Private Methods

    private X509Crl GetCrl(Uri cdpUri, string logPrefix, CancellationToken cancellationToken, out Time.Seconds cacheEntryTtl)
    {
        // Key that groups certificates sharing a distribution point, so the CRL cache and the
        // per-CDP download lock are shared by every certificate pointing at the same URI.
        var cdpCacheKey = CrlUtility.GetCdpCacheKey(cdpUri);

        // When CRL caching is disabled, bypass it entirely: no cache lookup, no cache update, and no per-CDP download lock.
        // The per-CDP lock exists to serialize downloads of the same CDP URI and relies on the cache being populated after
        // the first download; with the cache disabled it would only add contention without any benefit, since each check
        // would still download anyway.
        if (!_crlPolicy.IsCrlCacheEnabled)
        {
            _log.Debug($"{logPrefix}{nameof(_crlPolicy.IsCrlCacheEnabled)}=false. Bypassing CRL cache entirely for ({cdpCacheKey}); a fresh download will always occur.");
            // The TTL is still produced here, but the caller does not use it for the
            // revocation-status cache while caching is disabled.
            return DownloadAndPrepareCrl(cdpUri, cdpCacheKey, logPrefix, cancellationToken, out cacheEntryTtl);
        }

        // Fast path outside any lock for the common case where the CRL is already in the cache.
        if (TryGetCachedCrl(cdpCacheKey, logPrefix, out var cachedCrl, out cacheEntryTtl))
            return cachedCrl!;

        _log.Debug($"{logPrefix}No cached CRL found (pre-lock check) for ({cdpCacheKey}). Acquiring per-CDP download lock (locks tracked: {_cdpDownloadLocks.Count}).");

        // Acquire a per-key lock so that only one thread downloads a given CDP at a time while other threads wait.
        var downloadLockRef = AcquireCdpDownloadLock(cdpCacheKey);
        try
        {
            // If the wait is cancelled it throws before the inner try. Release is then skipped,
            // which is correct because nothing was acquired, and the outer finally still drops the
            // ref-count.
            downloadLockRef.Semaphore.Wait(cancellationToken);
            try
            {
                _log.Debug($"{logPrefix}Acquired download lock for ({cdpCacheKey}).");

                // Double-check the cache: a previous holder of this lock may have just populated the entry.
                if (TryGetCachedCrl(cdpCacheKey, logPrefix, out cachedCrl, out cacheEntryTtl))
                {
                    _log.Debug($"{logPrefix}Post-lock cache check found a CRL for ({cdpCacheKey}) that was populated by another thread while waiting for the lock. Download avoided.");
                    return cachedCrl!;
                }

                _log.Debug($"{logPrefix}Post-lock cache check still missed for ({cdpCacheKey}). This thread will perform the download.");
                var downloadedCrl = DownloadAndPrepareCrl(cdpUri, cdpCacheKey, logPrefix, cancellationToken, out cacheEntryTtl);

                // NOTE: The cache is thread safe but does not guarantee "one download per key at a time" across
                // callers, which is why the per-CDP download lock around this block is required to prevent
                // duplicate downloads for the same CDP.
                if (cacheEntryTtl > Time.Seconds.MinValue)
                {
                    _crlCacheManager.AddOrUpdateCrl(cdpCacheKey, downloadedCrl, cacheEntryTtl);
                    _log.Debug($"{logPrefix}Added new CDP CRL cache entry ({cdpCacheKey}) with TTL: {cacheEntryTtl}sec.");
                }
                else
                {
                    _log.Debug($"{logPrefix}Computed cacheEntryTtl <= 0 for ({cdpCacheKey}); CRL was NOT added to cache, so the next check for this CDP will download again immediately.");
                }

                return downloadedCrl;
            }
            finally
            {
                downloadLockRef.Semaphore.Release();
                _log.Debug($"{logPrefix}Released download lock for ({cdpCacheKey}). ThreadId={Environment.CurrentManagedThreadId}.");
            }
        }
        finally
        {
            // Decrements the ref-count of this lock and, if it reaches zero here, removes it from the dictionary and disposes it.
            ReturnCdpDownloadLock(cdpCacheKey, downloadLockRef);
        }
    }

    private bool TryGetCachedCrl(string cdpCacheKey, string logPrefix, out X509Crl? cachedCrl, out Time.Seconds remainingCrlCacheTtl)
    {
        if (_crlCacheManager.TryGetCrl(cdpCacheKey, out cachedCrl, out remainingCrlCacheTtl))
        {
            _log.Debug($"{logPrefix}Existing CDP CRL cache entry ({cdpCacheKey}) found. Remaining TTL: {remainingCrlCacheTtl}sec.");
            return true;
        }

        _log.Debug($"{logPrefix}No existing CDP CRL cache entry found for ({cdpCacheKey}).");
        return false;
    }

    private X509Crl DownloadAndPrepareCrl(Uri cdpUri, string cdpCacheKey, string logPrefix, CancellationToken cancellationToken, out Time.Seconds cacheEntryTtl)
    {
        _log.Debug($"{logPrefix}Downloading Certificate Revocation List from {cdpCacheKey}.");
        var downloadedCrlBytes = _crlDownloader.Download(cdpUri, cancellationToken);
        _log.Debug($"{logPrefix}Downloaded {downloadedCrlBytes?.Length ?? 0} bytes from {cdpCacheKey}.");

        var crl = CrlUtility.ParseCrlBytes(downloadedCrlBytes);
        var crlNextUpdate = CrlUtility.GetNextUpdateTimeFromCrl(crl);

        cacheEntryTtl = GetEffectiveCacheEntryTtl(crlNextUpdate, _crlPolicy.CrlCacheEntryTtlSec, logPrefix, cdpCacheKey);

        return crl;
    }

    /// <summary>
    /// Computes the effective cache entry TTL: the minimum of the CRL's NextUpdate field and the policy's CrlCacheEntryTtlSec field.
    /// </summary>
    private Time.Seconds GetEffectiveCacheEntryTtl(DateTime? crlNextUpdate, Time.Seconds defaultCacheEntryTtl, string logPrefix, string cdpCacheKey)
    {
        var policyTtlSec = (long)defaultCacheEntryTtl;

        if (!crlNextUpdate.HasValue)
        {
            _log.Debug($"{logPrefix}CRL for ({cdpCacheKey}) has no NextUpdate field. Using policy CrlCacheEntryTtlSec={policyTtlSec}sec as the effective cache TTL.");
            return defaultCacheEntryTtl;
        }

        // A value of kind Unspecified is treated as local time by ToUniversalTime.
        var expiration = crlNextUpdate.Value.Kind == DateTimeKind.Utc
            ? crlNextUpdate.Value
            : crlNextUpdate.Value.ToUniversalTime();

        // The cast truncates toward zero, so 59.9s becomes 59.
        var ttlSecUntilCrlExpiration = (long)(expiration - DateTime.UtcNow).TotalSeconds;
        // The result is clamped to the range 0 to the policy TTL. For example, with NextUpdate
        // 600s away and a policy of 3600s, the TTL is 600. A NextUpdate already 120s in the past
        // gives -120, which becomes 0.
        var effectiveCacheEntryTtlSec = Math.Max(0L, Math.Min(ttlSecUntilCrlExpiration, policyTtlSec));

        if (ttlSecUntilCrlExpiration < policyTtlSec)
        {
            _log.Debug($"{logPrefix}CRL for ({cdpCacheKey}) NextUpdate ({expiration:o}) yields a TTL of {ttlSecUntilCrlExpiration}sec, which is SHORTER than the " +
                       $"policy CrlCacheEntryTtlSec={policyTtlSec}sec. Effective cache TTL capped to {effectiveCacheEntryTtlSec}sec because of the CRL's own NextUpdate field.");
        }
        else
        {
            _log.Debug($"{logPrefix}CRL for ({cdpCacheKey}) NextUpdate ({expiration:o}) yields a TTL of {ttlSecUntilCrlExpiration}sec. " +
                       $"Using policy CrlCacheEntryTtlSec={policyTtlSec}sec as the effective cache TTL: {effectiveCacheEntryTtlSec}sec.");
        }

        return new Time.Seconds(effectiveCacheEntryTtlSec);
    }

    /// <summary>
    /// Atomically fetches or creates the per-CDP lock entry and increments its ref-count under the entry's monitor lock.
    /// An entry that has already been retired by ReturnCdpDownloadLock is skipped and the lookup is retried.
    /// </summary>
    private RefCountedSemaphore AcquireCdpDownloadLock(string cdpCacheKey)
    {
        while (true)
        {
            // GetOrAdd can hand back an entry that ReturnCdpDownloadLock has just retired but not
            // yet removed. Its semaphore is already disposed, so the loop retries until it gets a
            // live entry or creates a new one.
            var refCountedSemaphore = _cdpDownloadLocks.GetOrAdd(cdpCacheKey, _ => new RefCountedSemaphore());
            lock (refCountedSemaphore)
            {
                if (refCountedSemaphore.IsRetired)
                    continue;

                // The count rises before the caller waits on the semaphore. Waiting threads
                // therefore keep the count above zero, and the semaphore cannot be disposed
                // underneath them.
                refCountedSemaphore.RefCount++;
                return refCountedSemaphore;
            }
        }
    }

    /// <summary>
    /// Decrements the ref-count of the per-CDP download lock; if it reaches zero, the entry is marked as retired,
    /// removed from the dictionary and its semaphore is disposed.
    /// </summary>
    private void ReturnCdpDownloadLock(string cdpCacheKey, RefCountedSemaphore entry)
    {
        lock (entry)
        {
            entry.RefCount--;

            if (entry.RefCount > 0)
                return;

            // The entry is retired under its own monitor before removal. Any thread that obtained
            // it from GetOrAdd meanwhile sees the flag in AcquireCdpDownloadLock and retries
            // instead of using a disposed semaphore.
            entry.IsRetired = true;

            // This removes the pair only if the key still maps to this exact entry. A newer entry
            // for the same key is never removed by mistake.
            _ = _cdpDownloadLocks.TryRemove(new KeyValuePair<string, RefCountedSemaphore>(cdpCacheKey, entry));

            entry.Semaphore.Dispose();
        }
    }

    #endregion Private Methods

    #region RefCountedSemaphore Class

    /// <summary>
    /// This pairs a one-slot semaphore with a reference count, so an entry lives in the dictionary
    /// only while some caller holds or waits on it.
    /// </summary>
    private class RefCountedSemaphore
    {
        /// <summary>
        /// Accessed under the entry's own monitor lock, which is why a plain field is used here.
        /// </summary>
        public int RefCount;

        /// <summary>
        /// Set by ReturnCdpDownloadLock to indicate that the entry is no longer stored in the dictionary
        /// and that its semaphore has been disposed. Accessed under the entry's own monitor lock.
        /// </summary>
        public bool IsRetired;

        public readonly SemaphoreSlim Semaphore = new(1, 1);
    }

    #endregion RefCountedSemaphore Class
}
