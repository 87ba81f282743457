using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// Manages a cooldown period after a failed test subscription attempt, representing a backoff interval during which retries are deferred.
/// Tracks the cooldown duration and elapsed time internally; the test time timer should check this
/// manager together with its own interval before issuing the next dynamic config request.
/// </summary>
internal interface ITestsSubscriptionCooldownManager
{
    /// <summary>
    /// Starts (or resets) the cooldown period with the specified duration.
    /// </summary>
    /// <param name="cooldownDuration">The length of the cooldown in milliseconds (0 clears any active cooldown immediately).</param>
    void StartCooldown(Milliseconds cooldownDuration);

    /// <summary>
    /// Determines whether a cooldown period is currently active, and if so, whether it has elapsed.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the cooldown period is still in effect (retries should be skipped); otherwise <c>false</c>.
    /// Callers should invoke this method from their timer callback to decide whether to proceed.
    /// </returns>
    bool IsCoolingDown();
}
