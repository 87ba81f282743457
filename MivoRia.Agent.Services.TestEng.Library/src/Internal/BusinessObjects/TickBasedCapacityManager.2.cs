/*
 * Splits a node's per-second processor tick budget among monitor sets and hands out execution
 * slots against it. InitializeTickBudgets turns each set's guaranteed share, maximum share and
 * average tick cost into a slot floor (NMin) and ceiling (NMax). It sums the floors as reserved
 * ticks, leaves the rest as a shared pool, publishes fresh per-set states and a capacity table,
 * and raises CapacityChanged. TryAcquireCapacity grants slots freely up to NMin and draws each
 * further slot's intensity from the shared pool, which TryReleaseCapacity refunds. Each set's
 * count is guarded by its own lock, and the pool by a node-wide lock taken inside it.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Enumerations;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

internal class TickBasedCapacityManager : ICapacityStrategy
{
    public event EventHandler? CapacityChanged;

    public string StrategyName => "TickCapacityManager";
    
    private INodePolicy NodePolicy { get; }
    
    private IMonitorSetCalculator MonitorSetCalculator { get; }
    
    private ITickBasedCapacityManagerPolicy TickBasedCapacityManagerPolicy { get; }
    
    private ITestResultsWorkflowPolicy TestResultsWorkflowPolicy { get; }

    /// <summary>
    /// Serializes rebuilds of the budget tables so concurrent RefreshCapacity calls cannot
    /// interleave their field writes.
    /// </summary>
    private readonly object _initializationLock = new();
    /// <summary>
    /// Guards _sharedPoolCapacityTicks and _currentSharedPoolTicksUsed; wherever a per-set
    /// CapacityLock is also needed, that lock is taken first and this one inside it.
    /// </summary>
    private readonly object _sharedPoolLock = new();

    /// <summary>
    /// Tolerance used by HasNoBurstRange to treat the guaranteed and maximum percentages as equal
    /// despite floating-point error.
    /// </summary>
    private const double Epsilon = 0.000000001;
    /// <summary>
    /// Per-slot tick cost given to the results-processing set, which is not read from the tick
    /// profile tables.
    /// </summary>
    private const double InitialIntensity = 1.0;
    /// <summary>
    /// Upper bound for percentages written as fractions, so 1.0 means the whole usable tick budget.
    /// </summary>
    private const double MaxPossiblePercentage = 1.0;

    private IAgentLogger ClassLogger { get; }

    /// <summary>
    /// Replaced wholesale on each rebuild and read through Volatile, so readers see either the
    /// previous table or the complete new one.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> _maxCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();
    /// <summary>
    /// Uses the same publication pattern; a caller already holding a state from the old dictionary
    /// keeps working on that object, and its counts are not carried into the new one.
    /// </summary>
    private IReadOnlyDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> _monitorSetStates = new Dictionary<MonitorSetId, TickBasedMonitorSetRuntimeState>();
    /// <summary>
    /// Cores times ticks per core per second, less the safety buffer; for example 4 cores, 100
    /// ticks per core and a 0.1 buffer give 4 × 100 × 0.9 = 360.
    /// </summary>
    private double _totalUsableTicks = 0.0;
    /// <summary>
    /// Usable ticks left after every set's guaranteed reservation, floored at zero; burst slots are
    /// paid from here.
    /// </summary>
    private double _sharedPoolCapacityTicks = 0.0;
    /// <summary>
    /// Sum of the intensities of all slots currently granted above their set's NMin; reset to zero
    /// on every successful rebuild.
    /// </summary>
    private double _currentSharedPoolTicksUsed = 0.0;

    public TickBasedCapacityManager(
        INodePolicy nodePolicy,
        IMonitorSetCalculator monitorSetCalculator,
        ITickBasedCapacityManagerPolicy tickBasedCapacityManagerPolicy, 
        ITestResultsWorkflowPolicy testResultsWorkflowPolicy,
        IAgentLoggerFactory loggerFactory)
    {
        NodePolicy = nodePolicy ?? throw new ArgumentNullException(nameof(nodePolicy));
        MonitorSetCalculator = monitorSetCalculator ?? throw new ArgumentNullException(nameof(monitorSetCalculator));
        TickBasedCapacityManagerPolicy = tickBasedCapacityManagerPolicy ?? throw new ArgumentNullException(nameof(tickBasedCapacityManagerPolicy));
        TestResultsWorkflowPolicy = testResultsWorkflowPolicy ?? throw new ArgumentNullException(nameof(testResultsWorkflowPolicy));

        ArgumentNullException.ThrowIfNull(loggerFactory);
        ClassLogger = loggerFactory.CreateLogger<TickBasedCapacityManager>();

        // Hawk, Eagle and Raven nodes skip the initial build, so until RefreshCapacity runs the
        // state table is empty: every acquire fails and GetAvailableCapacity returns 0.
        if (IsEnterpriseNode() is false)
        {
            InitializeTickBudgets();
        }
    }

    /// <summary>
    /// Rebuilds all limits from the current policies; outstanding slot counts are not carried over,
    /// because each set gets a fresh state whose CurrentUsedCapacity starts at 0.
    /// </summary>
    public void RefreshCapacity()
    {
        InitializeTickBudgets();
    }

    /// <summary>
    /// Returns the last published table, including the results-processing entry, read with Volatile
    /// to pair with the writes in InitializeTickBudgets.
    /// </summary>
    public IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable =>
        Volatile.Read(ref _maxCapacityTable);

    public bool TryAcquireCapacity(MonitorSetId monitorSet)
        => TryAcquireCapacity(monitorSet, null);

    public bool TryAcquireCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        // Unknown monitor sets, and every set before the first build, are refused with false
        // rather than an exception.
        if (TryGetMonitorSetState(monitorSet, out var state) is false)
        {
            return false;
        }

        var effectiveLogger = logger ?? ClassLogger;

        // All count checks and updates below happen under this set's lock, so two callers cannot
        // both take the last slot.
        lock (state.CapacityLock)
        {
            var limits = state.Limits;
            var currentCount = state.CurrentUsedCapacity;

            // Reaching NMax ends the request whatever the pool holds; for a non-burstable set NMax
            // equals NMin, so it never reaches the burst path.
            if (currentCount >= limits.NMax)
            {
                effectiveLogger.Warning(
                    "Capacity full. Cannot acquire.\n Current: {CurrentUsedCapacity}\n  Max: {MaxCapacity}.",
                    currentCount,
                    limits.NMax);
                return false;
            }

            // Slots below NMin are already paid for by the set's reserved ticks, so they cost
            // nothing from the shared pool.
            if (currentCount < limits.NMin)
            {
                state.CurrentUsedCapacity = currentCount + 1;

                // On this path the logged shared budget is the pool's total size, not its
                // remaining amount.
                CapacityAcquired(
                    effectiveLogger,
                    monitorSet,
                    state.CurrentUsedCapacity,
                    limits.NMin,
                    limits.NMax,
                    GetSharedPoolCapacity(),
                    limits.Intensity,
                    GetMonitorSetUsedTicksPerSec(state),
                    GetTotalUsedTicksPerSec(),
                    _totalUsableTicks);

                return true;
            }

            // Captured inside the pool lock so that the logged value matches the pool just after
            // this grant.
            int remainingSharedPoolCapacityAfterAcquire;

            // Nested inside the set lock; the check and the deduction happen under one hold, so
            // two sets cannot both pass the check against the same remaining ticks.
            lock (_sharedPoolLock)
            {
                if (CanGrantBurstSlotUnsafe(limits.Intensity) is false)
                {
                    effectiveLogger.Warning(
                        "Capacity full. Shared resource pool unavailable. Cannot acquire");
                    return false;
                }

                // Example: with 30 pool ticks used and an intensity of 20, this grant raises the
                // used total to 50.
                state.CurrentUsedCapacity = currentCount + 1;
                _currentSharedPoolTicksUsed += limits.Intensity;
                remainingSharedPoolCapacityAfterAcquire = GetRemainingSharedPoolCapacityUnsafe();
            }

            CapacityAcquired(
                effectiveLogger,
                monitorSet,
                state.CurrentUsedCapacity,
                limits.NMin,
                limits.NMax,
                remainingSharedPoolCapacityAfterAcquire,
                limits.Intensity,
                GetMonitorSetUsedTicksPerSec(state),
                GetTotalUsedTicksPerSec(),
                _totalUsableTicks);

            return true;
        }
    }

    public bool TryReleaseCapacity(MonitorSetId monitorSet)
        => TryReleaseCapacity(monitorSet, null);

    /// <summary>
    /// Mirrors acquire: a slot above NMin was a burst slot, so its intensity goes back to the pool
    /// before the count drops.
    /// </summary>
    public bool TryReleaseCapacity(MonitorSetId monitorSet, IAgentLogger? logger)
    {
        if (TryGetMonitorSetState(monitorSet, out var state) is false)
        {
            return false;
        }

        var effectiveLogger = logger ?? ClassLogger;

        lock (state.CapacityLock)
        {
            var currentCount = state.CurrentUsedCapacity;

            // Releasing with nothing held returns false, which keeps the count from going negative
            // on repeated releases.
            if (currentCount <= 0)
            {
                return false;
            }

            var limits = state.Limits;
            // Pool snapshot used for logging when the released slot is a guaranteed one and the
            // pool is left untouched.
            var remainingSharedPoolCapacity = GetRemainingSharedPoolCapacity();

            // With count 6 and NMin 4, the slot being released is the sixth, which was paid from
            // the pool; at count 4 or below it is a guaranteed slot.
            if (currentCount > limits.NMin)
            {
                lock (_sharedPoolLock)
                {
                    _currentSharedPoolTicksUsed -= limits.Intensity;
                    // The clamp keeps the pool's used total at zero or above, so a refund never
                    // makes the pool look larger than its capacity.
                    _currentSharedPoolTicksUsed = Math.Max(0, _currentSharedPoolTicksUsed);
                    remainingSharedPoolCapacity = GetRemainingSharedPoolCapacityUnsafe();
                }
            }

            state.CurrentUsedCapacity = currentCount - 1;

            CapacityReleased(
                effectiveLogger,
                monitorSet,
                state.CurrentUsedCapacity,
                limits.NMin,
                limits.NMax,
                remainingSharedPoolCapacity,
                limits.Intensity,
                GetMonitorSetUsedTicksPerSec(state),
                GetTotalUsedTicksPerSec(),
                _totalUsableTicks);

            return true;
        }
    }

    /// <summary>
    /// Counts the further slots this set could take now: guaranteed slots left below NMin plus the
    /// burst slots the pool could fund, capped at NMax minus the current count. Example: NMin 4,
    /// NMax 9, count 2 and 3 fundable burst slots give 2 + 3 = 5, under the cap of 7, so 5.
    /// </summary>
    public int GetAvailableCapacity(MonitorSetId monitorSet)
    {
        if (TryGetMonitorSetState(monitorSet, out var state) is false)
        {
            return 0;
        }

        lock (state.CapacityLock)
        {
            var limits = state.Limits;
            var currentCount = state.CurrentUsedCapacity;

            if (currentCount >= limits.NMax)
            {
                return 0;
            }

            double remainingSharedPoolCapacity;

            // Read under the pool lock so both fields come from one moment; the result is only a
            // snapshot once the locks are released.
            lock (_sharedPoolLock)
            {
                remainingSharedPoolCapacity = _sharedPoolCapacityTicks - _currentSharedPoolTicksUsed;
            }

            var availableMonitorSetSlots = limits.NMax - currentCount;

            // At or above NMin, every further slot must come from the pool.
            if (currentCount >= limits.NMin)
            {
                var burstSlots = GetBurstSlotsAvailable(limits, remainingSharedPoolCapacity);
                return Math.Min(burstSlots, availableMonitorSetSlots);
            }

            var guaranteedSlotsAvailable = limits.NMin - currentCount;
            var burstSlotsAvailable = GetBurstSlotsAvailable(limits, remainingSharedPoolCapacity);

            var availableSlots = guaranteedSlotsAvailable + burstSlotsAvailable;

            return Math.Min(availableSlots, availableMonitorSetSlots);
        }
    }

    /// <summary>
    /// Reads NMax without the set lock; no code here changes a state's limits after the state is
    /// built.
    /// </summary>
    public int GetMaxCapacity(MonitorSetId monitorSet)
    {
        return TryGetMonitorSetState(monitorSet, out var state) ? state.Limits.NMax : 0;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Builds fresh tables from the policies in order: usable ticks, validated profiles, per-set
    /// NMin and NMax, the shared pool from what the reservations leave, then the fixed
    /// results-processing entry. A validation failure throws before anything is published, so the
    /// previous tables stay in place and no event is raised.
    /// </summary>
    private void InitializeTickBudgets()
    {
        lock (_initializationLock)
        {
            // A non-positive core count is treated as one core, so the budget never drops to zero
            // or below through this factor.
            var coresAllowed = NodePolicy.CoresAllowed <= 0 ? 1 : NodePolicy.CoresAllowed;
            var safetyBuffer = TickBasedCapacityManagerPolicy.SafetyBuffer;

            _totalUsableTicks = coresAllowed * TickBasedCapacityManagerPolicy.TicksPerSecondPerCore * (1 - safetyBuffer);

            var profiles = GetInitialProfiles();
            // Both validations run before the loop, whose divisions rely on intensity being
            // greater than zero.
            ValidateSharedPoolSettings();
            ValidateTickProfiles(profiles);

            var monitorSetStates = new Dictionary<MonitorSetId, TickBasedMonitorSetRuntimeState>();
            var publishedMaxCapacityTable = new Dictionary<MonitorSetId, MonitorSetCapacityAttributes>();

            // Reset only after validation has passed; pool usage starts over because every set
            // gets a new state with no slots held.
            _currentSharedPoolTicksUsed = 0.0;
            var totalTicksReservedAcrossNode = 0.0;

            foreach (var (monitorSet, profile) in profiles)
            {
                var intensity = profile.AverageIntensityTicksPerSec;

                var guaranteedTicks = profile.GuaranteedPercentage * _totalUsableTicks;
                // Example: 360 usable ticks at 0.25 guaranteed give 90 ticks, and at 20 ticks per
                // slot that is floor(4.5) = 4 slots.
                var minimalCapacity = (int)Math.Floor(guaranteedTicks / intensity);

                var maxTicks = profile.MaxPercentage * _totalUsableTicks;
                // The same set with a maximum of 0.5 gives 180 ticks, which is 9 slots.
                var maxCapacity = (int)Math.Floor(maxTicks / intensity);

                // Keeps NMax at or above NMin, which TryAcquireCapacity relies on when it checks
                // NMax before NMin.
                maxCapacity = Math.Max(minimalCapacity, maxCapacity);

                // Non-burstable sets are capped at their guaranteed slot count and never draw from
                // the shared pool.
                if (profile.IsBurstable is false)
                {
                    maxCapacity = minimalCapacity;
                }

                var limits = new RuntimeLimits
                {
                    NMin = minimalCapacity,
                    NMax = maxCapacity,
                    Intensity = intensity
                };

                // Reservation is NMin times intensity, 4 × 20 = 80 in the example; because of the
                // floor, it never exceeds the guaranteed ticks.
                totalTicksReservedAcrossNode += limits.ReservedTicks;

                monitorSetStates[monitorSet] = new TickBasedMonitorSetRuntimeState(limits);
                publishedMaxCapacityTable[monitorSet] = new MonitorSetCapacityAttributes
                {
                    ExecutionCapacity = limits.NMax
                };

                TickRuntimeLimitsInitialized(
                    monitorSet,
                    profile.MaxPercentage,
                    profile.GuaranteedPercentage,
                    profile.AverageIntensityTicksPerSec,
                    profile.IsBurstable,
                    limits.ReservedTicks,
                    limits.NMin,
                    limits.NMax);
            }

            // For example, 360 usable ticks minus 280 reserved leave an 80-tick pool; if the
            // reservations exceed the usable ticks, the pool is zero and only guaranteed slots can
            // be granted.
            _sharedPoolCapacityTicks = Math.Max(0, _totalUsableTicks - totalTicksReservedAcrossNode);

            // Added after the pool is sized, so the results-processing slots are not counted in
            // the reserved total; an entry for the same key from the profile loop is overwritten.
            AddResultsProcessingCapacity(monitorSetStates, publishedMaxCapacityTable);

            // Published only after both dictionaries are fully built, so readers never see a
            // partial table.
            Volatile.Write(ref _monitorSetStates, monitorSetStates);
            Volatile.Write(ref _maxCapacityTable, publishedMaxCapacityTable);

            TickBudgetSummaryInitialized(
                _totalUsableTicks,
                totalTicksReservedAcrossNode,
                _sharedPoolCapacityTicks);
        }

        // Logged and raised after the initialization lock is released, so handlers run without
        // holding it.
        ClassLogger.Info("Capacity changed");
        CapacityChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Holds the collected settings for one set; each Has flag records whether a value came from
    /// its policy table, so validation can tell a missing value from a configured zero. Sets absent
    /// from the burstable table stay burstable.
    /// </summary>
    private sealed class TickProfile
    {
        public double MaxPercentage { get; set; }
        public bool HasMaxPercentage { get; set; }
        public double GuaranteedPercentage { get; set; }
        public bool HasGuaranteedPercentage { get; set; }
        public double AverageIntensityTicksPerSec { get; set; }
        public bool HasAverageIntensityTicksPerSec { get; set; }
        public bool IsBurstable { get; set; } = true;
    }

    /// <summary>
    /// Gives the results-processing set a fixed slot count, with floor and ceiling both equal to
    /// the workflow count, so it never draws on the shared pool.
    /// </summary>
    private void AddResultsProcessingCapacity(
        IDictionary<MonitorSetId, TickBasedMonitorSetRuntimeState> monitorSetStates,
        IDictionary<MonitorSetId, MonitorSetCapacityAttributes> publishedMaxCapacityTable)
    {
        var resultsProcessingWorkflowCount = TestResultsWorkflowPolicy.WorkflowsCount;

        var resultsProcessingLimits = new RuntimeLimits
        {
            NMin = resultsProcessingWorkflowCount,
            NMax = resultsProcessingWorkflowCount,
            Intensity = InitialIntensity
        };

        monitorSetStates[Constants.TestResultsMonitorSet] = new TickBasedMonitorSetRuntimeState(resultsProcessingLimits);

        publishedMaxCapacityTable[Constants.TestResultsMonitorSet] = new MonitorSetCapacityAttributes
        {
            ExecutionCapacity = resultsProcessingWorkflowCount
        };
    }

    /// <summary>
    /// Reads each monitor set's four settings from the policy tables. Missing entries stay flagged
    /// as absent and are rejected later by ValidateTickProfiles, after the hooks here have already
    /// been called.
    /// </summary>
    private Dictionary<MonitorSetId, TickProfile> GetInitialProfiles()
    {
        var profiles = new Dictionary<MonitorSetId, TickProfile>();
        var monitorSets = MonitorSetCalculator.CalculateMonitorSets(isMonitorRegistrationEnabled: true);

        foreach (var monitorSet in monitorSets)
        {
            var profile = new TickProfile();

            if (TickBasedCapacityManagerPolicy.MonitorSetsMaxPercentageTable.TryGetValue(monitorSet, out var max))
            {
                profile.MaxPercentage = max;
                profile.HasMaxPercentage = true;
            }

            if (TickBasedCapacityManagerPolicy.MonitorSetsGuaranteedPercentageTable.TryGetValue(monitorSet, out var guaranteed))
            {
                profile.GuaranteedPercentage = guaranteed;
                profile.HasGuaranteedPercentage = true;
            }

            if (TickBasedCapacityManagerPolicy.MonitorSetsAverageIntensityTicksPerSecTable.TryGetValue(monitorSet, out var intensity))
            {
                profile.AverageIntensityTicksPerSec = intensity;
                profile.HasAverageIntensityTicksPerSec = true;
            }

            if (TickBasedCapacityManagerPolicy.MonitorSetsIsBurstableTable.TryGetValue(monitorSet, out var isBurstable))
            {
                profile.IsBurstable = isBurstable;
            }

            profiles[monitorSet] = profile;

            TickProfileInitialized(
                monitorSet,
                profile.MaxPercentage,
                profile.GuaranteedPercentage,
                profile.AverageIntensityTicksPerSec,
                profile.IsBurstable);

            // Reports only fully configured burstable profiles whose guaranteed and maximum shares
            // match; such a set ends with NMax equal to NMin, so it never bursts.
            if (profile.IsBurstable &&
                IsConfiguredTickProfile(profile) &&
                HasNoBurstRange(profile))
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

    private static bool IsConfiguredTickProfile(TickProfile? profile)
    {
        return profile is not null &&
               profile.HasMaxPercentage &&
               profile.HasGuaranteedPercentage &&
               profile.HasAverageIntensityTicksPerSec;
    }

    /// <summary>
    /// True when the two percentages differ by less than Epsilon.
    /// </summary>
    private static bool HasNoBurstRange(TickProfile? profile)
    {
        return profile is not null &&
               Math.Abs(profile.GuaranteedPercentage - profile.MaxPercentage) < Epsilon;
    }

    /// <summary>
    /// Rejects a missing value, a maximum outside (0, 1], a guaranteed share outside [0, 1], a
    /// non-positive intensity, and a guaranteed share above the maximum. The first failing profile
    /// throws InvalidOperationException naming its monitor set.
    /// </summary>
    private static void ValidateTickProfiles(
        IReadOnlyDictionary<MonitorSetId, TickProfile> profiles)
    {
        foreach (var (monitorSet, profile) in profiles)
        {
            ArgumentNullException.ThrowIfNull(profile);

            if (profile.HasMaxPercentage is false)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define MaxPercentage.");
            }

            if (profile.HasGuaranteedPercentage is false)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define GuaranteedPercentage.");
            }

            if (profile.HasAverageIntensityTicksPerSec is false)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' must define AverageIntensityTicksPerSec.");
            }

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
                    $"AverageIntensityTicksPerSec must be greater than 0.");
            }

            if (profile.GuaranteedPercentage > profile.MaxPercentage)
            {
                throw new InvalidOperationException(
                    $"Tick-based capacity profile for monitor set '{monitorSet}' has GuaranteedPercentage '{profile.GuaranteedPercentage}' greater than MaxPercentage '{profile.MaxPercentage}'. " +
                    $"GuaranteedPercentage must be less than or equal to MaxPercentage.");
            }
        }
    }

    /// <summary>
    /// The reserve percentage is the fraction of the shared pool held back from burst grants, so it
    /// must lie in [0, 1].
    /// </summary>
    private void ValidateSharedPoolSettings()
    {
        if (TickBasedCapacityManagerPolicy.SharedPoolReservePercentage < 0 ||
            TickBasedCapacityManagerPolicy.SharedPoolReservePercentage > MaxPossiblePercentage)
        {
            throw new InvalidOperationException(
                $"Tick-based capacity manager has invalid SharedPoolReservePercentage '{TickBasedCapacityManagerPolicy.SharedPoolReservePercentage}'. " +
                $"SharedPoolReservePercentage must be greater than or equal to 0 and less than or equal to {MaxPossiblePercentage}.");
        }
    }

    /// <summary>
    /// Reads the published dictionary once, so the lookup runs against a single consistent table.
    /// </summary>
    private bool TryGetMonitorSetState(
        MonitorSetId monitorSet,
        out TickBasedMonitorSetRuntimeState state)
    {
        var states = Volatile.Read(ref _monitorSetStates);
        return states.TryGetValue(monitorSet, out state!);
    }

    /// <summary>
    /// Caller must hold _sharedPoolLock. Grants a burst slot only if the pool keeps its reserve
    /// afterwards: pool 100, used 30, intensity 20 and reserve 0.1 leave 50, which is at least 10,
    /// so the slot is granted.
    /// </summary>
    private bool CanGrantBurstSlotUnsafe(double intensity)
    {
        var remainingCapacityAfterAcquire =
            _sharedPoolCapacityTicks - (_currentSharedPoolTicksUsed + intensity);

        return remainingCapacityAfterAcquire >= GetReservedSharedPoolTicks();
    }

    /// <summary>
    /// Example: 70 remaining ticks minus a 10-tick reserve leave 60, which at 20 ticks per slot is
    /// 3 slots; less than one slot's intensity gives 0.
    /// </summary>
    private int GetBurstSlotsAvailable(RuntimeLimits limits, double remainingSharedPoolCapacity)
    {
        var availableBurstCapacity = remainingSharedPoolCapacity - GetReservedSharedPoolTicks();

        if (availableBurstCapacity < limits.Intensity)
        {
            return 0;
        }

        return (int)Math.Floor(availableBurstCapacity / limits.Intensity);
    }

    /// <summary>
    /// The reserve is recomputed from the current pool size on each call rather than stored.
    /// </summary>
    private double GetReservedSharedPoolTicks()
    {
        return _sharedPoolCapacityTicks * TickBasedCapacityManagerPolicy.SharedPoolReservePercentage;
    }

    private int GetSharedPoolCapacity()
    {
        lock (_sharedPoolLock)
        {
            // Truncated to an int for logging.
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
    /// Caller must hold _sharedPoolLock; fractional ticks are truncated toward zero.
    /// </summary>
    private int GetRemainingSharedPoolCapacityUnsafe()
    {
        return (int)(_sharedPoolCapacityTicks - _currentSharedPoolTicksUsed);
    }

    /// <summary>
    /// Sums count times intensity across every published state, including results processing. Other
    /// sets' counts are read without their locks, so the total is only a logging snapshot.
    /// </summary>
    private double GetTotalUsedTicksPerSec()
    {
        double total = 0;

        var states = Volatile.Read(ref _monitorSetStates);

        foreach (var (_, state) in states)
        {
            total += GetMonitorSetUsedTicksPerSec(state);
        }

        return total;
    }

    private bool IsEnterpriseNode()
    {
        return NodePolicy.NodeType is
                   AvailableSyntheticNetworkType.Hawk or
                   AvailableSyntheticNetworkType.Eagle ||
               NodePolicy.NodeType == AvailableSyntheticNetworkType.Raven;
    }
    
    /// <summary>
    /// Holds per-set slot bounds and the per-slot tick cost; ReservedTicks is what the set's
    /// guaranteed slots take out of the usable budget.
    /// </summary>
    private sealed class RuntimeLimits
    {
        public int NMin { get; set; }
        public int NMax { get; set; }
        public double Intensity { get; set; }

        public double ReservedTicks => NMin * Intensity;
    }

    private static double GetMonitorSetUsedTicksPerSec(TickBasedMonitorSetRuntimeState state)
    {
        return state.CurrentUsedCapacity * state.Limits.Intensity;
    }

    /// <summary>
    /// Logs at Info level only when a logger is given; an overriding type can intercept the same
    /// values.
    /// </summary>
    protected virtual void CapacityAcquired(
        IAgentLogger? logger,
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
        if (logger is null)
        {
            return;
        }

        logger.Info("Capacity acquired."
            + "  Current: {CurrentUsedCapacity}"
            + "  Min: {MinimalCapacity}"
            + "  Max: {MaxCapacity}"
            + "  Shared Tick Budget: {SharedTickBudget}"
            + "  Average (ticks/sec): {AverageIntensityTicksPerSec}"
            + "  Monitor Used (ticks/sec): {MonitorUsedTicksPerSec}"
            + "  Total Used (ticks/sec): {TotalUsedTicksPerSec}"
            + "  Total Available (ticks/sec): {TotalAvailableTicksPerSec}.",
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
    /// Counterpart of CapacityAcquired for releases, with the same null-logger rule.
    /// </summary>
    protected virtual void CapacityReleased(
        IAgentLogger? logger,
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
        if (logger is null)
        {
            return;
        }

        logger.Info("Capacity released."
            + "  Current: {CurrentUsedCapacity}"
            + "  Min: {MinimalCapacity}"
            + "  Max: {MaxCapacity}"
            + "  Shared Tick Budget: {SharedTickBudget}"
            + "  Average (ticks/sec): {AverageIntensityTicksPerSec}"
            + "  Monitor Used (ticks/sec): {MonitorUsedTicksPerSec}"
            + "  Total Used (ticks/sec): {TotalUsedTicksPerSec}"
            + "  Total Available (ticks/sec): {TotalAvailableTicksPerSec}.",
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
    /// Hook with no effect here; it receives each profile as read, before validation.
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
    /// Hook receiving each set's computed limits while the initialization lock is held.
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
    /// Hook for burstable profiles whose guaranteed and maximum shares are equal.
    /// </summary>
    protected virtual void TickProfileHasNoBurstRange(
        MonitorSetId monitorSet,
        double maxPercentage,
        double guaranteedPercentage,
        double averageIntensityTicksPerSec)
    {
    }

    /// <summary>
    /// Hook receiving the usable, reserved and pool ticks after each build, before the event is
    /// raised.
    /// </summary>
    protected virtual void TickBudgetSummaryInitialized(
        double totalUsableTicks,
        double totalReservedTicksAcrossNode,
        double sharedPoolCapacityTicks)
    {
    }

    /// <summary>
    /// Holds the mutable per-set state; CurrentUsedCapacity is changed only while CapacityLock is
    /// held, and each state gets its own RuntimeLimits object.
    /// </summary>
    private sealed class TickBasedMonitorSetRuntimeState
    {
        public object CapacityLock { get; } = new();

        public int CurrentUsedCapacity { get; set; }

        public RuntimeLimits Limits { get; }

        public TickBasedMonitorSetRuntimeState(RuntimeLimits limits)
        {
            Limits = limits ?? throw new ArgumentNullException(nameof(limits));
        }
    }
}
