/*
 * Tracks, for each monitor set, how many execution slots it may use and how many are held. A
 * calculator produces the limit table, and CalculateMaxCapacity publishes it together with a table
 * of runtime states, one per set. Callers acquire and release slots against those states under a
 * lock for each set. A change to the monitors policy or the cores policy restarts a debounce
 * timer; when the timer fires, the limits are recalculated and CapacityChanged is raised. Both
 * tables are replaced whole and read through Volatile, so readers work on a snapshot without
 * taking the update lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

internal class DefaultCapacityManager : ICapacityStrategy, IContextLoggableCapacityManager, ICapacityManager, IDisposable
{
    #region Private Members

    /// <summary>
    /// Published limit table. It is replaced, never edited, on each recalculation and read without
    /// a lock through Volatile.Read. It is empty only until the constructor's first calculation.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> _maxCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();
    /// <summary>
    /// Runtime states, replaced together with the limit table. A set that survives a recalculation
    /// keeps the same state object, so its held slots carry over.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetRuntimeState> _monitorSetStates = new Dictionary<MonitorSetId, MonitorSetRuntimeState>();

    /// <summary>
    /// Pending debounce timer, or null when no recalculation from a policy change is scheduled.
    /// </summary>
    private CancellationTokenSource _capacityUpdatesTimeoutToken;
    /// <summary>
    /// Callback registration on the pending timer; it is disposed whenever the timer is replaced or
    /// fires.
    /// </summary>
    private CancellationTokenRegistration _capacityUpdatesTokenCallbackRegistration;
    /// <summary>
    /// Serializes CalculateMaxCapacity, so each run merges into the state table the previous run
    /// published.
    /// </summary>
    private readonly object _capacityUpdateLock = new object();
    private bool disposedValue = false;

    #endregion

    #region Protected Properties

    private IMonitorCapacityCalculator MonitorCapacityCalculator { get; }
    private ITestMonitorsPolicy TestMonitorsPolicy { get; }
    private INodePolicy NodePolicy { get; }
    private ICapacityManagerPolicy Policy { get; }
    private IAgentLogger ClassLogger { get; }
    /// <summary>
    /// Outer cancellation. Each debounce timer is linked to its Token, so cancelling it fires any
    /// pending recalculation at once.
    /// </summary>
    protected ICancellationToken CancellationToken { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Every dependency is required. The instance fills both tables and subscribes to policy
    /// changes before the constructor returns.
    /// </summary>
    public DefaultCapacityManager(IMonitorCapacityCalculator monitorCapacityCalculator,
        ITestMonitorsPolicy testMonitorsPolicy,
        INodePolicy nodePolicy,
        ICapacityManagerPolicy capacityManagerPolicy,
        IAgentLoggerFactory loggerFactory,
        ICancellationToken cancellationToken)
    {
        this.MonitorCapacityCalculator = monitorCapacityCalculator ?? throw new ArgumentNullException(nameof(monitorCapacityCalculator));
        this.TestMonitorsPolicy = testMonitorsPolicy ?? throw new ArgumentNullException(nameof(testMonitorsPolicy));
        this.NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        this.Policy = capacityManagerPolicy ?? throw new ArgumentNullException(nameof(capacityManagerPolicy));
        ArgumentNullException.ThrowIfNull(loggerFactory, nameof(loggerFactory));
        this.ClassLogger = loggerFactory.CreateLogger<DefaultCapacityManager>();
        this.CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));

        Initialize();
    }

    #endregion

    #region ICapacityStrategy Implementation

    public event EventHandler CapacityChanged;

    public string StrategyName => nameof(DefaultCapacityManager);

    /// <summary>
    /// Recalculates immediately, bypassing the debounce timer, and raises CapacityChanged even when
    /// no limit differs.
    /// </summary>
    public void RefreshCapacity()
    {
        CalculateMaxCapacity();
        OnCapacityChanged();
    }

    #endregion

    #region ICapacityManager Implementation

    public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable => 
        Volatile.Read(ref _maxCapacityTable);

    public bool TryAcquireCapacity(MonitorSetId monitorSet)
    {
        return TryAcquireCapacity(monitorSet, null);
    }

    public bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger logger)
    {
        // Unknown sets, and sets whose limit is zero or negative, fail here without logging. The
        // limit is checked again under the lock below, and that check decides.
        if (!TryGetMonitorSetState(monitorSet, out MonitorSetRuntimeState state) || state.AvailableCapacity <= 0)
        {
            return false;
        }

        var activeLogger = logger ?? ClassLogger;

        lock (state.CapacityLock)
        {
            // Example: with limit 3 and used 3 the call is refused with a warning; with used 2 the
            // count becomes 3 and the call succeeds. After a recalculation lowers the limit, used
            // can exceed it, and acquires are still refused.
            if (state.CurrentUsedCapacity >= state.AvailableCapacity)
            {
                activeLogger.Warning("Capacity full. Cannot acquire. Current: {CurrentUsedCapacity}, Max: {MaxCapacity}.", state.CurrentUsedCapacity, state.AvailableCapacity);
                return false;
            }

            state.CurrentUsedCapacity++;
            CapacityAcquired(activeLogger, monitorSet, state.CurrentUsedCapacity, state.AvailableCapacity);

            return true;
        }
    }

    public bool TryReleaseCapacity(MonitorSetId monitorSet)
    {
        return TryReleaseCapacity(monitorSet, null);
    }

    public bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger logger)
    {
        if (!TryGetMonitorSetState(monitorSet, out MonitorSetRuntimeState state))
        {
            return false;
        }

        var activeLogger = logger ?? ClassLogger;

        lock (state.CapacityLock)
        {
            // A release with nothing held is refused and logged, so the count never goes below
            // zero.
            if (state.CurrentUsedCapacity <= 0)
            {
                activeLogger.Warning("Capacity release failed. Current: {CurrentUsedCapacity}, Max: {MaxCapacity}.", state.CurrentUsedCapacity, state.AvailableCapacity);
                return false;
            }

            state.CurrentUsedCapacity--;
            CapacityReleased(activeLogger, monitorSet, state.CurrentUsedCapacity, state.AvailableCapacity);

            return true;
        }
    }

    /// <summary>
    /// Free slots are the limit minus used, read under the set's lock so the two values agree.
    /// Example: a limit lowered from 5 to 2 with 4 held gives -2, clamped to 0. Unknown sets also
    /// return 0.
    /// </summary>
    public int GetAvailableCapacity(MonitorSetId monitorSet)
    {
        if (!TryGetMonitorSetState(monitorSet, out MonitorSetRuntimeState state))
        {
            return 0;
        }

        lock (state.CapacityLock)
        {
            var freeExecutionCapacity = state.AvailableCapacity - state.CurrentUsedCapacity;
            return Math.Max(0, freeExecutionCapacity);
        }
    }

    /// <summary>
    /// Returns the calculated limit regardless of how many slots are held, or 0 for a set absent
    /// from the published table.
    /// </summary>
    public int GetMaxCapacity(MonitorSetId monitorSet)
    {
        return MaxCapacityTable.TryGetValue(monitorSet, out MonitorSetCapacityAttributes capacity)
            ? capacity.ExecutionCapacity
            : 0;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Called after every recalculation, whether it was triggered directly, by the timer, or by the
    /// immediate fallback.
    /// </summary>
    protected virtual void OnCapacityChanged()
    {
        ClassLogger.Warning("Capacity changed");
        CapacityChanged?.Invoke(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// Both policies must implement INotifyPropertyChanged; otherwise the cast throws
    /// InvalidCastException, which surfaces from the constructor.
    /// </summary>
    protected virtual void SubscribeToCapacityPolicyChanges()
    {
        var tmp1 = (INotifyPropertyChanged)TestMonitorsPolicy;
        tmp1.PropertyChanged += TestMonitorsPolicy_PropertyChanged;

        var tmp2 = (INotifyPropertyChanged)NodePolicy;
        tmp2.PropertyChanged += NodePolicy_PropertyChanged;
    }

    protected virtual void NodePolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        string name = e.PropertyName;

        // Only a change to CoresAllowed restarts the timer. Other properties, and a null or empty
        // name (the convention for "all properties changed"), are ignored.
        if (!string.IsNullOrEmpty(name) && string.Equals(name, nameof(INodePolicy.CoresAllowed), StringComparison.Ordinal))
            RefreshCapacityUpdateTimeoutToken();
    }

    protected virtual void TestMonitorsPolicy_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        string name = e.PropertyName;

        if (!string.IsNullOrEmpty(name) && string.Equals(name, nameof(ITestMonitorsPolicy.MonitorSetsObjectTable), StringComparison.Ordinal))
            RefreshCapacityUpdateTimeoutToken();
    }

    /// <summary>
    /// Debounces policy changes: each call replaces the pending timer, so a burst of notifications
    /// yields one recalculation after the last one plus the wait. Example: a wait of 2 gives 2000
    /// ms. A wait of 0 or less recalculates synchronously on the notifying thread.
    /// </summary>
    protected virtual void RefreshCapacityUpdateTimeoutToken()
    {
        int waitMaxMilliseconds = (int)(long)Policy.MaxCapacityUpdatesWaitInterval * 1000;

        if (waitMaxMilliseconds > 0)
        {
            // Linked to the outer token, so cancelling the outer token also cancels this timer and
            // runs its callback.
            var newCancelToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.Token);
            var newTokenRegistration = newCancelToken.Token.Register(CapacityPoliciesUpdates_TokenTimeout);
            newCancelToken.CancelAfter(waitMaxMilliseconds);
            
            // The new timer is swapped in first. The old registration is then disposed before the
            // old source, so the replaced timer can no longer trigger a recalculation.
            var oldCancelToken = Interlocked.Exchange(ref _capacityUpdatesTimeoutToken, newCancelToken);
            var oldTokenRegistration = _capacityUpdatesTokenCallbackRegistration;
            _capacityUpdatesTokenCallbackRegistration = newTokenRegistration;

            oldTokenRegistration.Dispose();
            oldCancelToken?.Dispose();
        }
        else
        {
            CapacityPoliciesUpdates_TokenTimeout();
        }
    }

    /// <summary>
    /// Runs when the timer elapses, when the outer token is cancelled, or directly when no wait is
    /// configured. It clears the pending timer so the next notification starts a fresh one, then
    /// recalculates and notifies.
    /// </summary>
    protected virtual void CapacityPoliciesUpdates_TokenTimeout()
    {
        var oldCancelToken = Interlocked.Exchange(ref _capacityUpdatesTimeoutToken, null);
        var oldTokenRegistration = _capacityUpdatesTokenCallbackRegistration;
        _capacityUpdatesTokenCallbackRegistration = default;

        oldCancelToken?.Dispose();
        oldTokenRegistration.Dispose();

        CalculateMaxCapacity();
        OnCapacityChanged();
    }

    #endregion

    #region IDisposable implementation

    /// <summary>
    /// disposedValue makes repeated calls do nothing. The first call disposes the pending timer and
    /// its registration and unsubscribes from both policies.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Dispose the cancellation tokens
                _capacityUpdatesTimeoutToken?.Dispose();
                _capacityUpdatesTokenCallbackRegistration.Dispose();

                this.UnsubscribeToCapacityPolicyChanges();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// The first calculation runs on the constructor's thread. Later ones come from the policy
    /// handlers or from RefreshCapacity.
    /// </summary>
    private void Initialize()
    {
        CalculateMaxCapacity();
        SubscribeToCapacityPolicyChanges();
    }

    /// <summary>
    /// Reads a single snapshot of the state table. A state returned here stays in use if a later
    /// recalculation keeps the set, because states are reused by reference.
    /// </summary>
    private bool TryGetMonitorSetState(MonitorSetId monitorSet, out MonitorSetRuntimeState state)
    {
        IReadOnlyDictionary<MonitorSetId, MonitorSetRuntimeState> stateTable = Volatile.Read(ref _monitorSetStates);
        return stateTable.TryGetValue(monitorSet, out state);
    }

    private void CalculateMaxCapacity()
    {
        // The calculator runs outside the update lock; only merging and publishing are serialized.
        IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> capacityTable = this.MonitorCapacityCalculator.CalculateTestsCapacityTable();

        lock (_capacityUpdateLock)
        {
            IReadOnlyDictionary<MonitorSetId, MonitorSetRuntimeState> existingStates = _monitorSetStates;
            var updatedStates = new Dictionary<MonitorSetId, MonitorSetRuntimeState>();

            foreach (KeyValuePair<MonitorSetId, MonitorSetCapacityAttributes> capacity in capacityTable)
            {
                // A set already tracked keeps its state object and held count; only its limit
                // changes. Sets missing from the new table are not carried over, so later acquires
                // and releases for them return false.
                if (existingStates.TryGetValue(capacity.Key, out MonitorSetRuntimeState existingState))
                {
                    lock (existingState.CapacityLock)
                    {
                        existingState.AvailableCapacity = capacity.Value.ExecutionCapacity;
                        // Held slots stay counted; acquires fail until releases bring usage below the new limit.
                    }

                    updatedStates[capacity.Key] = existingState;
                }
                else
                {
                    // A set seen for the first time starts with no slots held.
                    updatedStates[capacity.Key] = new MonitorSetRuntimeState(capacity.Value.ExecutionCapacity);
                }
            }

            // A copy of the calculator's table is published first and the states second. A reader
            // between the two writes may see the new limits alongside the old states.
            Volatile.Write(ref _maxCapacityTable, new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>(capacityTable));
            Volatile.Write(ref _monitorSetStates, updatedStates);
        }
    }

    private void UnsubscribeToCapacityPolicyChanges()
    {
        var tmp1 = (INotifyPropertyChanged)TestMonitorsPolicy;
        tmp1.PropertyChanged -= TestMonitorsPolicy_PropertyChanged;

        var tmp2 = (INotifyPropertyChanged)NodePolicy;
        tmp2.PropertyChanged -= NodePolicy_PropertyChanged;
    }
    #endregion

    protected virtual void CapacityAcquired(IAgentLogger logger, MonitorSetId monitorSet, int currentCount, int maxCapacity)
    {
        if (logger == null)
            return;

        logger.Info("Capacity acquired.  Current: {CurrentUsedCapacity}  Max: {MaxCapacity}.", currentCount, maxCapacity);
    }

    protected virtual void CapacityReleased(IAgentLogger logger, MonitorSetId monitorSet, int currentCount, int maxCapacity)
    {
        if (logger == null)
            return;

        logger.Info("Capacity released.  Current: {CurrentUsedCapacity}  Max: {MaxCapacity}.", currentCount, maxCapacity);
    }

    /// <summary>
    /// Mutable counters for one set. The manager touches them under CapacityLock, except for the
    /// quick limit check in TryAcquireCapacity.
    /// </summary>
    private sealed class MonitorSetRuntimeState
    {
        public int CurrentUsedCapacity { get; set; }

        public int AvailableCapacity { get; set; }

        public object CapacityLock { get; } = new object();

        public MonitorSetRuntimeState(int availableCapacity)
        {
            AvailableCapacity = availableCapacity;
            CurrentUsedCapacity = 0;
        }
    }
}
