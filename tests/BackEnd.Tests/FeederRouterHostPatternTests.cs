using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using Xunit;

namespace BackEnd.Tests;

public class FeederRouterHostPatternTests
{
    [Fact]
    public void A_pattern_built_from_its_database_row_matches_a_host()
    {
        var pattern = new FeederRouterHostPattern(new RouterHostPattern { Id = 1, OrderNumber = 1, Pattern = @"^(api)\.(example)\.com$", ChangeDate = DateTime.UtcNow });

        string groupedMatch = null;
        Assert.True(pattern.IsMatch("api.example.com", ref groupedMatch));
        Assert.Equal("api.example", groupedMatch);
    }
}
