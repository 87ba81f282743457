using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// This internal policy checks if the node is connected to WIFI. This is expected to be true only for extension nodes.
    /// </summary>
    internal interface IWifiRouteTestMonitorPolicy
    {
        /// <summary>
        /// Expected to be true only on extension nodes, since it reports whether the node is
        /// connected to WiFi.
        /// </summary>
        [PolicyDescription("This policy setting is to identify if the node is connected to WiFi.")]
        bool WifiConnected { get; }
    }
}
