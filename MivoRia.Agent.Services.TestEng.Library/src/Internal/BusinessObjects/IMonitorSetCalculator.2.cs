using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Interface that defines algorithm to span the monitors by specifying monitorsets and its corresponding attributes
    /// </summary>
    internal interface IMonitorSetCalculator
    {
        /// <summary>
        /// Calculates the list of monitor sets that are currently configured on this node
        /// </summary>
        /// <returns></returns>
        IReadOnlyCollection<MonitorSetId> CalculateMonitorSets(bool includeChildTestMonitorSet = true);

        /// <summary>
        /// DNS tests will be synthesized in scenarios the there are Http tests present.
        /// This is used to decide if DNS tests should be synthesized in such scenarios to process the
        /// results of the parent tests accordingly.
        /// </summary>
        /// <returns></returns>
        bool ShouldSynthesizeDnsMonitorSet(IReadOnlyCollection<MonitorSetId> monitorSets);
    }
}
