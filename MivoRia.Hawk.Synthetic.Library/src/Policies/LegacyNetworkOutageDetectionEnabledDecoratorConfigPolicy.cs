/*
 * Exposes one on/off switch for network-outage detection. The switch is held in static storage,
 * which the registered config parameter writes through its callback. Until AddParameters has run
 * and a value has been applied, every instance reports true.
 */
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    extern alias CommonCore;

    public class LegacyNetworkOutageDetectionEnabledDecoratorConfigPolicy : INetworkOutageDetectionEnabledDecoratorPolicy
    {
        private const string ParameterNetworkOutageDetectionEnabled = "NetworkOutageDetectionEnabledDecorator_NetworkOutageDetectionEnabled";
        private const bool ParameterNetworkOutageDetectionEnabledDefault = true;

        /// <summary>
        /// Computed once, when the type is initialized, from the policy interface's member.
        /// </summary>
        private static readonly string ParameterNetworkOutageDetectionEnabledDescription = LegacyConfigPolicyUtility.GetPolicyDescriptionAttribute(typeof(INetworkOutageDetectionEnabledDecoratorPolicy), nameof(NetworkOutageDetectionEnabled));

        private static class ConfigSettings
        {
            /// <summary>
            /// Static, so the value is shared by all policy instances and by the singleton held in
            /// the factory.
            /// </summary>
            public static bool NetworkOutageDetectionEnabled { get; set; } = true;
        }

        private static class Defaults
        {
            public const bool NetworkOutageDetectionEnabled = true;
        }

        /// <summary>
        /// Add the Parameters to the associated ConfigParameterContainer
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new BoolConfigParameter(
                    ParameterNetworkOutageDetectionEnabled,
                    ParameterNetworkOutageDetectionEnabledDescription,
                    ParameterNetworkOutageDetectionEnabledDefault,
                    ConfigParameter.InputTypes.AgentOnlyRead | ConfigParameter.InputTypes.NodeOnlyRead | ConfigParameter.InputTypes.NodeRegistry,
                    val => ConfigSettings.NetworkOutageDetectionEnabled = val
            ).AddTo(parameters);
        }

        public bool NetworkOutageDetectionEnabled => ConfigSettings.NetworkOutageDetectionEnabled;
    }
}
