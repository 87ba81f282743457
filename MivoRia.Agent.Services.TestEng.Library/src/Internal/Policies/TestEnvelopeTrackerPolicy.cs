/*
 * Exposes three tracker settings (a retry delay, a timeout and a retry count) through an internal
 * interface backed by a Policy subclass. Each property starts from a value in the nested Default
 * class, so a reader gets 1000 ms, 30000 ms and 10 retries unless the private setters replace
 * them.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface ITestEnvelopeTrackerPolicy
    {
        [PolicyDescription("The maximum delay time before we retry to access the primary test envelope.")]
        Milliseconds DelayTime { get; }

        [PolicyDescription("This is set to the timeout in seconds to apply to run all the add-on tests for any given test.")]
        Milliseconds TestEnvelopeTrackerTimeout { get; }

        [PolicyDescription("The maximum retry count to get access to the primary test envelope.")]
        int MaxRetryCount { get; }
    }

    internal class TestEnvelopeTrackerPolicy : Policy, ITestEnvelopeTrackerPolicy
    {
        public TestEnvelopeTrackerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }

        public Milliseconds DelayTime { get; private set; } = Default.DelayTime;

        public int MaxRetryCount { get; private set; } = Default.MaxRetryCount;

        public Milliseconds TestEnvelopeTrackerTimeout { get; private set; } = Default.TestEnvelopeTrackerTimeout;

        /// <summary>
        /// Holds the starting values: the Milliseconds values are static readonly because they are
        /// instances created at runtime, while the plain int can be a const.
        /// </summary>
        private static class Default
        {
            public static readonly Milliseconds DelayTime = new(1000); // 1sec

            public const int MaxRetryCount = 10;

            public static readonly Milliseconds TestEnvelopeTrackerTimeout = new(30000); // 30 sec
        }
    }
}
