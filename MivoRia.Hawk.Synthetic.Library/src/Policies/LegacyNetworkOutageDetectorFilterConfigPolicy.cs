/*
 * Supplies the detector filter's tuning: a minimum failure count and a list of hosts to ignore.
 * Both settings live in static storage that the callbacks registered by AddParameters overwrite.
 * The instance properties read that storage on each access, so every instance sees the latest
 * applied values.
 */
using MivoRia.Common.Core.Configuration;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    extern alias CommonCore;

    public class LegacyNetworkOutageDetectorFilterConfigPolicy : INetworkOutageDetectorFilterPolicy2
    {
        private const string ParameterDnsTraceTldIgnoredHostsList = "NetworkOutageDetectorFilter_DnsTraceTldHostIgnoreList";
        private const string ParameterDnsTraceTldServerMinimumFailureCount = "NetworkOutageDetectorFilter_DnsTraceTldServerMinimumFailureCount";

        private static readonly string ParameterDnsTraceTldIgnoredHostsListDescription = LegacyConfigPolicyUtility.GetPolicyDescriptionAttribute(typeof(INetworkOutageDetectorFilterPolicy2), nameof(DnsTraceTldHostIgnoreList));
        private static readonly string ParameterDnsTraceTldServerMinimumFailureCountDescription = LegacyConfigPolicyUtility.GetPolicyDescriptionAttribute(typeof(INetworkOutageDetectorFilterPolicy), nameof(DnsTraceTldServerMinimumFailureCount));

        /// <summary>
        /// Built from the default of 3 with bounds of 1 and int.MaxValue, so a failure count of
        /// zero or less is not one of the limit values.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDnsTraceTldServerMinimumFailureCountLimits = new ConfigParameterIntegerLimits(Defaults.DnsTraceTldServerMinimumFailureCount, 1, int.MaxValue);

        private static class Defaults
        {
            public const int DnsTraceTldServerMinimumFailureCount = 3;

            /// <summary>
            /// This list instance is the same object the setting holder starts with; applying the
            /// setting replaces the holder's list rather than adding to this one.
            /// </summary>
            public static readonly List<string> DnsTraceTldHostIgnoreList = new List<string>();
        }

        private static class ConfigSettings
        {
            public static int DnsTraceTldServerMinimumFailureCount { get; set; } = Defaults.DnsTraceTldServerMinimumFailureCount;

            public static List<string> DnsTraceTldHostIgnoreList { get; set; } = Defaults.DnsTraceTldHostIgnoreList;
        }

        /// <summary>
        /// Add the Parameters to the associated ConfigParameterContainer
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            new IntConfigParameter(
                ParameterDnsTraceTldServerMinimumFailureCount,
                ParameterDnsTraceTldServerMinimumFailureCountDescription,
                ParameterDnsTraceTldServerMinimumFailureCountLimits,
                ConfigParameter.InputTypes.AgentOnlyRead | ConfigParameter.InputTypes.NodeOnlyRead | ConfigParameter.InputTypes.NodeRegistry,
                val =>
                {
                    // Applied values replace the shared count for every instance.
                    ConfigSettings.DnsTraceTldServerMinimumFailureCount = val;
                }
            ).AddTo(parameters);

            new StringConfigParameter(
                ParameterDnsTraceTldIgnoredHostsList,
                ParameterDnsTraceTldIgnoredHostsListDescription,
                string.Empty,
                ConfigParameter.InputTypes.AgentOnlyRead | ConfigParameter.InputTypes.NodeOnlyRead | ConfigParameter.InputTypes.NodeRegistry,
                val =>
                {
                    // A blank value returns early and keeps the previous list. It does not clear
                    // the list.
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        return;
                    }

                    // For example, " a.com, ,b.com " splits into three items. The blank one is
                    // dropped and the others are trimmed, which yields ["a.com", "b.com"].
                    var hostItems = val.Split(',');
                    var hosts = new List<string>();
                    foreach (var t in hostItems)
                    {
                        if (!string.IsNullOrWhiteSpace(t))
                        {
                            // Entries go into a fresh list that replaces the previous one, so
                            // applying the setting again does not keep old hosts.
                            hosts.Add(t.Trim());
                        }
                    }
                    // Swaps in a new list reference. A reader that already holds the old list
                    // keeps the old contents.
                    ConfigSettings.DnsTraceTldHostIgnoreList = hosts;
                }).AddTo(parameters);
        }

        public int DnsTraceTldServerMinimumFailureCount => ConfigSettings.DnsTraceTldServerMinimumFailureCount;
        /// <summary>
        /// Exposes the stored List through a read-only interface.
        /// </summary>
        public IReadOnlyList<string> DnsTraceTldHostIgnoreList => ConfigSettings.DnsTraceTldHostIgnoreList;
    }
}
