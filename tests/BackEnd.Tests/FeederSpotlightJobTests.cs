/*
 * Checks that the spotlight job returns null for synthetic spotlights when no data has been
 * loaded.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class FeederSpotlightJobTests
{
    [Fact]
    public void Spotlights_asked_for_before_any_load_are_none()
    {
        // Reuses the singleton if an earlier test created it; otherwise Init creates it.
        var job = FeederSpotlightJob.Instance ?? FeederSpotlightJob.Init(false);

        Assert.Null(job.GetSyntheticSpotlights(AvailableSpotlightType.SyntheticDowntime, 1, 2));
    }
}
