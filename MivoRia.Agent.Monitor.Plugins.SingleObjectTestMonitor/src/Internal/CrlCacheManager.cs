/*
 * Caches two kinds of certificate revocation data keyed by string: a revoked flag per key and a
 * parsed CRL per key. Each entry owns a CancellationTokenSource whose timer fires after the
 * entry's TTL and runs a callback that removes that exact entry, so stale data drops out without
 * polling. Removal compares both key and entry instance, which lets a late timer of a replaced
 * entry leave its replacement alone. CRL reads also compare the stored expiry time with the clock,
 * while revocation reads rely only on the timer. Disposing the manager disposes every entry's
 * token source and empties both caches.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal class CrlCacheManager : ICrlCacheManager, IDisposable
    {
        private ConcurrentDictionary<string, RevocationStatusCacheEntry> _revocationStatusCache;
        private ConcurrentDictionary<string, CrlCacheEntry> _crlCache;

        // The longest delay the token's timer takes: uint.MaxValue - 1 milliseconds, about 49.7 days.
        private const long MaxEvictionDelaySec = (uint.MaxValue - 1L) / 1000;

        public CrlCacheManager()
        {
            _revocationStatusCache = new ConcurrentDictionary<string, RevocationStatusCacheEntry>();
            _crlCache = new ConcurrentDictionary<string, CrlCacheEntry>();
        }

        /// <summary>
        /// Builds the entry, with its timer already running, before inserting it; an entry replaced
        /// for the same key has its token source disposed so its timer cannot fire later.
        /// </summary>
        public void AddOrUpdateRevocationStatus(string key, bool isRevoked, Seconds entryTtl)
        {
            ValidateKey(key);

            RevocationStatusCacheEntry addedValue = BuildRevocationStatusCacheEntry(key, isRevoked, entryTtl);
            RevocationStatusCacheEntry? oldValue = null;
            // The update delegate can run more than once under contention, so oldValue ends as the
            // last existing entry it saw, the one actually replaced.
            var acceptedValue = _revocationStatusCache.AddOrUpdate(key, addedValue, (_, existingValue) =>
            {
                oldValue = existingValue;
                return addedValue;
            });

            // Only the entry the dictionary holds may keep its timer; any other built entry is
            // disposed so its token source is not left running.
            if (!ReferenceEquals(acceptedValue, addedValue))
            {
                addedValue.Dispose();
                return;
            }

            oldValue?.Dispose();

            // A token already cancelled ran its eviction callback before insertion, so the entry
            // is removed here instead.
            if (addedValue.EvictionTokenSource.IsCancellationRequested)
            {
                RemoveRevocationStatusCacheEntryIfCurrent(key, addedValue);
            }
        }

        /// <summary>
        /// Reports a hit while the entry is in the cache; there is no time check here, so an entry
        /// counts as valid until its eviction callback removes it.
        /// </summary>
        public bool TryGetRevocationStatus(string key, out bool isRevoked)
        {
            ValidateKey(key);
            isRevoked = false;
            if (_revocationStatusCache.TryGetValue(key, out var cacheEntry))
            {
                isRevoked = cacheEntry.IsRevoked;
                return true;
            }
            return false;
        }

        public bool TryGetCrl(string key, out X509Crl? crl, out Seconds remainingTtl)
        {
            ValidateKey(key);
            crl = null;
            remainingTtl = Seconds.MinValue;

            if (_crlCache.TryGetValue(key, out var cacheEntry))
            {
                // An entry past its expiry time that its timer has not yet removed is removed here
                // and reported as a miss.
                var timeRemaining = cacheEntry.ExpiresAtUtc - DateTime.UtcNow;
                if (timeRemaining <= TimeSpan.Zero)
                {
                    RemoveCrlCacheEntryIfCurrent(key, cacheEntry);
                    return false;
                }

                crl = cacheEntry.Crl;
                // Rounds down to whole seconds but never below one: 2.7 s left gives 2, and 0.4 s
                // left gives 1, so a hit never reports zero remaining.
                remainingTtl = new Seconds(Math.Max(1, (long)timeRemaining.TotalSeconds));
                return true;
            }
            return false;
        }

        public void AddOrUpdateCrl(string key, X509Crl crl, Seconds entryTtl)
        {
            ValidateKey(key);
            ArgumentNullException.ThrowIfNull(crl, nameof(crl));

            CrlCacheEntry addedValue = BuildCrlCacheEntry(key, crl, entryTtl);
            CrlCacheEntry? oldValue = null;
            // Same replace-and-dispose steps as AddOrUpdateRevocationStatus, without the
            // post-insert cancellation check.
            var acceptedValue = _crlCache.AddOrUpdate(key, addedValue, (_, existingValue) =>
            {
                oldValue = existingValue;
                return addedValue;
            });

            if (!ReferenceEquals(acceptedValue, addedValue))
            {
                addedValue.Dispose();
                return;
            }

            oldValue?.Dispose();
        }

        /// <summary>
        /// Disposes each entry's token source, which stops its timer, before clearing; entries are
        /// not removed one by one, so no eviction callback is involved.
        /// </summary>
        public void Dispose()
        {
            foreach (var cacheEntry in _revocationStatusCache)
            {
                cacheEntry.Value?.Dispose();
            }
            _revocationStatusCache.Clear();

            foreach (var cacheEntry in _crlCache)
            {
                cacheEntry.Value?.Dispose();
            }
            _crlCache.Clear();
        }

        /// <summary>
        /// Cancels the entry's token, which runs its eviction callback at once and removes and
        /// disposes the entry; throws KeyNotFoundException when the key is absent.
        /// </summary>
        internal void ExpireEntryForTest(string key)
        {
            _revocationStatusCache[key].EvictionTokenSource.Cancel();
        }

        internal void ExpireCrlEntryForTest(string key)
        {
            _crlCache[key].EvictionTokenSource.Cancel();
        }

        private RevocationStatusCacheEntry BuildRevocationStatusCacheEntry(string cacheKey, bool status, Seconds entryTtl)
        {
            var expiresAtUtc = GetExpiresAtUtc(entryTtl);
            var evictionTokenSource = BuildEvictionTokenSource(entryTtl);

            // The state tuple pairs the key with this exact entry so the callback removes it only
            // while it is still the stored value.
            var cacheEntry = new RevocationStatusCacheEntry(status, evictionTokenSource, expiresAtUtc);

            // Register eviction callback, implements behavior to automatically remove the cached entry 
            // from the cache when the eviction token is signaled due to a Timeout.
            evictionTokenSource.Token.Register(RemoveRevocationStatusCacheEntryOnTokenTimeout, (cacheKey, cacheEntry));

            return cacheEntry;
        }

        private CrlCacheEntry BuildCrlCacheEntry(string cacheKey, X509Crl crl, Seconds entryTtl)
        {
            var expiresAtUtc = GetExpiresAtUtc(entryTtl);
            var evictionTokenSource = BuildEvictionTokenSource(entryTtl);

            var cacheEntry = new CrlCacheEntry(crl, evictionTokenSource, expiresAtUtc);

            // Register eviction callback, implements behavior to automatically remove the cached entry 
            // from the cache when the eviction token is signaled due to a Timeout.
            evictionTokenSource.Token.Register(RemoveCrlCacheEntryOnTokenTimeout, (cacheKey, cacheEntry));

            return cacheEntry;
        }

        private CancellationTokenSource BuildEvictionTokenSource(Seconds entryTtl)
        {
            // An out-of-range TTL is rejected here before it is given to the
            // CancellationTokenSource constructor. A TTL longer than its timer can hold evicts the
            // entry at that limit instead, so the next check downloads the CRL again.
            if (entryTtl < Seconds.MinValue || entryTtl > Seconds.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(entryTtl), "Timeout must be within a valid range.");
            }
            // Example: a TTL of 5,000,000 s gets a 4,294,967 s timer, while ExpiresAtUtc still
            // lies the full 5,000,000 s ahead.
            return new CancellationTokenSource(TimeSpan.FromSeconds(Math.Min((long)entryTtl, MaxEvictionDelaySec)));
        }

        private void ValidateKey(string key)
        {
            // Whitespace-only keys are rejected too, still as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key), $"{nameof(key)} should not be null or empty.");
            }
        }

        private DateTime GetExpiresAtUtc(Seconds entryTtl)
        {
            // Fixed when the entry is built, before insertion, so the expiry counts from the call,
            // not from when the dictionary accepted the entry.
            return DateTime.UtcNow.AddSeconds((long)entryTtl);
        }

        private void RemoveRevocationStatusCacheEntryOnTokenTimeout(object? stateObj)
        {
            // The pattern match fails for any other state, leaving the cache untouched.
            if (stateObj is ValueTuple<string, RevocationStatusCacheEntry> cacheEntry)
            {
                var (key, value) = cacheEntry;
                RemoveRevocationStatusCacheEntryIfCurrent(key, value);
            }
        }

        private void RemoveCrlCacheEntryOnTokenTimeout(object? stateObj)
        {
            if (stateObj is ValueTuple<string, CrlCacheEntry> cacheEntry)
            {
                var (key, value) = cacheEntry;
                RemoveCrlCacheEntryIfCurrent(key, value);
            }
        }

        private void RemoveRevocationStatusCacheEntryIfCurrent(string key, RevocationStatusCacheEntry cacheEntry)
        {
            // The key-and-value overload removes only when the stored entry is this instance, so a
            // replacement inserted meanwhile survives; the entry is disposed only by whoever
            // removed it.
            if (_revocationStatusCache.TryRemove(new System.Collections.Generic.KeyValuePair<string, RevocationStatusCacheEntry>(key, cacheEntry)))
            {   
                cacheEntry.Dispose();
            }
        }

        private void RemoveCrlCacheEntryIfCurrent(string key, CrlCacheEntry cacheEntry)
        {
            if (_crlCache.TryRemove(new System.Collections.Generic.KeyValuePair<string, CrlCacheEntry>(key, cacheEntry)))
            {
                cacheEntry.Dispose();
            }
        }

        // Base class used by both cache types
        private abstract class CacheEntry : IDisposable
        {
            public CancellationTokenSource EvictionTokenSource { get; set; }
            public DateTime ExpiresAtUtc { get; set; }

            protected CacheEntry(CancellationTokenSource evictionTokenSource, DateTime expiresAtUtc)
            {
                EvictionTokenSource = evictionTokenSource ?? throw new ArgumentNullException(nameof(evictionTokenSource));
                ExpiresAtUtc = expiresAtUtc;
            }

            public void Dispose()
            {
                // Disposing the source also disposes its timer, so a disposed entry fires no
                // eviction.
                EvictionTokenSource?.Dispose();
            }
        }

        private class RevocationStatusCacheEntry : CacheEntry
        {
            public bool IsRevoked {  get; set; }

            public RevocationStatusCacheEntry(bool isRevoked, CancellationTokenSource evictionTokenSource, DateTime expiresAtUtc)
                : base(evictionTokenSource, expiresAtUtc)
            {
                IsRevoked = isRevoked;
            }
        }

        private class CrlCacheEntry : CacheEntry
        {
            public X509Crl Crl {  get; set; }

            public CrlCacheEntry(X509Crl crl, CancellationTokenSource evictionTokenSource, DateTime expiresAtUtc)
                : base(evictionTokenSource, expiresAtUtc)
            {
                Crl = crl ?? throw new ArgumentNullException(nameof(crl));
            }
        }
    }
}
