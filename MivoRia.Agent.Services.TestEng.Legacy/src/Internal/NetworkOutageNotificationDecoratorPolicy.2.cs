/*
 * Holds the notifier's outage back-off time, 900 seconds by default, as a policy setting that
 * configuration may override through the Policy base class.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy;
    using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

    internal class NetworkOutageNotificationDecoratorPolicy : Policy, INetworkOutageNotificationDecoratorPolicy
    {
        public NetworkOutageNotificationDecoratorPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, string sectionNameOverride = null)
            : base(systemPolicy, policyDictionary, sectionNameOverride)
        {
        }

        /// <summary>
        /// The notifier converts this to milliseconds for its timer, so 900 becomes 900000 ms.
        /// </summary>
        public Seconds OutageBackoffTime { get; protected set; } = Default.OutageBackoffTime;

        private static class Default
        {
            public static readonly Seconds OutageBackoffTime = new(900); // 900 Seconds == 15 minutes.
        }
    }
}
