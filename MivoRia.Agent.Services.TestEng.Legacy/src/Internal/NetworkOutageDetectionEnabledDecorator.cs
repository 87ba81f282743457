/*
 * Wraps another ITestResultsFilter and answers FilterResults with true only when three things
 * hold. Outage detection must be enabled by the decorator policy. The node's network type must not
 * be in the excluded set. And the inner filter must also return true. Disposal passes through to
 * the inner filter when it is disposable. After that, FilterResults throws.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

/// <summary>
/// This filter is intended to disable network-outage/network-recovery
/// notifications, by directly filtering any messages for which that would happen.
/// It also still honors any filters that may have be set on the object.
/// </summary>
internal class NetworkOutageDetectionEnabledDecorator
    : ITestResultsFilter, IDisposable
{
    #region Public Static Properties:
    /// <summary>
    /// For these three node network types IsEnabled is false whatever the policy says, so
    /// FilterResults returns false for them.
    /// </summary>
    protected static readonly ISet<AvailableSyntheticNetworkType> DisabledNodeNetworkTypes = new HashSet<AvailableSyntheticNetworkType>
    {
        AvailableSyntheticNetworkType.CloudSynthetic,
        AvailableSyntheticNetworkType.Gooners,
        AvailableSyntheticNetworkType.SatelliteNetwork
    };
    #endregion

    #region Public Constructors And Destructor:
    public NetworkOutageDetectionEnabledDecorator(
        ITestResultsFilter innerFilter,
        INetworkOutageDetectionEnabledDecoratorPolicy policy,
        INodePolicy nodePolicy)
    {
        // All three dependencies are required. A null argument throws ArgumentNullException before
        // any property is set.
        InnerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
        Policy = policy ?? throw new ArgumentNullException(nameof(policy));
        NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
    }
    #endregion

    #region Public Properties:
    /// <summary>
    /// Evaluated on every call rather than cached, so a change in the policy or node type applies
    /// to the next FilterResults call. For example, a CloudSynthetic node gives false even when the
    /// policy is enabled.
    /// </summary>
    protected bool IsEnabled => Policy.NetworkOutageDetectionEnabled && null != NodePolicy && !DisabledNodeNetworkTypes.Contains(
        NodePolicy.NodeType);
    #endregion

    #region Protected Properties:
    protected INodePolicy NodePolicy { get; }
    protected ITestResultsFilter InnerFilter { get; }
    protected INetworkOutageDetectionEnabledDecoratorPolicy Policy { get; }
    protected bool IsDisposed { get; private set; }
    #endregion

    #region Public Methods:
    public bool FilterResults(DnsTraceData dnsTraceData)
    {
        if (IsDisposed)
        {
            throw new ObjectDisposedException(nameof(NetworkOutageDetectionEnabledDecorator));
        }

        // Short-circuits, so the inner filter is not consulted at all while the decorator is
        // disabled.
        return IsEnabled && InnerFilter.FilterResults(dnsTraceData);
    }
    #endregion

    #region Methods Not Designed For Override By Derived Classes:
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    #region Methods Designed Specifically For Override By Derived Classes:
    /// <summary>
    /// With disposing false, only the flag is set and the inner filter is left alone. Because
    /// IsDisposed is checked first, repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!IsDisposed)
        {
            if (disposing)
            {
                if (InnerFilter is IDisposable disposableFilter)
                {
                    disposableFilter.Dispose();
                }
            }

            IsDisposed = true;
        }
    }
    #endregion
}
