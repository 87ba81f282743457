/*
 * Works out the applicable monitor sets, with an option to leave out the child-test set. It also
 * decides from such a collection whether to synthesize a DNS set.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal interface IMonitorSetCalculator {

        IReadOnlyCollection<MonitorSetId> CalculateMonitorSets(bool includeChildTestMonitorSet = true);

        bool ShouldSynthesizeDnsMonitorSet(IReadOnlyCollection<MonitorSetId> monitorSets);
    }
}
