using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.BusinessObjects.Legacy;

/// <summary>
/// Holds tests, already filtered, per monitor set, in the Core entity dictionary form, for the
/// temporary subscription worker to hand out instead of querying the Core servers.
/// </summary>
public interface IFilteredTestsHolder
{
    /// <summary>
    /// Removes and returns up to maxCount tests of the monitor set (all of them for a negative
    /// count); null or empty when there are none.
    /// </summary>
    IReadOnlyList<IReadOnlyDictionary<int, object>> TakeFilteredTests(MonitorSetId monitorSet, int maxCount);
}
