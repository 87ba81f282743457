using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using Xunit;

namespace BackEnd.Tests;

public class PageSpeedResourceUtilityTests
{
    [Theory]
    [InlineData("max-age=\"60\", private", "max-age", "60")]
    [InlineData("private, no-cache=\"set-cookie,set-cookie2\"", "no-cache", "set-cookie,set-cookie2")]
    public void A_quoted_directive_value_ends_at_its_closing_quote(string header, string key, string value)
    {
        var directives = new Dictionary<string, string>();

        Assert.True(PageSpeedResourceUtility.GetHeaderDirectives(header, directives));
        Assert.Equal(value, directives[key]);
        Assert.True(directives.ContainsKey("private"));
    }
}
