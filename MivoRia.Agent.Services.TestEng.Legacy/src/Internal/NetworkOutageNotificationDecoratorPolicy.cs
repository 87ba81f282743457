using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;


namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Injectable policy implementation containing dynamically configurable policy settings.
    /// This class should be used instead of accessing the directly accessing the PolicyUtlity
    /// object since it is injectable and enables testing. 
    /// </summary>
    internal class NetworkOutageNotificationDecoratorPolicy : Policy, INetworkOutageNotificationDecoratorPolicy
    {
        private static class Default
        {
            /// <summary>
            /// 900 seconds is 15 minutes. The notifier turns this into a 900,000 ms timer.
            /// </summary>
            public static readonly Seconds OutageBackoffTime = new Seconds(900);
        }

        /// <summary>
        /// The back-off is read when each pause starts, so a changed value applies from the next
        /// outage.
        /// </summary>
        public Seconds OutageBackoffTime { get; protected set; } = Default.OutageBackoffTime;

        public NetworkOutageNotificationDecoratorPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, string sectionNameOverride = null)
            : base(systemPolicy, policyDictionary, sectionNameOverride)
        {
        }
    }
}
