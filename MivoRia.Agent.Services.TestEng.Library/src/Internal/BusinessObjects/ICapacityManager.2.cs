using MivoRia.Agent.Domain.ValueTypes.Tests;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Defines the common capacity manager contract used by TestEngModel to acquire,
    /// release, and inspect capacity for monitor sets.
    /// </summary>
    internal interface ICapacityManager : IDisposable
    {
        /// <summary>
        /// Gets the complete max-capacity table for all monitor sets managed by this capacity manager.
        /// This may be recalculated over time to reflect updated machine capacity.
        /// </summary>
        IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable { get; }

        /// <summary>
        /// Attempts to reserve capacity for the specified monitor set. The concrete locking or
        /// coordination model depends on the implementation.
        /// </summary>
        /// <param name="monitorSet">The monitor set to reserve capacity for.</param>
        /// <returns>True if capacity was successfully reserved; otherwise false.</returns>
        bool TryAcquireCapacity(MonitorSetId monitorSet);

        /// <summary>
        /// Attempts to release previously reserved capacity for the specified monitor set.
        /// </summary>
        /// <param name="monitorSet">The monitor set to release capacity for.</param>
        /// <returns>True if the release was successful; otherwise false.</returns>
        bool TryReleaseCapacity(MonitorSetId monitorSet);

        /// <summary>
        /// Gets the currently available capacity for the specified monitor set.
        /// </summary>
        /// <param name="monitorSet">The monitor set whose available capacity is requested.</param>
        /// <returns>The number of currently available capacity units.</returns>
        int GetAvailableCapacity(MonitorSetId monitorSet);

        /// <summary>
        /// Gets the currently configured max capacity for the specified monitor set.
        /// </summary>
        /// <param name="monitorSet">The monitor set whose max capacity is requested.</param>
        /// <returns>The number of maximum capacity units for the monitor set.</returns>
        int GetMaxCapacity(MonitorSetId monitorSet);

        /// <summary>
        /// Raised when capacity values change and should be re-announced to subscribers.
        /// </summary>
        event EventHandler CapacityChanged;
    }
}
