/*
 * One flag that tells whether the node is connected to WiFi, read for the WiFi route test monitor.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IWifiRouteTestMonitorPolicy {

        [PolicyDescription("This policy setting is to identify if the node is connected to WiFi.")]
        bool WifiConnected { get; }
    }
}
