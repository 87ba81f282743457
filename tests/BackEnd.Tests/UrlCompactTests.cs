/*
 * Checks that a URL with the file scheme gives its server name as both authority and host.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using Xunit;

namespace BackEnd.Tests;

public class UrlCompactTests
{
    [Fact]
    public void An_unrecognized_scheme_gives_the_real_authority_and_host()
    {
        var url = new UrlCompact("file://server/share/x");

        Assert.Equal("server", url.Authority);
        Assert.Equal("server", url.Host);
    }
}
