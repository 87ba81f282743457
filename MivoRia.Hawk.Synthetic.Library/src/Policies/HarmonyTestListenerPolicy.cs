/*
 * Holds the single configurable value of the Harmony test listener policy, its endpoint name, in
 * static storage that every instance shares. AddParameters registers it as a config parameter
 * whose setter delegate overwrites that storage; until the delegate runs, the default applies.
 */
using MivoRia.Common.Core.Configuration;


namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    public class HarmonyTestListenerPolicy : IHarmonyTestListenerPolicy
    {
        private const string HarmonyTestListenerPolicyParamPrefix = "HarmonyTestListener_";

        private const string ParameterHarmonyTestListenerEndpointName = HarmonyTestListenerPolicyParamPrefix + "EndpointName";
        private const string ParameterHarmonyTestListenerEndpointNameDescription = "Specifies the endpoint name for the Harmony direct test listener";

        /// <summary>
        /// Defaults is a separate nested class, so its static field is initialized on first access
        /// and this default is set by the time it is read here.
        /// </summary>
        private static readonly string ParameterHarmonyTestListenerEndpointNameDefault = Defaults.EndpointName;


        private static class Defaults
        {
            public static readonly string EndpointName = "directlegacytest";
        }

        private static class ConfigSettings
        {
            public static string EndpointName { get; set; } = Defaults.EndpointName;
        }


        /// <summary>
        /// Registers the key "HarmonyTestListener_EndpointName", accepted under all four input
        /// types, with a delegate that writes the new value into the shared setting.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new StringConfigParameter(ParameterHarmonyTestListenerEndpointName,
                ParameterHarmonyTestListenerEndpointNameDescription,
                ParameterHarmonyTestListenerEndpointNameDefault,
                ConfigParameter.InputTypes.Admin | ConfigParameter.InputTypes.Setup | ConfigParameter.InputTypes.Maintenance | ConfigParameter.InputTypes.Normal,
                delegate (string val) { ConfigSettings.EndpointName = val; }).AddTo(parameters);
        }

        /// <summary>
        /// Read on every access, so a value set through the config parameter is also seen by
        /// instances that already exist.
        /// </summary>
        public string EndpointName => ConfigSettings.EndpointName;
    }
}
