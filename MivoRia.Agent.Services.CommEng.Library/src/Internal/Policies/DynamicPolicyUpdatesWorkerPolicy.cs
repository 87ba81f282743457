/*
 * Policy giving the dynamic policy updates worker its refresh interval.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    internal class DynamicPolicyUpdatesWorkerPolicy : Policy, IDynamicPolicyUpdatesWorkerPolicy
    {
        /// <summary>
        /// Defaults to 180000 ms, or three minutes; the protected setter lets derived policies
        /// change it.
        /// </summary>
        public Milliseconds RefreshInterval { get; protected set; } = Default.RefreshInterval;

        public DynamicPolicyUpdatesWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        private static class Default
        {
            public static readonly Milliseconds RefreshInterval = new Milliseconds(180000);
        }
    }
}
