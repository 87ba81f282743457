/*
 * Supplies the envelope tracker settings through the policy system, starting each property at a
 * built-in default. The base Policy class receives the system policy and the policy dictionary.
 * The properties have private setters, so callers can only read them.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Policies
{
    public class TestEnvelopeTrackerPolicy : Policy, ITestEnvelopeTrackerPolicy
    {
        public TestEnvelopeTrackerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }

        #region Implementation of ITestEnvelopeTrackerPolicy

        public Milliseconds DelayTime { get; private set; } = Default.DelayTime;

        public int MaxRetryCount { get; private set; } = Default.MaxRetryCount;

        public Milliseconds TestEnvelopeTrackerTimeout { get; private set; } = Default.TestEnvelopeTrackerTimeout;

        #endregion

        private static class Default
        {
            public const int MaxRetryCount = 10;
            public static readonly Milliseconds DelayTime = new Milliseconds(1000);
            /// <summary>
            /// 30 * 1000 gives 30,000 milliseconds, which is 30 seconds. The other defaults are a
            /// 1,000 ms delay and 10 retries.
            /// </summary>
            public static readonly Milliseconds TestEnvelopeTrackerTimeout = new Milliseconds(30 * 1000);
        }
    }
}
