/*
 * Keeps a single cooldown deadline, stored as Unix milliseconds, that can be shared across
 * threads. StartCooldown sets the deadline to the current time plus a duration, and IsCoolingDown
 * compares the current time against it. Zero means no cooldown is active. Interlocked calls keep
 * reads and writes of the 64-bit value atomic.
 */
using System;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.DateTime.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// A default implementation of ITestsSubscriptionCooldownManager.
    /// </summary>
    internal class TestsSubscriptionCooldownManager :
        ITestsSubscriptionCooldownManager
    {
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// A value of 0 or less means no cooldown is active, and the field starts at 0.
        /// </summary>
        private long _cooldownExpiryUnixTimeMilliseconds = 0;

        /// <summary>
        /// The constructor for the TestsSubscriptionCooldownManager.
        /// </summary>
        /// <param name="timeProvider">An instance of the TimeProvider.</param>
        public TestsSubscriptionCooldownManager(ITimeProvider timeProvider)
        {
            this._timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        /// <inheritdoc/>
        public void StartCooldown(Milliseconds cooldownDuration)
        {
            // For example, if the current time is 1,000,000 ms and the duration is 5,000, the new
            // deadline is 1,005,000.
            var futureTime = this._timeProvider.UtcNow.AddMilliseconds((int)cooldownDuration);
            var newCooldownExpiryUnixTimeMilliseconds = futureTime.ToUnixTimeMilliseconds();

            // This replaces any running deadline, so a later call can shorten the cooldown as well
            // as extend it.
            Interlocked.Exchange(
                ref this._cooldownExpiryUnixTimeMilliseconds,
                newCooldownExpiryUnixTimeMilliseconds);
        }

        /// <inheritdoc/>
        public bool IsCoolingDown()
        {
            var cooldownExpiryUnixTimeMilliseconds = Interlocked.Read(ref this._cooldownExpiryUnixTimeMilliseconds);

            if (cooldownExpiryUnixTimeMilliseconds <= 0)
            {
                // Cooldown is not active.
                return false;
            }

            var currentUnixMilliseconds = this._timeProvider.UtcNow.ToUnixTimeMilliseconds();

            // A deadline equal to the current time counts as expired.
            if (currentUnixMilliseconds >= cooldownExpiryUnixTimeMilliseconds)
            {
                // The field is cleared only if it still holds the deadline read above, so a
                // deadline set by a concurrent StartCooldown is not lost.
                Interlocked.CompareExchange(
                    ref this._cooldownExpiryUnixTimeMilliseconds,
                    0,
                    cooldownExpiryUnixTimeMilliseconds);

                // No longer in cooldown.
                return false;
            }

            // Still in cooldown.
            return true;
        }
    }
}
