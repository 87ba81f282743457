using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederCountryStateCityJobTests
{
    [Fact]
    public void Name_lookup_keeps_the_city_that_has_a_geography_city_id()
    {
        var job = FeederCountryStateCityJob.Instance ?? FeederCountryStateCityJob.Init(false);
        job.SetDictionaryForUnitTest(new Dictionary<int, FeederCountryStateCity>
        {
            [1] = new FeederCountryStateCity(1, 44, 7, 900, "Springfield", null, null),
            [2] = new FeederCountryStateCity(2, 44, 8, 0, "Springfield", null, null),
        });

        Assert.Equal(1, job.Find(44, "Springfield").Id);
    }
}
