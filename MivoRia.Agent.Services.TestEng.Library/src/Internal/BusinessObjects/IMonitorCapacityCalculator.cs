/*
 * Produces a table that maps each monitor set to its capacity attributes.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// GuaranteedCapacity is nullable, so a set can have a maximum without a guaranteed floor.
    /// </summary>
    internal readonly record struct MonitorSetCapacityAttributes(uint MaxCapacity, uint? GuaranteedCapacity, bool IsBurstable);

    internal interface IMonitorCapacityCalculator
    {
        IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> CalculateTestsCapacityTable();
    }
}
