/*
 * Expiry settings: how old an instant test may get before it is dropped, and a debug-only forced
 * aging offset.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface ITestExpiryCalculatorPolicy
    {
        /// <summary>
        /// Example: with a value of 60, an instant test created at time t counts as expired from t
        /// plus 60 seconds.
        /// </summary>
        [PolicyDescription("Defines the number of seconds that must elapse from the CreationTime of an " +
                           "Instant Test before it is considered expired and the Agent drops it.")]
        Seconds InstantTestExpiration { get; }

        [PolicyDescription("(DEBUG BUILD ONLY) Defines the number of seconds to forcefully age a test prior to test expiry checks. " +
                           "If set to zero (0), forced aging is disabled.")]
        Seconds DebugForcedTestAging { get; }
    }
}
