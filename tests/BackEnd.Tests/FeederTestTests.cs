using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederTestTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(7)]
    public void A_test_without_run_frequency_or_running_under_half_an_hour_gets_the_hourly_offset_instead_of_throwing(int runMinutes)
    {
        var utcMatch = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);

        var next = FeederTest.GetNextExpectedRunTime(utcMatch, runMinutes * 60 * 1000, 7, false, 0, false);

        Assert.Equal(FeederTest.GetNextExpectedRunTime(utcMatch, 60 * 60 * 1000, 7, false, 0, false), next);
    }

    [Fact]
    public void Tests_with_different_proxy_configs_are_not_equal()
    {
        var withProxy = new FeederTest();
        withProxy.AddProxyConfigId(3);

        Assert.False(withProxy.Equals(new FeederTest()));
    }
}
