/*
 * Starts a cooldown of a given length and reports whether one is active.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

internal interface ITestsSubscriptionCooldownManager
{
    void StartCooldown(Milliseconds cooldownDuration);

    bool IsCoolingDown();
}
