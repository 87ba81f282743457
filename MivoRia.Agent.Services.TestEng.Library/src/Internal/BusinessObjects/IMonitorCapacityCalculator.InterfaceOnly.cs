using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{

    /// <summary>
    /// Interface that defines algorithm to spit the monitors by specifying monitorsets and its corresponding attributes
    /// </summary>
    internal interface IMonitorCapacityCalculator
    {
        /// <summary>
        /// Calculates the testc capacity needed for each MonitorSet based on the number of cores 
        /// It looks up for the MonitorSet info and capacity number from a statically defined table loaded on startup.
        /// Returns a list MonitorSet objects loaded with the specified capacities
        /// </summary>
        IReadOnlyDictionary<MonitorSetId, MonitorSetCapacityAttributes> CalculateTestsCapacityTable();
    }
}
