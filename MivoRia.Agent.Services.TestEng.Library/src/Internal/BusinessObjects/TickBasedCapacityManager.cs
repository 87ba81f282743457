/*
 * Divides a node's CPU tick budget among monitor sets and hands out per-set execution slots
 * against it. A rebuild computes usable ticks from cores, ticks per core and a safety buffer,
 * turns each set's configured percentages and average intensity into a guaranteed count (NMin) and
 * a hard cap (NMax), and leaves the unreserved ticks as a shared pool for slots between NMin and
 * NMax. Acquire and release calls read the most recently published state table, change a set's
 * count under that set's lock, and nest the shared-pool lock inside it for burst slots. A rebuild
 * runs in the constructor on non-enterprise nodes and again on every RefreshCapacity call,
 * replacing all tables and raising CapacityChanged.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Threading;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using global::MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using global::MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;

internal class TickBasedCapacityManager : ICapacityStrategy, IContextLoggableCapacityManager, ICapacityManager, IDisposable
{
    // Small tolerance used to compare floating point tick calculations.
    private const double Epsilon = 0.000000001d;

    /// <summary>
    /// Intensity given to the results-processing set, which has no tick profile.
    /// </summary>
    private const double InitialIntensity = 1;

    // Percentages are expected to be between 0 and 1 after policy conversion.
    private const double MaxPossiblePercentage = 1d;

    /// <summary>
    /// Raised after each completed rebuild, outside the initialization lock.
    /// </summary>
    public event EventHandler? CapacityChanged;

    public TickBasedCapacityManager(
        INodePolicy nodePolicy,
        IMonitorSetCalculator monitorSetCalculator,
        ITickBasedCapacityManagerPolicy tickBasedCapacityManagerPolicy,
        ITestResultsWorkflowPolicy testResultsWorkflowPolicy,
        IAgentLoggerFactory loggerFactory)
    {
        this.NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        this.MonitorSetCalculator = monitorSetCalculator ?? throw new ArgumentNullException(nameof(monitorSetCalculator));
        this.TickBasedCapacityManagerPolicy = tickBasedCapacityManagerPolicy ?? throw new ArgumentNullException(nameof(tickBasedCapacityManagerPolicy));
        this.TestResultsWorkflowPolicy = testResultsWorkflowPolicy ?? throw new ArgumentNullException(nameof(testResultsWorkflowPolicy));

        ArgumentNullException.ThrowIfNull(loggerFactory);
        this.ClassLogger = loggerFactory.CreateLogger<TickBasedCapacityManager>();

        // Enterprise node types skip the first rebuild, so their tables stay empty until
        // RefreshCapacity runs and every lookup until then returns false or 0.
        if (!IsEnterpriseNode())
        {
            InitializeTickBudgets();
        }
    }

    public string StrategyName => "TickCapacityManager";

    /// <summary>
    /// Rebuilds every table from current policy, so all per-set counts and the shared pool usage
    /// restart at zero; validation failures throw out of this call.
    /// </summary>
    public void RefreshCapacity()
    {
        // Interface uses refresh naming. Internally, the manager recalculates tick goals.
        InitializeTickBudgets();
    }

    /// <summary>
    /// Returns the snapshot published by the last rebuild, including the results-processing set; a
    /// later rebuild swaps in a new dictionary rather than changing this one.
    /// </summary>
    public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable
    {
        get
        {
            return Volatile.Read(ref _maxCapacityTable);
        }
    }

    /// <summary>
    /// Logs through the class logger.
    /// </summary>
    public bool TryAcquireCapacity(MonitorSetId monitorSet)
    {
        return TryAcquireCapacity(monitorSet, null);
    }

    /// <summary>
    /// Fills guaranteed slots first and only then draws burst slots from the shared pool, which is
    /// what lets release decide that any slot above NMin was a burst slot. Returns false without
    /// logging for a set missing from the current table.
    /// </summary>
    public bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        if (!TryGetMonitorSetState(monitorSet, out TickBasedMonitorSetRuntimeState monitorSetState))
        {
            return false;
        }

        IAgentLogger capacityLogger = logger ?? this.ClassLogger;

        // The per-set lock is held for the whole decision, and the shared-pool lock is only ever
        // taken inside it, so the lock order is always set lock then pool lock.
        lock (monitorSetState.CapacityLock)
        {
            RuntimeLimits limits = monitorSetState.Limits;
            int currentUsedCapacity = monitorSetState.CurrentUsedCapacity;

            if (currentUsedCapacity >= limits.NMax)
            {
                capacityLogger.Warning(
                    "Capacity full. Cannot acquire.\n Current: {CurrentUsedCapacity}\n  Max: {MaxCapacity}.",
                    currentUsedCapacity,
                    limits.NMax);

                return false;
            }

            // Guaranteed slots cost nothing from the shared pool because their ticks were already
            // subtracted when the pool size was computed.
            if (currentUsedCapacity < limits.NMin)
            {
                // Guaranteed capacity. These ticks were reserved up front per policy.
                monitorSetState.CurrentUsedCapacity = currentUsedCapacity + 1;

                CapacityAcquired(
                    capacityLogger,
                    monitorSet,
                    monitorSetState.CurrentUsedCapacity,
                    limits.NMin,
                    limits.NMax,
                    GetSharedPoolCapacity(),
                    limits.Intensity,
                    GetMonitorSetUsedTicksPerSec(monitorSetState),
                    GetTotalUsedTicksPerSec(),
                    _totalUsableTicks);

                return true;
            }

            int remainingSharedPoolCapacity;

            // Burstable capacity. This pulls from the shared resource pool and preserves reserve.
            lock (_sharedPoolLock)
            {
                // Refuses when taking this slot's intensity would leave less than the reserve.
                // Example: pool 1600, reserve 10% is 160, used 1400, intensity 50 leaves 150,
                // which is below 160, so the call fails.
                if (!this.CanGrantBurstSlotUnsafe(limits.Intensity))
                {
                    capacityLogger.Warning("Capacity full. Shared resource pool unavailable. Cannot acquire");
                    return false;
                }

                // The count and the pool usage change together under both locks, so no other
                // acquire or release can see one updated without the other.
                monitorSetState.CurrentUsedCapacity = currentUsedCapacity + 1;
                _currentSharedPoolTicksUsed += limits.Intensity;
                remainingSharedPoolCapacity = GetRemainingSharedPoolCapacityUnsafe();
            }

            CapacityAcquired(
                capacityLogger,
                monitorSet,
                monitorSetState.CurrentUsedCapacity,
                limits.NMin,
                limits.NMax,
                remainingSharedPoolCapacity,
                limits.Intensity,
                GetMonitorSetUsedTicksPerSec(monitorSetState),
                GetTotalUsedTicksPerSec(),
                _totalUsableTicks);

            return true;
        }
    }

    public bool TryReleaseCapacity(MonitorSetId monitorSet)
    {
        return TryReleaseCapacity(monitorSet, null);
    }

    /// <summary>
    /// Returns false for an unknown set or a count already at zero; otherwise decrements by one and
    /// returns true.
    /// </summary>
    public bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        if (!TryGetMonitorSetState(monitorSet, out TickBasedMonitorSetRuntimeState monitorSetState))
        {
            return false;
        }

        IAgentLogger capacityLogger = logger ?? this.ClassLogger;

        lock (monitorSetState.CapacityLock)
        {
            int currentUsedCapacity = monitorSetState.CurrentUsedCapacity;

            if (currentUsedCapacity <= 0)
            {
                return false;
            }

            RuntimeLimits limits = monitorSetState.Limits;
            // Read before any change; it is replaced below only when this release returns ticks to
            // the pool.
            int remainingSharedPoolCapacity = this.GetRemainingSharedPoolCapacity();

            // Only burstable capacity is backed by the shared resource pool.
            if (currentUsedCapacity > limits.NMin)
            {
                lock (_sharedPoolLock)
                {
                    _currentSharedPoolTicksUsed -= limits.Intensity;
                    // Clamped so pool usage never goes negative, for instance after a rebuild
                    // reset it to zero.
                    _currentSharedPoolTicksUsed = Math.Max(0d, _currentSharedPoolTicksUsed);
                    remainingSharedPoolCapacity = GetRemainingSharedPoolCapacityUnsafe();
                }
            }

            monitorSetState.CurrentUsedCapacity = currentUsedCapacity - 1;

            CapacityReleased(
                capacityLogger,
                monitorSet,
                monitorSetState.CurrentUsedCapacity,
                limits.NMin,
                limits.NMax,
                remainingSharedPoolCapacity,
                limits.Intensity,
                GetMonitorSetUsedTicksPerSec(monitorSetState),
                GetTotalUsedTicksPerSec(),
                _totalUsableTicks);

            return true;
        }
    }

    /// <summary>
    /// Returns how many more acquires could succeed right now for this set, limited by its hard cap
    /// and by the shared pool less its reserve. Other sets draw on the same pool, so a later
    /// TryAcquireCapacity can still fail.
    /// </summary>
    public int GetAvailableCapacity(MonitorSetId monitorSet)
    {
        if (!TryGetMonitorSetState(monitorSet, out TickBasedMonitorSetRuntimeState monitorSetState))
        {
            return 0;
        }

        lock (monitorSetState.CapacityLock)
        {
            RuntimeLimits limits = monitorSetState.Limits;
            int currentUsedCapacity = monitorSetState.CurrentUsedCapacity;

            if (currentUsedCapacity >= limits.NMax)
            {
                return 0;
            }

            double remainingSharedPoolTicks;

            lock (_sharedPoolLock)
            {
                // Taken under the pool lock so it is a consistent difference between pool size and
                // usage.
                remainingSharedPoolTicks = _sharedPoolCapacityTicks - _currentSharedPoolTicksUsed;
            }

            int remainingHardCapSlots = limits.NMax - currentUsedCapacity;

            // Still inside guaranteed capacity.
            if (currentUsedCapacity < limits.NMin)
            {
                // Example: NMin 16, NMax 32, count 10, remaining pool 400, reserve 160, intensity
                // 50 gives 6 guaranteed plus floor(240 / 50) = 4 burst, and the result is min(10,
                // 22) = 10.
                int guaranteedSlotsRemaining = limits.NMin - currentUsedCapacity;
                int burstSlotsAvailable = GetBurstSlotsAvailable(limits, remainingSharedPoolTicks);

                int availableFromTicks = guaranteedSlotsRemaining + burstSlotsAvailable;

                return Math.Min(availableFromTicks, remainingHardCapSlots);
            }

            // Already using at least guaranteed capacity, so only burst is needed.
            int burstAvailable = GetBurstSlotsAvailable(limits, remainingSharedPoolTicks);

            return Math.Min(burstAvailable, remainingHardCapSlots);
        }
    }

    /// <summary>
    /// Returns the hard cap from the current table, or 0 for an unknown set.
    /// </summary>
    public int GetMaxCapacity(MonitorSetId monitorSet)
    {
        return TryGetMonitorSetState(monitorSet, out TickBasedMonitorSetRuntimeState monitorSetState)
            ? monitorSetState.Limits.NMax
            : 0;
    }

    /// <summary>
    /// Nothing here is owned, so disposing releases nothing.
    /// </summary>
    public void Dispose() { /* Intentionally left empty. */ }

    /// <summary>
    /// Builds complete new tables in locals and publishes them only at the end, so readers see
    /// either the old tables or the new ones, never a half-built mix.
    /// </summary>
    private void InitializeTickBudgets()
    {
        // Serializes rebuilds; acquire and release do not take this lock.
        lock (_initializationLock)
        {
            // A non-positive core count is treated as one core so the budget is never zero or
            // negative from that factor.
            int cores = this.NodePolicy.CoresAllowed <= 0 ? 1 : this.NodePolicy.CoresAllowed;
            double safetyBuffer = this.TickBasedCapacityManagerPolicy.SafetyBuffer;

            // Example: 4 cores at 1000 ticks per second per core with a 0.2 safety buffer gives 4
            // * 1000 * 0.8 = 3200 usable ticks.
            _totalUsableTicks =
                cores *
                this.TickBasedCapacityManagerPolicy.TicksPerSecondPerCore *
                (1d - safetyBuffer);

            IReadOnlyDictionary<MonitorSetId, TickProfile> profiles = GetInitialProfiles();
            // Both checks run before the previously published tables are replaced, so a throw here
            // leaves those tables in place.
            ValidateSharedPoolSettings();
            ValidateTickProfiles(profiles);

            Dictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> monitorSetStates = [];
            Dictionary<MonitorSetId, MonitorSetCapacityAttributes> publishedMaxCapacityTable = [];
            // Safe to reset because every state object is new and starts at a count of zero.
            _currentSharedPoolTicksUsed = 0;

            double totalReservedTicksAcrossNode = 0d;

            foreach ((MonitorSetId monitorSet, TickProfile? profile) in profiles)
            {
                double averageIntensityTicksPerSec = profile.AverageIntensityTicksPerSec;

                // yes, this does handle hard zero effectively by making minimums 0.
                double guaranteedTicks = profile.GuaranteedPercentage * _totalUsableTicks;
                // Example: guaranteed 0.25 of 3200 is 800 ticks; at intensity 50 that is 16 slots.
                // Floor drops partial slots, so 790 ticks would give 15.
                int nMin = (int)Math.Floor(guaranteedTicks / averageIntensityTicksPerSec);

                double maxTicks = profile.MaxPercentage * _totalUsableTicks;
                // With max 0.5, 1600 ticks at intensity 50 gives NMax 32.
                int nMax = (int)Math.Floor(maxTicks / averageIntensityTicksPerSec);

                // Keeps NMax at least NMin so the burst range is never negative.
                nMax = Math.Max(nMin, nMax);

                if (!profile.IsBurstable)
                {
                    // Deprecated/Unused capacities are non-burstable.
                    // Even if the maxPercentage says 5%, it will only be capped at the guaranteed amount.
                    // We're not immediately above because it's possible the entry is a mistake (e.g. they thought Guaranteed was Max).
                    nMax = nMin;
                }

                RuntimeLimits runtimeLimits = new()
                {
                    NMin = nMin,
                    NMax = nMax,
                    Intensity = averageIntensityTicksPerSec,
                };
                // Only guaranteed slots reserve ticks; the example set reserves 16 * 50 = 800.
                totalReservedTicksAcrossNode += runtimeLimits.ReservedTicks;

                monitorSetStates[monitorSet] = new TickBasedMonitorSetRuntimeState(runtimeLimits);
                publishedMaxCapacityTable[monitorSet] = new MonitorSetCapacityAttributes
                {
                    ExecutionCapacity = runtimeLimits.NMax,
                };

                TickRuntimeLimitsInitialized(
                    monitorSet,
                    profile.MaxPercentage,
                    profile.GuaranteedPercentage,
                    profile.AverageIntensityTicksPerSec,
                    profile.IsBurstable,
                    runtimeLimits.ReservedTicks,
                    runtimeLimits.NMin,
                    runtimeLimits.NMax);
            }

            // Whatever the guaranteed slots did not reserve becomes the shared pool, e.g. 3200 -
            // 2400 = 800. If the guaranteed percentages sum past 1, the reserved total exceeds the
            // budget and the pool is clamped to zero.
            _sharedPoolCapacityTicks = Math.Max(0d, _totalUsableTicks - totalReservedTicksAcrossNode);

            // Added after the pool size is computed, so results-processing slots are not
            // subtracted from the shared pool; an entry for the same id from the profiles is
            // overwritten.
            AddResultsProcessingCapacity(monitorSetStates, publishedMaxCapacityTable);

            // States are published before the max table, and every reader uses Volatile.Read on
            // the same fields.
            Volatile.Write(ref _monitorSetStates, monitorSetStates);
            Volatile.Write(ref _maxCapacityTable, publishedMaxCapacityTable);

            TickBudgetSummaryInitialized(
                _totalUsableTicks,
                totalReservedTicksAcrossNode,
                _sharedPoolCapacityTicks);
        }

        this.ClassLogger.Info("Capacity changed");
        // During construction no handler can be attached yet, so only later refreshes notify
        // anyone.
        CapacityChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gives the results-processing set one slot per configured workflow with NMin equal to NMax.
    /// Acquire checks NMax before NMin, so these slots always take the guaranteed path and never
    /// touch the shared pool.
    /// </summary>
    private void AddResultsProcessingCapacity(
        IDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> monitorSetStates,
        IDictionary<MonitorSetId, MonitorSetCapacityAttributes> publishedMaxCapacityTable)
    {
        int resultsProcessingNMin = this.TestResultsWorkflowPolicy.WorkflowsCount;
        int resultsProcessingNMax = resultsProcessingNMin;

        RuntimeLimits resultsProcessingLimits = new()
        {
            NMin = resultsProcessingNMin,
            NMax = resultsProcessingNMax,
            Intensity = InitialIntensity,
        };

        monitorSetStates[Constants.TestResultsMonitorSet] = new TickBasedMonitorSetRuntimeState(resultsProcessingLimits);
        publishedMaxCapacityTable[Constants.TestResultsMonitorSet] = new MonitorSetCapacityAttributes
        {
            ExecutionCapacity = resultsProcessingNMax,
        };
    }

    /// <summary>
    /// Builds one profile per calculated monitor set from four policy tables. A set absent from a
    /// table keeps the default value with its Has flag false, and ValidateTickProfiles later
    /// rejects any profile lacking max, guaranteed or intensity.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, TickProfile> GetInitialProfiles()
    {
        Dictionary<MonitorSetId, TickProfile> profiles = [];
        IReadOnlyCollection<MonitorSetId> monitorSets = this.MonitorSetCalculator.CalculateMonitorSets(true);

        foreach (MonitorSetId monitorSet in monitorSets)
        {
            TickProfile profile = new();

            if (this.TickBasedCapacityManagerPolicy.MonitorSetsMaxPercentageTable.TryGetValue(monitorSet, out double maxPercentage))
            {
                profile.MaxPercentage = maxPercentage;
                profile.HasMaxPercentage = true;
            }

            if (this.TickBasedCapacityManagerPolicy.MonitorSetsGuaranteedPercentageTable.TryGetValue(monitorSet, out double guaranteedPercentage))
            {
                profile.GuaranteedPercentage = guaranteedPercentage;
                profile.HasGuaranteedPercentage = true;
            }

            if (this.TickBasedCapacityManagerPolicy.MonitorSetsAverageIntensityTicksPerSecTable.TryGetValue(monitorSet, out double averageIntensityTicksPerSec))
            {
                profile.AverageIntensityTicksPerSec = averageIntensityTicksPerSec;
                profile.HasAverageIntensityTicksPerSec = true;
            }

            if (this.TickBasedCapacityManagerPolicy.MonitorSetsIsBurstableTable.TryGetValue(monitorSet, out bool isBurstable))
            {
                profile.IsBurstable = isBurstable;
            }

            profiles[monitorSet] = profile;

            // Hook call per set, made before validation, so it also sees incomplete profiles.
            TickProfileInitialized(
                monitorSet,
                profile.MaxPercentage,
                profile.GuaranteedPercentage,
                profile.AverageIntensityTicksPerSec,
                profile.IsBurstable);

            // Missing profile data falls back to defaults, which are intentionally burstable.
            // Therefore, skip this event if the profile wasn't fully configured.
            // An optional event is used because the missing-profile scenario is common.
            if (profile.IsBurstable && IsConfiguredTickProfile(profile) && HasNoBurstRange(profile))
            {
                TickProfileHasNoBurstRange(
                    monitorSet,
                    profile.MaxPercentage,
                    profile.GuaranteedPercentage,
                    profile.AverageIntensityTicksPerSec);
            }
        }

        return profiles;
    }

    /// <summary>
    /// True only when all three numeric values came from policy; the Has flags tell a configured
    /// zero apart from an absent value.
    /// </summary>
    private static bool IsConfiguredTickProfile(TickProfile profile)
    {
        return profile is not null &&
            profile.HasMaxPercentage &&
            profile.HasGuaranteedPercentage &&
            profile.HasAverageIntensityTicksPerSec;
    }

    /// <summary>
    /// Compares within Epsilon so floating point noise between equal percentages still counts as
    /// equal.
    /// </summary>
    private static bool HasNoBurstRange(TickProfile profile)
    {
        return profile is not null &&
            Math.Abs(profile.GuaranteedPercentage - profile.MaxPercentage) < Epsilon;
    }

    /// <summary>
    /// Throws on the first invalid profile, stopping the whole rebuild. A positive intensity is
    /// what keeps the NMin and NMax divisions finite.
    /// </summary>
    private static void ValidateTickProfiles(IReadOnlyDictionary<MonitorSetId, TickProfile> profiles)
    {
        foreach ((MonitorSetId monitorSet, TickProfile? profile) in profiles)
        {
            ArgumentNullException.ThrowIfNull(profile);

            if (!profile.HasMaxPercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define MaxPercentage.");
            }

            if (!profile.HasGuaranteedPercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define GuaranteedPercentage.");
            }

            if (!profile.HasAverageIntensityTicksPerSec)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define AverageIntensityTicksPerSec.");
            }

            // Max must lie in (0, 1], while guaranteed below may be 0 and gives a set with no
            // reserved slots.
            if (profile.MaxPercentage <= 0 || profile.MaxPercentage > MaxPossiblePercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' has invalid MaxPercentage '{profile.MaxPercentage}'. " +
                    $"MaxPercentage must be greater than 0 and less than or equal to {MaxPossiblePercentage}.");
            }

            if (profile.GuaranteedPercentage < 0 || profile.GuaranteedPercentage > MaxPossiblePercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' has invalid GuaranteedPercentage '{profile.GuaranteedPercentage}'. " +
                    $"GuaranteedPercentage must be greater than or equal to 0 and less than or equal to {MaxPossiblePercentage}.");
            }

            if (profile.AverageIntensityTicksPerSec <= 0)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' has invalid AverageIntensityTicksPerSec '{profile.AverageIntensityTicksPerSec}'. " +
                    "AverageIntensityTicksPerSec must be greater than 0.");
            }

            if (profile.GuaranteedPercentage > profile.MaxPercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' has GuaranteedPercentage '{profile.GuaranteedPercentage}' greater than MaxPercentage '{profile.MaxPercentage}'. " +
                    "GuaranteedPercentage must be less than or equal to MaxPercentage.");
            }
        }
    }

    /// <summary>
    /// Checks only that the reserve fraction lies in [0, 1]; a value of 1 holds back the entire
    /// pool, so no burst slot can ever be granted.
    /// </summary>
    private void ValidateSharedPoolSettings()
    {
        if (this.TickBasedCapacityManagerPolicy.SharedPoolReservePercentage < 0 ||
            this.TickBasedCapacityManagerPolicy.SharedPoolReservePercentage > MaxPossiblePercentage)
        {
            throw new InvalidOperationException(
                $"Tick-based capacity manager has invalid SharedPoolReservePercentage '{this.TickBasedCapacityManagerPolicy.SharedPoolReservePercentage}'. " +
                $"SharedPoolReservePercentage must be greater than or equal to 0 and less than or equal to {MaxPossiblePercentage}.");
        }
    }

    /// <summary>
    /// Reads the latest published table once, so a concurrent rebuild cannot change the dictionary
    /// mid-lookup.
    /// </summary>
    private bool TryGetMonitorSetState(
        MonitorSetId monitorSet,
        out TickBasedMonitorSetRuntimeState state)
    {
        IReadOnlyDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> monitorSetStatesSnapshot =
            Volatile.Read(ref _monitorSetStates);

        return monitorSetStatesSnapshot.TryGetValue(monitorSet, out state);
    }

    /// <summary>
    /// Caller must hold the shared-pool lock, as the Unsafe suffix marks.
    /// </summary>
    private bool CanGrantBurstSlotUnsafe(double intensity)
    {
        double remainingAfterBurst = _sharedPoolCapacityTicks - (_currentSharedPoolTicksUsed + intensity);
        return remainingAfterBurst >= GetReservedSharedPoolTicks();
    }

    /// <summary>
    /// Returns how many whole burst slots fit in the remaining ticks after the reserve; a remainder
    /// below one intensity, including a negative one, gives 0.
    /// </summary>
    private int GetBurstSlotsAvailable(RuntimeLimits limits, double remainingSharedPoolTicks)
    {
        double remainingAfterReserve = remainingSharedPoolTicks - GetReservedSharedPoolTicks();

        if (remainingAfterReserve < limits.Intensity)
        {
            return 0;
        }

        return (int)Math.Floor(remainingAfterReserve / limits.Intensity);
    }

    /// <summary>
    /// The reserve is a fraction of the pool size, not of what remains, so it stays fixed between
    /// rebuilds.
    /// </summary>
    private double GetReservedSharedPoolTicks()
    {
        return _sharedPoolCapacityTicks * this.TickBasedCapacityManagerPolicy.SharedPoolReservePercentage;
    }

    private int GetSharedPoolCapacity()
    {
        lock (_sharedPoolLock)
        {
            // Truncated to int for logging, so 800.9 ticks reports as 800.
            return (int)_sharedPoolCapacityTicks;
        }
    }

    private int GetRemainingSharedPoolCapacity()
    {
        lock (_sharedPoolLock)
        {
            return GetRemainingSharedPoolCapacityUnsafe();
        }
    }

    /// <summary>
    /// Caller must hold the shared-pool lock; the int cast truncates toward zero, so 149.9 becomes
    /// 149.
    /// </summary>
    private int GetRemainingSharedPoolCapacityUnsafe()
    {
        return (int)(_sharedPoolCapacityTicks - _currentSharedPoolTicksUsed);
    }

    /// <summary>
    /// Sums count times intensity over every set, reading each count without that set's lock, so
    /// the total is a point-in-time figure for logging.
    /// </summary>
    private double GetTotalUsedTicksPerSec()
    {
        double totalUsedTicksPerSec = 0d;
        IReadOnlyDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> monitorSetStatesSnapshot =
            Volatile.Read(ref _monitorSetStates);

        foreach (KeyValuePair<MonitorSetId, TickBasedMonitorSetRuntimeState> kvp in monitorSetStatesSnapshot)
        {
            totalUsedTicksPerSec += GetMonitorSetUsedTicksPerSec(kvp.Value);
        }

        return totalUsedTicksPerSec;
    }
    /// <summary>
    /// These three node types skip the constructor's first rebuild.
    /// </summary>
    private bool IsEnterpriseNode()
    {
        return NodePolicy.NodeType is AvailableSyntheticNetworkType.EnterpriseServers
            or AvailableSyntheticNetworkType.EnterpriseAgent
            or AvailableSyntheticNetworkType.Sc2012Consolidation;
    }

    /// <summary>
    /// Counts guaranteed and burst slots alike, e.g. 17 slots at intensity 50 is 850 ticks per
    /// second.
    /// </summary>
    private static double GetMonitorSetUsedTicksPerSec(TickBasedMonitorSetRuntimeState state)
    {
        return state.CurrentUsedCapacity * state.Limits.Intensity;
    }

    private readonly object _initializationLock = new();
    /// <summary>
    /// Guards pool usage during acquire and release; always taken after a set's own lock, never
    /// before it.
    /// </summary>
    private readonly object _sharedPoolLock = new();

    /// <summary>
    /// Both tables start empty, so calls made before the first rebuild find no set; each rebuild
    /// replaces them wholesale.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> _maxCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();
    private IReadOnlyDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> _monitorSetStates = new Dictionary<MonitorSetId, TickBasedMonitorSetRuntimeState>();

    /// <summary>
    /// Set by rebuilds and read while logging.
    /// </summary>
    private double _totalUsableTicks = 0;
    private double _sharedPoolCapacityTicks = 0;
    private double _currentSharedPoolTicksUsed = 0;

    private INodePolicy NodePolicy { get; }
    private IMonitorSetCalculator MonitorSetCalculator { get; }
    private ITickBasedCapacityManagerPolicy TickBasedCapacityManagerPolicy { get; }
    private ITestResultsWorkflowPolicy TestResultsWorkflowPolicy { get; }
    private IAgentLogger ClassLogger { get; }

    /// <summary>
    /// Logging hook called after each successful acquire; a null logger skips logging, and
    /// overrides can replace it.
    /// </summary>
    protected virtual void CapacityAcquired(
        IAgentLogger logger,
        MonitorSetId monitorSet,
        int currentCount,
        int minimalCapacity,
        int maxCapacity,
        int sharedTickBudget,
        double averageIntensityTicksPerSec,
        double monitorUsedTicksPerSec,
        double totalUsedTicksPerSec,
        double totalAvailableTicksPerSec)
    {
        if (logger == null)
        {
            return;
        }

        logger.Info(
            "Capacity acquired.  Current: {CurrentUsedCapacity}  Min: {MinimalCapacity}  Max: {MaxCapacity}  Shared Tick Budget: {SharedTickBudget}  Average (ticks/sec): {AverageIntensityTicksPerSec}  Monitor Used (ticks/sec): {MonitorUsedTicksPerSec}  Total Used (ticks/sec): {TotalUsedTicksPerSec}  Total Available (ticks/sec): {TotalAvailableTicksPerSec}.",
            currentCount,
            minimalCapacity,
            maxCapacity,
            sharedTickBudget,
            averageIntensityTicksPerSec,
            monitorUsedTicksPerSec,
            totalUsedTicksPerSec,
            totalAvailableTicksPerSec);
    }

    /// <summary>
    /// Logging hook called after each successful release with the count after decrementing.
    /// </summary>
    protected virtual void CapacityReleased(
        IAgentLogger logger,
        MonitorSetId monitorSet,
        int currentCount,
        int minimalCapacity,
        int maxCapacity,
        int sharedTickBudget,
        double averageIntensityTicksPerSec,
        double monitorUsedTicksPerSec,
        double totalUsedTicksPerSec,
        double totalAvailableTicksPerSec)
    {
        if (logger == null)
        {
            return;
        }

        logger.Info(
            "Capacity released.  Current: {CurrentUsedCapacity}  Min: {MinimalCapacity}  Max: {MaxCapacity}  Shared Tick Budget: {SharedTickBudget}  Average (ticks/sec): {AverageIntensityTicksPerSec}  Monitor Used (ticks/sec): {MonitorUsedTicksPerSec}  Total Used (ticks/sec): {TotalUsedTicksPerSec}  Total Available (ticks/sec): {TotalAvailableTicksPerSec}.",
            currentCount,
            minimalCapacity,
            maxCapacity,
            sharedTickBudget,
            averageIntensityTicksPerSec,
            monitorUsedTicksPerSec,
            totalUsedTicksPerSec,
            totalAvailableTicksPerSec);
    }

    /// <summary>
    /// Called once per calculated set before validation; does nothing here.
    /// </summary>
    protected virtual void TickProfileInitialized(
        MonitorSetId monitorSet,
        double maxPercentage,
        double guaranteedPercentage,
        double averageIntensityTicksPerSec,
        bool isBurstable)
    {
    }

    /// <summary>
    /// Called once per profiled set after its limits are computed; not called for the
    /// results-processing set.
    /// </summary>
    protected virtual void TickRuntimeLimitsInitialized(
        MonitorSetId monitorSet,
        double maxPercentage,
        double guaranteedPercentage,
        double averageIntensityTicksPerSec,
        bool isBurstable,
        double reservedTicks,
        int minimalCapacity,
        int maxCapacity)
    {
    }

    /// <summary>
    /// Called only for fully configured burstable profiles whose guaranteed and max percentages
    /// match.
    /// </summary>
    protected virtual void TickProfileHasNoBurstRange(
        MonitorSetId monitorSet,
        double maxPercentage,
        double guaranteedPercentage,
        double averageIntensityTicksPerSec)
    {
    }

    /// <summary>
    /// Called once per rebuild with the final budget split, just before the lock is released.
    /// </summary>
    protected virtual void TickBudgetSummaryInitialized(
        double totalUsableTicks,
        double totalReservedTicksAcrossNode,
        double sharedPoolCapacityTicks)
    {
    }

    /// <summary>
    /// Each Has flag records whether the matching value came from policy, since 0 is a valid
    /// guaranteed percentage and cannot mark absence.
    /// </summary>
    private sealed class TickProfile
    {
        public double MaxPercentage { get; set; }

        public bool HasMaxPercentage { get; set; }

        public double GuaranteedPercentage { get; set; }

        public bool HasGuaranteedPercentage { get; set; }

        public double AverageIntensityTicksPerSec { get; set; }

        public bool HasAverageIntensityTicksPerSec { get; set; }

        // Conservative fallback: treat unspecified monitor sets as burstable.
        // This preserves old capacity behavior for monitor sets that do not yet have an explicit profile.
        public bool IsBurstable { get; set; } = true;
    }

    /// <summary>
    /// Fixed slot limits for one set, computed during a rebuild and never changed afterwards.
    /// </summary>
    private sealed class RuntimeLimits
    {
        public int NMin { get; set; }

        public int NMax { get; set; }

        public double Intensity { get; set; }

        /// <summary>
        /// Ticks held back from the shared pool for this set's guaranteed slots, e.g. 16 * 50 =
        /// 800.
        /// </summary>
        public double ReservedTicks => NMin * Intensity;
    }

    /// <summary>
    /// Mutable count for one set plus the lock that guards it; a rebuild replaces the whole object
    /// instead of changing it.
    /// </summary>
    private sealed class TickBasedMonitorSetRuntimeState
    {
        private readonly object capacityLock = new();

        public TickBasedMonitorSetRuntimeState(RuntimeLimits limits)
        {
            this.Limits = limits ?? throw new ArgumentNullException(nameof(limits));
        }

        /// <summary>
        /// Changed only while CapacityLock is held; stays between 0 and Limits.NMax through acquire
        /// and release.
        /// </summary>
        public int CurrentUsedCapacity { get; set; }

        public RuntimeLimits Limits { get; }

        public object CapacityLock => this.capacityLock;
    }
}
