using System.Collections.Generic;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

/// <summary>
/// Defines a disabled CTMs policy object.
/// </summary>
internal class DisabledCtmsPolicy : Policy, IDisabledCtmsPolicy
{
    #region IDisabledCtmsPolicy Members

    /// <summary>
    /// The default is a copy of one shared static set, and Initialize adds to that copy. A "cp-wifi" added
    /// by one instance stays in that instance's set only.
    /// </summary>
    public ISet<string> DisabledCtmSchemes { get; protected set; } = new HashSet<string>(Default.DisabledCtmSchemes);
    
    #endregion // IDisabledCtmsPolicy Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="DisabledCtmsPolicy"/>.
    /// </summary>
    /// <param name="systemPolicy">Parent policy.</param>
    /// <param name="policyDictionary">Policy dictionary to initialize from, if any.</param>
    /// <param name="wifiRouteTestMonitorPolicy">The route test monitor policy used in order to determine whether the CTM should be disabled or not.</param>
    public DisabledCtmsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, IWifiRouteTestMonitorPolicy wifiRouteTestMonitorPolicy) : base(systemPolicy, policyDictionary)
    {
        Initialize(wifiRouteTestMonitorPolicy);
    }

    #endregion // Constructors

    protected void Initialize(IWifiRouteTestMonitorPolicy wifiRouteTestMonitorPolicy)
    {
        // With wifi not connected, the "cp-wifi" scheme is disabled; the Contains check keeps the
        // set free of repeated adds.
        if (!wifiRouteTestMonitorPolicy.WifiConnected && !DisabledCtmSchemes.Contains("cp-wifi")) DisabledCtmSchemes.Add("cp-wifi");
    }
    
    #region Private Classes

    private static class Default
    {
        public static readonly ISet<string> DisabledCtmSchemes = new HashSet<string>();
    }

    #endregion // Private Classes
}
