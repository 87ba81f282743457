using System.Net;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class FeederContentZoneRuleFlyweightTests
{
    [Fact]
    public void An_ip_range_rule_matches_an_address_inside_the_range_whose_last_byte_is_outside_both_bounds_last_bytes()
    {
        var rule = new FeederContentZoneRuleFlyweight(new ContentZoneRule { Id = 1, ContentZoneRuleTypeId = (byte)AvailableContentZoneRuleType.IpRange, RegexPattern = "10.0.0.200-10.0.1.50" });

        Assert.True(rule.IsMatch(null, IPAddress.Parse("10.0.0.250")));
        Assert.False(rule.IsMatch(null, IPAddress.Parse("10.0.1.60")));
    }
}
