/*
 * Wraps another DNS-trace results filter and lets it run only while outage detection is active.
 * Detection is active when the policy flag is on, the node's dynamic config is loaded, and the
 * node's network type is not one of the disabled types. When it is inactive, FilterResults returns
 * false without calling the inner filter. Disposing marks the instance as disposed and disposes
 * the inner filter if it implements IDisposable. After that, FilterResults throws.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    /// <summary>
    /// A decorator that applies the network outage detection policy.
    /// </summary>
    internal class NetworkOutageDetectionEnabledDecorator : ITestResultsFilter, IDisposable
    {
        /// <summary>
        /// The decorator is never active on nodes with these network types. The set is shared by
        /// all instances and is checked on every FilterResults call.
        /// </summary>
        protected static readonly ISet<AvailableSyntheticNetworkType>
            DisabledNodeNetworkTypes = new HashSet<AvailableSyntheticNetworkType>
            {
                AvailableSyntheticNetworkType.Aircard,
                AvailableSyntheticNetworkType.Satellite,
                AvailableSyntheticNetworkType.Modem
            };

        protected ILegacyDynamicConfig DynamicConfig { get; }

        protected ITestResultsFilter InnerFilter { get; }

        protected INetworkOutageDetectionEnabledDecoratorPolicy Policy { get; }

        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// This is evaluated on each call, so changes to the policy or the config apply at once.
        /// The null check runs before the network type is read, so a missing config gives false
        /// instead of an exception.
        /// </summary>
        protected bool IsEnabled
            => Policy.NetworkOutageDetectionEnabled
               && DynamicConfig.CurrentConfigData != null
               && !DisabledNodeNetworkTypes.Contains(DynamicConfig.CurrentConfigData.SyntheticNetworkType);

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="innerFilter">Any test result filter.</param>
        /// <param name="policy">The policy implementation for determining if this decorator is active currently.</param>
        /// <param name="dynamicConfig">The dynamic configuration for the current node.</param>
        public NetworkOutageDetectionEnabledDecorator(
            ITestResultsFilter innerFilter,
            INetworkOutageDetectionEnabledDecoratorPolicy policy,
            ILegacyDynamicConfig dynamicConfig)
        {
            InnerFilter = innerFilter ?? throw new ArgumentNullException(nameof(innerFilter));
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));
            DynamicConfig = dynamicConfig ?? throw new ArgumentNullException(nameof(dynamicConfig));
        }

        /// <inheritdoc />
        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(NetworkOutageDetectionEnabledDecorator));

            // When detection is inactive, the && short-circuits, the inner filter is never called,
            // and the result is false.
            return IsEnabled
                   && InnerFilter.FilterResults(dnsTraceData);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing. The inner filter is disposed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    (InnerFilter as IDisposable)?.Dispose();
                }

                IsDisposed = true;
            }
        }
    }
}
