using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederGeographyIpAddressOverrideJobTests
{
    [Fact]
    public void Unknown_all_zero_address_is_not_found_while_a_range_override_exists()
    {
        var job = FeederGeographyIpAddressOverrideJob.Instance ?? FeederGeographyIpAddressOverrideJob.Init(false);
        job.SetDictionaryForUnitTest(new Dictionary<int, FeederGeographyIpAddressOverride>
        {
            [1] = new FeederGeographyIpAddressOverride(1) { IpAddress = "10.1.0.0/16", CityId = 5 },
        });

        Assert.False(job.Find(IPAddressStruct.Parse("0.0.0.0"), null, null, out var cityId, out _, out _));
        Assert.Null(cityId);
        Assert.True(job.Find(IPAddressStruct.Parse("10.1.2.3"), null, null, out cityId, out _, out _));
        Assert.Equal(5, cityId);
    }
}
