/*
 * Forwards capacity requests to one strategy chosen from the injected capacity strategies, and
 * refreshes that strategy's limits when node or monitor-set policies change. The constructor picks
 * the active strategy once and subscribes to both policies' change notifications. A change to
 * allowed cores or to the monitor-set table starts a wait timer. Each further change replaces the
 * timer, so a burst of changes leads to a single refresh. When the timer fires, the active
 * strategy rebuilds its table and CapacityChanged is raised.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal class RoutingCapacityManager : IContextLoggableCapacityManager, System.IDisposable
    {
        #region --- event ---

        /// <inheritdoc />
        public event System.EventHandler CapacityChanged;

        #endregion --- event ---

        #region --- capacity manager IContextLoggableCapacityManager ---

        /// <summary>
        /// Both named strategies must be present, or construction fails with a plain Exception.
        /// When several strategies share a name, the first match wins. The sequence is enumerated
        /// up to three times.
        /// </summary>
        public RoutingCapacityManager(IEnumerable<ICapacityStrategy> strategies,
                                      IRoutingCapacityManagerPolicy routingCapacityManagerPolicy,
                                      INodePolicy nodePolicy,
                                      ITestMonitorsPolicy testMonitorsPolicy,
                                      ICapacityManagerPolicy capacityManagerPolicy,
                                      ICancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(strategies);
            
            var tickCapacityStrategy = strategies.FirstOrDefault(s => s.StrategyName == "TickCapacityManager")
                                       ?? throw new Exception($"{"TickCapacityManager"} strategy is missing!");
            var defaultCapacityStrategy = strategies.FirstOrDefault(s => s.StrategyName == nameof(DefaultCapacityManager))
                                          ?? throw new Exception($"{nameof(DefaultCapacityManager)} strategy is missing!");

            ArgumentNullException.ThrowIfNull(routingCapacityManagerPolicy);
            CapacityStrategies = strategies.ToList();
            RoutingCapacityManagerPolicy = routingCapacityManagerPolicy;
            NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
            TestMonitorsPolicy = testMonitorsPolicy ?? throw new ArgumentNullException(nameof(testMonitorsPolicy));
            CapacityManagerPolicy = capacityManagerPolicy ??throw new ArgumentNullException(nameof(capacityManagerPolicy));
            CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));

            // This runs after NodePolicy is assigned because IsEnterpriseNode reads it. Enterprise
            // nodes always get the default strategy, and other nodes get it only in Default mode.
            // The choice is not revisited when the node type or mode changes later.
            ActiveCapacityManager = IsEnterpriseNode() || routingCapacityManagerPolicy.ExecutionCapacityManagerMode == CapacityManagerExecutionMode.Default
                                        ? defaultCapacityStrategy
                                        : tickCapacityStrategy;
            
            // Both policies must implement INotifyPropertyChanged, or the cast throws. Subscribing
            // last means no handler runs before every field is set.
            this.SubscribeToCapacityPolicyChanges();
        }

        /// <inheritdoc />
        public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable => ActiveCapacityManager.MaxCapacityTable;
        
        /// <inheritdoc />
        public bool TryAcquireCapacity(MonitorSetId monitorSet) => ((IContextLoggableCapacityManager)ActiveCapacityManager).TryAcquireCapacity(monitorSet, null);

        /// <inheritdoc />
        public bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger? logger) => ((IContextLoggableCapacityManager)ActiveCapacityManager).TryAcquireCapacity(monitorSet, logger);

        /// <inheritdoc />
        public bool TryReleaseCapacity(MonitorSetId monitorSet) => ((IContextLoggableCapacityManager)ActiveCapacityManager).TryReleaseCapacity(monitorSet, null);

        /// <inheritdoc />
        public bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger? logger) => ((IContextLoggableCapacityManager)ActiveCapacityManager).TryReleaseCapacity(monitorSet, logger);

        /// <inheritdoc />
        public int GetAvailableCapacity(MonitorSetId monitorSet) => ActiveCapacityManager.GetAvailableCapacity(monitorSet);

        /// <inheritdoc />
        public int GetMaxCapacity(MonitorSetId monitorSet) => ActiveCapacityManager.GetMaxCapacity(monitorSet);

        /// <summary>
        /// The pending timer and its registration are disposed before anything else, so a waiting
        /// refresh cannot start afterwards. Distinct disposes a strategy instance listed twice only
        /// once, null entries are skipped, and unused strategies are disposed too.
        /// </summary>
        public void Dispose()
        {
            this._capacityUpdatesTimeoutToken?.Dispose();
            this._capacityUpdatesTokenCallbackRegistration.Dispose();
            this.UnsubscribeToCapacityPolicyChanges();
            
            foreach (var strategy in this.CapacityStrategies.Distinct())
            {
                strategy?.Dispose();
            }
        }

        #endregion --- capacity manager ---

        #region --- internal methods ---

        private void SubscribeToCapacityPolicyChanges()
        {            
            ((INotifyPropertyChanged)this.NodePolicy).PropertyChanged += this.NodePolicy_PropertyChanged;
            ((INotifyPropertyChanged)this.TestMonitorsPolicy).PropertyChanged += this.TestMonitorsPolicy_PropertyChanged;
        }

        private void UnsubscribeToCapacityPolicyChanges()
        {
            ((INotifyPropertyChanged)this.NodePolicy).PropertyChanged -= this.NodePolicy_PropertyChanged;
            ((INotifyPropertyChanged)this.TestMonitorsPolicy).PropertyChanged -= this.TestMonitorsPolicy_PropertyChanged;
        }

        /// <summary>
        /// Only CoresAllowed restarts the wait, compared ordinally. Null or empty names, which by
        /// convention mean every property changed, are ignored.
        /// </summary>
        private void NodePolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (!string.IsNullOrEmpty(propertyName)
                && string.Equals(propertyName, nameof(this.NodePolicy.CoresAllowed), System.StringComparison.Ordinal))
            {
                this.RefreshCapacityUpdateTimeoutToken();
            }
        }

        private void TestMonitorsPolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (!string.IsNullOrEmpty(propertyName)
                && string.Equals(propertyName, nameof(this.TestMonitorsPolicy.MonitorSetsObjectTable), System.StringComparison.Ordinal))
            {
                this.RefreshCapacityUpdateTimeoutToken();
            }
        }

        /// <summary>
        /// Each call starts a fresh wait and discards the previous one, so only the last change in
        /// a burst triggers a refresh. For example, with a 5-second wait and changes at 0 s and 3
        /// s, the first timer is dropped at 3 s and a single refresh runs at 8 s.
        /// </summary>
        private void RefreshCapacityUpdateTimeoutToken()
        {
            // The policy value is multiplied by 1000 to get milliseconds, so 5 becomes 5000. Zero
            // or a negative value skips the timer and refreshes at once, on the thread that raised
            // the change.
            int maxWaitIntervalMs = (int)(long)this.CapacityManagerPolicy.MaxCapacityUpdatesWaitInterval * 1000;
            if (maxWaitIntervalMs > 0)
            {               
                // Because this source is linked to the host token, host cancellation also cancels
                // it, which runs the refresh callback without waiting.
                CancellationTokenSource capacityUpdatesTimeoutToken = CancellationTokenSource.CreateLinkedTokenSource(this.CancellationToken.Token);
                CancellationTokenRegistration tokenCallbackRegistration = capacityUpdatesTimeoutToken.Token.Register(this.CapacityPoliciesUpdates_TokenTimeout);
                capacityUpdatesTimeoutToken.CancelAfter(maxWaitIntervalMs);

                // The new source and registration are stored before the old ones are disposed.
                // Disposing the old registration unhooks its callback, so a superseded timer does
                // not refresh.
                var oldCapacityUpdatesTimeoutToken = Interlocked.Exchange(ref this._capacityUpdatesTimeoutToken, capacityUpdatesTimeoutToken);
                CancellationTokenRegistration oldTokenCallbackRegistration = this._capacityUpdatesTokenCallbackRegistration;
                this._capacityUpdatesTokenCallbackRegistration = tokenCallbackRegistration;
                oldTokenCallbackRegistration.Dispose();
                oldCapacityUpdatesTimeoutToken?.Dispose();
            }
            else
            {
                // Handle case when wait time is 0 => execute callback immediately
                this.CapacityPoliciesUpdates_TokenTimeout();
            }
        }

        /// <summary>
        /// The shared fields are cleared first, so the next change starts a new wait. The table is
        /// rebuilt before CapacityChanged is raised, so subscribers read the new limits.
        /// </summary>
        private void CapacityPoliciesUpdates_TokenTimeout()
        {
            CancellationTokenSource? capacityUpdatesTimeoutToken = Interlocked.Exchange(ref this._capacityUpdatesTimeoutToken, null);
            CancellationTokenRegistration tokenCallbackRegistration = this._capacityUpdatesTokenCallbackRegistration;
            this._capacityUpdatesTokenCallbackRegistration = default;
            capacityUpdatesTimeoutToken?.Dispose();
            tokenCallbackRegistration.Dispose();
            // Refresh capacity table
            ActiveCapacityManager.RefreshCapacity();
            this.CapacityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// EntGenA counts as enterprise here, unlike IsNonEnterpriseNode in
        /// MonitorCapacityCalculator, which excludes only the two node-group types.
        /// </summary>
        private bool IsEnterpriseNode()
        {
            return this.NodePolicy.NodeType is AvailableSyntheticNetworkType.NodeGroup or AvailableSyntheticNetworkType.VirtualMachineClusterNodeGroup ||
                   this.NodePolicy.NodeType is AvailableSyntheticNetworkType.EntGenA;
        }
        #endregion --- internal methods ---

        /// <summary>
        /// Keeps every injected strategy, not just the active one, so Dispose can release them all.
        /// </summary>
        private IReadOnlyCollection<ICapacityStrategy> CapacityStrategies { get; }
        /// <summary>
        /// Assigned only in the constructor, and every capacity call is forwarded to it.
        /// </summary>
        private ICapacityStrategy ActiveCapacityManager { get; set; }
        /// <summary>
        /// The pending wait's source, or null when no wait is running. It is swapped with
        /// Interlocked.Exchange by both the refresh path and the timeout path.
        /// </summary>
        private CancellationTokenSource? _capacityUpdatesTimeoutToken;
        /// <summary>
        /// Registration of the timeout callback for the pending source. It is default when none is
        /// pending, and disposing a default registration does nothing.
        /// </summary>
        private CancellationTokenRegistration _capacityUpdatesTokenCallbackRegistration;

        #region --- instance properties ---
        private IRoutingCapacityManagerPolicy RoutingCapacityManagerPolicy { get; }
        private INodePolicy NodePolicy { get; }
        private ITestMonitorsPolicy TestMonitorsPolicy { get; }
        private ICapacityManagerPolicy CapacityManagerPolicy { get; }
        private ICancellationToken CancellationToken { get; }
        #endregion --- instance properties ---
    }
}
