/*
 * Tracks test capacity for each monitor set. TryAcquireCapacity and TryReleaseCapacity return a
 * bool for success. The getters read available and maximum capacity, and CapacityChanged signals
 * changes. It is IDisposable, so its owner must dispose it.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal interface ICapacityManager : IDisposable
    {
        IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> MaxCapacityTable { get; }

        bool TryAcquireCapacity(MonitorSetId monitorSet);

        bool TryReleaseCapacity(MonitorSetId monitorSet);

        int GetAvailableCapacity(MonitorSetId monitorSet);

        int GetMaxCapacity(MonitorSetId monitorSet);

        event EventHandler CapacityChanged;
    }
}
