using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeMacroUtilityTests
{
    [Fact]
    public void A_trailing_day_shift_after_a_chained_step_is_applied()
    {
        var now = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        // add one day, then go back 30 days
        Assert.Equal(now.AddDays(1).AddDays(-30), SyntheticNodeMacroUtility.GetDateRangeOffset(now, "Add(d 1).-30"));
    }
}
