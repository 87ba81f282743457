/*
 * Policy giving the dynamic policy updates dispatcher its dispatch delay timeout.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    internal class DynamicPolicyUpdatesDispatcherPolicy : Policy, IDynamicPolicyUpdatesDispatcherPolicy
    {
        /// <summary>
        /// Defaults to 2000 ms, or two seconds, taken from the Default member named
        /// CancellationTokenTimeOut; the setter is private.
        /// </summary>
        public Milliseconds DispatchDelayTimeout { get; private set; } = Default.CancellationTokenTimeOut;

        public DynamicPolicyUpdatesDispatcherPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        private static class Default
        {
            public static readonly Milliseconds CancellationTokenTimeOut = new Milliseconds(2000);
        }
    }
}
