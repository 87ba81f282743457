/*
 * Tracks how many execution slots each monitor set may use and how many are taken, handing slots
 * out and taking them back one at a time. The constructor builds the limits from the capacity
 * calculator and then listens for changes to the node and test-monitor policies. Such a change
 * starts or restarts a wait, and only when that wait ends are the limits recalculated and
 * CapacityChanged raised. Limits live in two dictionaries that are replaced whole and read without
 * a lock. Each monitor set's used count is guarded by its own lock object, so acquire and release
 * on different sets do not block each other.
 */
using System.ComponentModel;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;


namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

internal class DefaultCapacityManager : ICapacityStrategy, IContextLoggableCapacityManager
{
    /// <summary>
    /// Pending wait for policy changes: the linked source whose cancellation triggers the
    /// recalculation, or null when no wait is pending.
    /// </summary>
    private CancellationTokenSource? _capacityUpdatesTimeoutToken;
    /// <summary>
    /// Registration of the recalculation callback on the pending source, kept so it can be
    /// disposed; disposing it unregisters the callback, so a replaced wait never fires.
    /// </summary>
    private CancellationTokenRegistration _capacityUpdatesTokenCallbackRegistration;

    /// <summary>
    /// Mutable per-monitor-set state; the same instance is carried across recalculations so slots
    /// already taken stay counted.
    /// </summary>
    private sealed class MonitorSetRuntimeState
    {
        public int CurrentUsedCapacity { get; set; }
        /// <summary>
        /// The limit the used count is checked against; a recalculation can lower it below
        /// CurrentUsedCapacity.
        /// </summary>
        public int AvailableCapacity { get; set; }
        /// <summary>
        /// Guards both counters; the only read outside it is the early AvailableCapacity check in
        /// TryAcquireCapacity.
        /// </summary>
        public object CapacityLock { get; } = new object();

        public MonitorSetRuntimeState(int availableCapacity)
        {
            AvailableCapacity = availableCapacity;
            CurrentUsedCapacity = 0;
        }
    }

    /// <summary>
    /// Last published limits per monitor set; replaced whole, never changed in place here, and read
    /// through Volatile.Read so a reader sees one complete table.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> _maxCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();
    /// <summary>
    /// Runtime state per monitor set, replaced whole together with the limits table; a set missing
    /// from it makes acquire and release return false and the available count 0.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetRuntimeState> _monitorSetStates = new Dictionary<MonitorSetId, MonitorSetRuntimeState>();
    /// <summary>
    /// Serializes recalculations so two concurrent rebuilds cannot overwrite each other's published
    /// tables.
    /// </summary>
    private readonly object _capacityUpdateLock = new object();

    public event EventHandler? CapacityChanged;

    private IMonitorCapacityCalculator MonitorCapacityCalculator { get; }
    private ITestMonitorsPolicy TestMonitorsPolicy { get; }
    private INodePolicy NodePolicy { get; }
    private ICapacityManagerPolicy Policy { get; }
    private IAgentLogger ClassLogger { get; }
    protected ICancellationToken CancellationToken { get; set; }

    public DefaultCapacityManager(
        IMonitorCapacityCalculator monitorCapacityCalculator,
        ITestMonitorsPolicy testMonitorsPolicy,
        INodePolicy nodePolicy,
        ICapacityManagerPolicy capacityManagerPolicy,
        IAgentLoggerFactory loggerFactory,
        ICancellationToken cancellationToken)
    {
        MonitorCapacityCalculator = monitorCapacityCalculator ?? throw new ArgumentNullException(nameof(monitorCapacityCalculator));
        TestMonitorsPolicy = testMonitorsPolicy ?? throw new ArgumentNullException(nameof(testMonitorsPolicy));
        NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        Policy = capacityManagerPolicy ?? throw new ArgumentNullException(nameof(capacityManagerPolicy));
        ArgumentNullException.ThrowIfNull(loggerFactory);
        ClassLogger = loggerFactory.CreateLogger<DefaultCapacityManager>();
        CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
        
        Initialize();
    }

