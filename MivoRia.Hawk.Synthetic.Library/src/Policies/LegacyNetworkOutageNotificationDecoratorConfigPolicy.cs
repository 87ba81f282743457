/*
 * Supplies the notification decorator's timing: an outage backoff time in seconds and a Unix
 * signal wait timeout in milliseconds. Only the backoff time is registered as a config parameter.
 * Its callback writes into static storage that all instances read. The signal wait timeout stays
 * at its default.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    extern alias CommonCore;

    public class LegacyNetworkOutageNotificationDecoratorConfigPolicy : INetworkOutageNotificationDecoratorPolicy
    {
        private const string ParameterOutageBackoffTime = "NetworkOutageNotificationDecorator_OutageBackoffTime";
        private static readonly string ParameterOutageBackoffTimeDescription = LegacyConfigPolicyUtility.GetPolicyDescriptionAttribute(typeof(INetworkOutageNotificationDecoratorPolicy), nameof(OutageBackoffTime));

        /// <summary>
        /// The limits use the 900-second default converted to int, with bounds of 1 and
        /// int.MaxValue.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterOutageBackoffTimeLimits = new ConfigParameterIntegerLimits((int)Defaults.OutageBackoffTime, 1, int.MaxValue);

        private static class Defaults
        {
            public static readonly Seconds OutageBackoffTime = new Seconds(900);

            public static readonly Milliseconds UnixSignalWaitTimeout = new Milliseconds(5000);
        }

        private static class ConfigSettings
        {
            public static Seconds OutageBackoffTime { get; set; } = Defaults.OutageBackoffTime;

            /// <summary>
            /// AddParameters never registers this, so it keeps 5000 ms.
            /// </summary>
            public static Milliseconds UnixSignalWaitTimeout { get; set; } = Defaults.UnixSignalWaitTimeout;
        }

        /// <summary>
        /// Add the Parameters to the associated ConfigParameterContainer
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new IntConfigParameter(
                ParameterOutageBackoffTime,
                ParameterOutageBackoffTimeDescription,
                ParameterOutageBackoffTimeLimits,
                ConfigParameter.InputTypes.AgentOnlyRead | ConfigParameter.InputTypes.NodeOnlyRead | ConfigParameter.InputTypes.NodeRegistry,
                val =>
                {
                    // The raw integer is read as seconds. For example, 60 becomes a backoff of 60
                    // seconds.
                    ConfigSettings.OutageBackoffTime = new Seconds(val);
                }
            ).AddTo(parameters);
        }

        public Seconds OutageBackoffTime => ConfigSettings.OutageBackoffTime;

        public Milliseconds UnixSignalWaitTimeout => ConfigSettings.UnixSignalWaitTimeout;
    }
}
