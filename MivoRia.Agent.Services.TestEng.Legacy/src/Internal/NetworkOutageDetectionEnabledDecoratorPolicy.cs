/*
 * Policy that exposes whether network-outage detection is enabled. The flag defaults to true and
 * can only be changed by this class or a subclass through the protected setter. Construction is
 * handed entirely to the Policy base, with an optional section name override.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Common.Core.Configuration;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

/// <summary>
/// This policy class can be used when needing access to the '--network-outage-detection'
/// ConfigParameter state/value.
/// </summary>
internal class NetworkOutageDetectionEnabledDecoratorPolicy
    : Policy, INetworkOutageDetectionEnabledDecoratorPolicy
{
    #region Public Constructors And Destructor:
    public NetworkOutageDetectionEnabledDecoratorPolicy(ISystemPolicy systemPolicy,
                                                        IPolicyDictionary policyDictionary,
                                                        string sectionNameOverride = null)
        : base(systemPolicy, policyDictionary, sectionNameOverride)
    { }
    #endregion

    #region Public Properties:
    /// <summary>
    /// Starts at Default.NetworkOutageDetectionEnabled, which is true, so detection stays on unless
    /// something sets it through the protected setter.
    /// </summary>
    public bool NetworkOutageDetectionEnabled { get; protected set; } = Default.NetworkOutageDetectionEnabled;
    #endregion

    #region Default Classes:
    /// <summary>
    /// Keeps the default values in one place, apart from the property that uses them.
    /// </summary>
    private static class Default
    {
        public const bool NetworkOutageDetectionEnabled = true;
    }
    #endregion
}
