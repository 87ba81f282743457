/*
 * Holds one flag for the Wi-Fi route test monitor, WifiConnected, which starts true. Like
 * ResourceBalancerPolicy, its constructor accepts an optional section name override and passes it
 * to the base.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WifiRouteTestMonitorPolicy
        : Policy, IWifiRouteTestMonitorPolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// Starts true, so the monitor sees a connected state unless something assigns false
        /// through the protected setter.
        /// </summary>
        public bool WifiConnected { get; protected set; } = Default.WifiConnected;

        #endregion [ Interfaces ]

        #region [ Init ]

        /// <summary>
        /// If sectionNameOverride is omitted, null is passed to the base unchanged.
        /// </summary>
        public WifiRouteTestMonitorPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary,
            string sectionNameOverride = null)
            : base(
                systemPolicy,
                policyDictionary,
                sectionNameOverride)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const bool WifiConnected = true;
        }

        #endregion [ Defaults ]
    }
}
