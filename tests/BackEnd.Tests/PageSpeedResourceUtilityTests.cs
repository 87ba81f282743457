using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using Xunit;

namespace BackEnd.Tests;

public class PageSpeedResourceUtilityTests
{
    [Fact]
    public void A_quoted_directive_value_ends_at_its_closing_quote()
    {
        var directives = new Dictionary<string, string>();

        Assert.True(PageSpeedResourceUtility.GetHeaderDirectives("max-age=\"60\", private", directives));
        Assert.Equal("60", directives["max-age"]);
        Assert.True(directives.ContainsKey("private"));
    }

    [Fact]
    public void A_quoted_last_directive_value_with_a_comma_is_one_value()
    {
        var directives = new Dictionary<string, string>();

        Assert.True(PageSpeedResourceUtility.GetHeaderDirectives("private, no-cache=\"set-cookie,set-cookie2\"", directives));
        Assert.Equal("set-cookie,set-cookie2", directives["no-cache"]);
    }
}