    public string StrategyName => "DefaultCapacityManager";

    /// <summary>
    /// Recalculates at once and raises CapacityChanged, skipping the wait that policy notifications
    /// go through; a pending wait is left running and will recalculate again when it ends.
    /// </summary>
    public void RefreshCapacity()
    {
        CalculateMaxCapacity();
        OnCapacityChanged();
    }

    public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable => Volatile.Read(ref _maxCapacityTable);

    public bool TryAcquireCapacity(MonitorSetId monitorSet)
    {
        return TryAcquireCapacity(monitorSet, null);
    }

    /// <summary>
    /// Takes one slot if the set is known and its count is below the limit. Example: with limit 3
    /// and 3 used, it logs a warning and returns false; with 2 used, the count becomes 3 and it
    /// returns true. A limit of 0 or below returns false before the lock is taken, and without
    /// logging.
    /// </summary>
    public bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        if (!TryGetMonitorSetState(monitorSet, out var state))
            return false;

        if (state.AvailableCapacity <= 0)
            return false;

        // A logger from the caller takes the messages; otherwise the class logger does.
        var log = logger ?? ClassLogger;

        lock (state.CapacityLock)
        {
            // Atomically check and increment under the lock
            if (state.CurrentUsedCapacity >= state.AvailableCapacity)
            {
                log.Warning("Capacity full. Cannot acquire. Current: {CurrentUsedCapacity}, Max: {MaxCapacity}.", state.CurrentUsedCapacity, state.AvailableCapacity);
                return false;
            }

            state.CurrentUsedCapacity++;
            CapacityAcquired(log, monitorSet, state.CurrentUsedCapacity, state.AvailableCapacity);
            return true;
        }
    }

    public bool TryReleaseCapacity(MonitorSetId monitorSet)
    {
        return TryReleaseCapacity(monitorSet, null);
    }

    /// <summary>
    /// Gives back one slot, and the count never goes below zero, so a release without a matching
    /// acquire logs a warning and returns false. Releases still succeed after the limit was
    /// lowered, which is how usage drops back under a reduced limit.
    /// </summary>
    public bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        if (!TryGetMonitorSetState(monitorSet, out var state))
            return false;

        var log = logger ?? ClassLogger;

        lock (state.CapacityLock)
        {
            // Atomically check and decrement under the lock
            if (state.CurrentUsedCapacity <= 0)
            {
                log.Warning("Capacity release failed. Current: {CurrentUsedCapacity}, Max: {MaxCapacity}.", state.CurrentUsedCapacity, state.AvailableCapacity);
                return false;
            }

            state.CurrentUsedCapacity--;
            CapacityReleased(log, monitorSet, state.CurrentUsedCapacity, state.AvailableCapacity);
            return true;
        }
    }

    /// <summary>
    /// Returns free slots, clamped at zero because a recalculation can set the limit below the
    /// slots already held: limit 2 with 3 held gives -1, reported as 0.
    /// </summary>
    public int GetAvailableCapacity(MonitorSetId monitorSet)
    {
        if (!TryGetMonitorSetState(monitorSet, out var state))
            return 0;

        lock (state.CapacityLock)
        {
            var available = state.AvailableCapacity - state.CurrentUsedCapacity;
            return Math.Max(0, available);
        }
    }

    /// <summary>
    /// Reads the published limits table rather than the runtime state, so held slots are not
    /// subtracted; an unknown set gives 0.
    /// </summary>
    public int GetMaxCapacity(MonitorSetId monitorSet)
    {
        return MaxCapacityTable.TryGetValue(monitorSet, out var capacityAttributes)
            ? capacityAttributes.ExecutionCapacity
            : 0;
    }

    /// <summary>
    /// Raised after every recalculation, on the thread that ran it, which after a policy change is
    /// the thread running the token callback.
    /// </summary>
    protected virtual void OnCapacityChanged()
    {
        ClassLogger.Warning($"Capacity changed");
        CapacityChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The explicit casts throw InvalidCastException if either policy does not implement
    /// INotifyPropertyChanged, which makes construction fail.
    /// </summary>
    protected virtual void SubscribeToCapacityPolicyChanges()
    {
        var testMonitorPolicyBase = (INotifyPropertyChanged)TestMonitorsPolicy;
        testMonitorPolicyBase.PropertyChanged += TestMonitorsPolicy_PropertyChanged;

        var nodePolicyBase = (INotifyPropertyChanged)NodePolicy;
        nodePolicyBase.PropertyChanged += NodePolicy_PropertyChanged;
    }

    /// <summary>
    /// Only a change of CoresAllowed restarts the wait; other property names, and null or empty
    /// ones, are ignored.
    /// </summary>
    protected virtual void NodePolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = e.PropertyName;

        if (!string.IsNullOrEmpty(propertyName) && string.Equals(propertyName, nameof(NodePolicy.CoresAllowed), StringComparison.Ordinal))
            RefreshCapacityUpdateTimeoutToken();
    }

    /// <summary>
    /// Only a change of MonitorSetsObjectTable restarts the wait.
    /// </summary>
    protected virtual void TestMonitorsPolicy_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = e.PropertyName;
        if (!string.IsNullOrEmpty(propertyName) && string.Equals(propertyName, nameof(ITestMonitorsPolicy.MonitorSetsObjectTable), StringComparison.Ordinal))
            RefreshCapacityUpdateTimeoutToken();
    }

    /// <summary>
    /// Each call replaces the pending source with a new one set to fire after
    /// MaxCapacityUpdatesWaitInterval seconds, so a burst of changes leads to one recalculation
    /// after the last of them. Example: interval 5 gives 5000 ms; changes at 0 s and 3 s
    /// recalculate once at about 8 s. An interval of 0 or below recalculates immediately.
    /// </summary>
    protected virtual void RefreshCapacityUpdateTimeoutToken()
    {
        int timeoutMilliseconds = (int)(long)Policy.MaxCapacityUpdatesWaitInterval * 1000;

        if (timeoutMilliseconds > 0)
        {
            // Linked to the manager's token, so cancelling that token also fires the callback and
            // recalculates early.
            var newTimeoutToken = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.Token);
            var newCallbackRegistration = newTimeoutToken.Token.Register(CapacityPoliciesUpdates_TokenTimeout);
            newTimeoutToken.CancelAfter(timeoutMilliseconds);

            var oldTimeoutToken = Interlocked.Exchange(ref _capacityUpdatesTimeoutToken, newTimeoutToken);
            // The old registration is disposed before its source, which unregisters its callback
            // so the replaced wait cannot recalculate as well.
            var oldCallbackRegistration = _capacityUpdatesTokenCallbackRegistration;
            _capacityUpdatesTokenCallbackRegistration = newCallbackRegistration;

            // Dispose old objects after the new ones are in place
            oldCallbackRegistration.Dispose();
            oldTimeoutToken?.Dispose();
        }
        else
        {
            CapacityPoliciesUpdates_TokenTimeout();
        }
    }

    /// <summary>
    /// Runs when the wait ends, or directly for an interval of 0 or below. It clears and disposes
    /// the pending source and registration so the next change starts a fresh wait, then
    /// recalculates and raises CapacityChanged.
    /// </summary>
    protected virtual void CapacityPoliciesUpdates_TokenTimeout()
    {
        // Dispose the old token source properly to release memory
        var oldTimeoutToken = Interlocked.Exchange(ref _capacityUpdatesTimeoutToken, null);
        var oldCallbackRegistration = _capacityUpdatesTokenCallbackRegistration;
        _capacityUpdatesTokenCallbackRegistration = default;

        oldTimeoutToken?.Dispose();
        oldCallbackRegistration.Dispose();

        CalculateMaxCapacity();
        OnCapacityChanged();
    }

    #region IDisposable Support

    private bool disposedValue = false;

    /// <summary>
    /// disposedValue turns repeated calls into no-ops; the managed path drops the pending wait and
    /// detaches the policy handlers, so later policy changes trigger no recalculation.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _capacityUpdatesTimeoutToken?.Dispose();
                _capacityUpdatesTokenCallbackRegistration.Dispose();
                UnsubscribeToCapacityPolicyChanges();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion IDisposable Support

    /// <summary>
    /// Fills both tables before subscribing, so queries are answered as soon as construction
    /// finishes.
    /// </summary>
    private void Initialize()
    {
        CalculateMaxCapacity();
        SubscribeToCapacityPolicyChanges();
    }

    /// <summary>
    /// Reads the state table once with Volatile.Read, so the lookup works on one complete published
    /// table even while a recalculation swaps it.
    /// </summary>
    private bool TryGetMonitorSetState(MonitorSetId monitorSet, out MonitorSetRuntimeState state)
    {
        var states = Volatile.Read(ref _monitorSetStates);
        return states.TryGetValue(monitorSet, out state!);
    }

    /// <summary>
    /// Rebuilds both tables, with the calculator running before the update lock is taken. Inside
    /// the lock, sets still present keep their state and held count and get the new limit, new sets
    /// start with nothing used, and sets no longer returned are dropped, so releases for them
    /// return false. Example: limit 4 with 3 held and a new limit of 2 keeps 3 used, and acquires
    /// fail until two releases bring usage to 1.
    /// </summary>
    private void CalculateMaxCapacity()
    {
        var newCapacityTable = this.MonitorCapacityCalculator.CalculateTestsCapacityTable();

        lock (_capacityUpdateLock)
        {
            var oldStates = _monitorSetStates;
            var newStates = new Dictionary<MonitorSetId, MonitorSetRuntimeState>();

            foreach (var entry in newCapacityTable)
            {
                if (oldStates.TryGetValue(entry.Key, out var existing))
                {
                    lock (existing.CapacityLock)
                    {
                        existing.AvailableCapacity = entry.Value.ExecutionCapacity;
                        // Held slots stay counted; acquires fail until releases bring usage below the new limit.
                    }
                    newStates[entry.Key] = existing;
                }
                else
                {
                    newStates[entry.Key] = new MonitorSetRuntimeState(entry.Value.ExecutionCapacity);
                }
            }

            // Atomically update both tables under the lock
            Volatile.Write(ref _maxCapacityTable, new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>(newCapacityTable));
            Volatile.Write(ref _monitorSetStates, newStates);
        }
    }

    private void UnsubscribeToCapacityPolicyChanges()
    {
        var testMonitorPolicyBase = (INotifyPropertyChanged)TestMonitorsPolicy;
        testMonitorPolicyBase.PropertyChanged -= TestMonitorsPolicy_PropertyChanged;

        var nodePolicyBase = (INotifyPropertyChanged)NodePolicy;
        nodePolicyBase.PropertyChanged -= NodePolicy_PropertyChanged;
    }
    
    /// <summary>
    /// Overridable hook called under the set's lock after a successful acquire; the base version
    /// only logs the counts and does nothing for a null logger.
    /// </summary>
    protected virtual void CapacityAcquired(IAgentLogger logger, MonitorSetId monitorSet, int currentCount, int maxCapacity)
    {
        if (logger == null) return;
        logger.Info("Capacity acquired.  Current: {CurrentUsedCapacity}  Max: {MaxCapacity}.",
                    currentCount,
                    maxCapacity);
    }

    /// <summary>
    /// Overridable hook called under the set's lock after a successful release; the base version
    /// only logs the counts and does nothing for a null logger.
    /// </summary>
    protected virtual void CapacityReleased(IAgentLogger logger, MonitorSetId monitorSet, int currentCount, int maxCapacity)
    {
        if (logger == null) return;
        logger.Info("Capacity released.  Current: {CurrentUsedCapacity}  Max: {MaxCapacity}.",
                    currentCount,
                    maxCapacity);
    }
}
