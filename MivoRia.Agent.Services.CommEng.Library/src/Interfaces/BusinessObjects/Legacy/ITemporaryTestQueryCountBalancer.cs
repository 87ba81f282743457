/*
 * Per monitor set, records a Harmony query count and returns a balanced value for a given legacy
 * query count.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.BusinessObjects.Legacy;
public interface ITemporaryTestQueryCountBalancer
{
    void SetCurrentHarmonyCount(MonitorSetId monitorSet, int harmonyQueryCount);
    int GetLegacyBalancedCount(MonitorSetId monitorSet, int legacyQueryCount);
}
