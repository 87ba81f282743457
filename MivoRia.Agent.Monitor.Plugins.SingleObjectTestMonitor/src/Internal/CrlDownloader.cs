/*
 * Downloads CRL bytes over one shared HttpClient that has cookies and redirects turned off. Each
 * call links the caller's token with a fixed timeout, waits for a slot on a semaphore that limits
 * how many downloads run at once, and blocks until the GET finishes. Dispose releases both the
 * client and the semaphore.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using Time = MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;

/// <summary>
/// Downloads CRLs from CRL Distribution Points (CDPs) using a shared SocketsHttpHandler
/// with connection pooling and limited concurrency.
/// </summary>
internal class CrlDownloader : ICrlDownloader
{
    #region Fields

    private readonly HttpClient _httpClient;
    private readonly SemaphoreSlim _downloadThrottle;
    /// <summary>
    /// Passed to CancelAfter on each call's linked token, so it bounds the wait for a throttle slot
    /// and the HTTP request together, not each one separately.
    /// </summary>
    private readonly TimeSpan _downloadTimeout;

    #endregion Fields

    public CrlDownloader(ICrlPolicy crlPolicy)
    {
        ArgumentNullException.ThrowIfNull(crlPolicy, nameof(crlPolicy));

        _downloadTimeout = ValidateTimeout(crlPolicy.CrlDownloadMaxTimeoutSec, nameof(crlPolicy.CrlDownloadMaxTimeoutSec));
        var connectionIdleTimeout = ValidateTimeout(crlPolicy.CrlConnectionIdleTimeoutSec, nameof(crlPolicy.CrlConnectionIdleTimeoutSec));

        var maxConcurrentDownloads = crlPolicy.CrlDownloadMaxConcurrentRequests;
        if (maxConcurrentDownloads <= 0)
            throw new ArgumentOutOfRangeException(nameof(crlPolicy.CrlDownloadMaxConcurrentRequests), "Max concurrent downloads must be positive.");

        var handler = new SocketsHttpHandler
        {
            PooledConnectionIdleTimeout = connectionIdleTimeout,
            UseCookies = false,             // CRL downloads don't need cookies
            AllowAutoRedirect = false,      // CDPs shouldn't redirect
        };

        _httpClient = new HttpClient(handler);
        _downloadThrottle = new SemaphoreSlim(maxConcurrentDownloads, maxConcurrentDownloads);
    }

    public byte[] Download(Uri cdpUri, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(cdpUri, nameof(cdpUri));
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(_downloadTimeout);

        // Release only when Wait succeeded: if Wait throws on timeout or cancellation, no slot was
        // taken, and releasing would raise the count above its maximum and throw
        // SemaphoreFullException.
        var acquired = false;
        try
        {
            // Throttle: SemaphoreSlim.Wait(CancellationToken) honors the linked timeout
            _downloadThrottle.Wait(cts.Token);
            acquired = true;

            // Blocks the calling thread on the async GET; a cancelled token surfaces as an
            // OperationCanceledException.
            return _httpClient.GetByteArrayAsync(cdpUri, cts.Token).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        finally
        {
            if (acquired) _downloadThrottle.Release();
        }
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
        _downloadThrottle?.Dispose();
    }

    # region Helpers

    private static TimeSpan ValidateTimeout(Time.Seconds value, string paramName)
    {
        // 2147483 s × 1000 = 2147483000 ms, which stays under the 2147483647 ms limit of
        // CancelAfter; 2147484 s would exceed it.
        const long maxAllowedTimeout = 2147483; // Time in sec. Maximum allowed value in milliseconds is: 2147483647 for CancelAfter
        var valueSec = (long)value;

        if (valueSec <= 0 || valueSec > maxAllowedTimeout)
            throw new ArgumentOutOfRangeException(paramName, "Timeout must be within a valid range.");

        return TimeSpan.FromSeconds(valueSec);
    }

    # endregion Helpers
}
