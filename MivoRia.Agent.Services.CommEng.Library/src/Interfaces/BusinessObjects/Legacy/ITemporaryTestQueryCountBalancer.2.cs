/*
 * Declares two per-monitor-set calls. One takes a legacy query count and returns an int count. The
 * other records the current Harmony query count for that monitor set.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.BusinessObjects.Legacy;

public interface ITemporaryTestQueryCountBalancer
{
    int GetLegacyBalancedCount(MonitorSetId monitorSet, int legacyQueryCount);

    void SetCurrentHarmonyCount(MonitorSetId monitorSet, int harmonyQueryCount);
}
