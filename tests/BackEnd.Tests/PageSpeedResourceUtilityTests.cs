/*
 * Tests two helpers: parsing Cache-Control style directives, including quoted values that contain
 * commas, and cutting a host name down to its domain.
 */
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

        // In the second case the quotes must keep the comma in "set-cookie,set-cookie2" from being
        // read as a directive separator.
        Assert.True(PageSpeedResourceUtility.GetHeaderDirectives(header, directives));
        Assert.Equal(value, directives[key]);
        // A directive without a value still gets a key, and it must be found whether it comes
        // before or after the quoted value.
        Assert.True(directives.ContainsKey("private"));
    }

    [Theory]
    [InlineData("a.b.example.com", "example.com")]
    [InlineData("static.www.example.co.uk", "example.co.uk")]
    public void The_domain_of_a_host_is_its_last_two_parts_or_three_after_a_two_letter_final_part(string host, string domain)
    {
        Assert.Equal(domain, PageSpeedResourceUtility.GetDomainFromHost(host));
    }
}
