using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using Xunit;

namespace CommonServer.Tests;

public class JsonPathTests
{
    [Fact]
    public void A_slice_without_an_end_selects_the_tail()
    {
        var json = new JsonObject();
        json.Parse("{\"items\":[\"a\",\"b\",\"c\"]}");

        var tail = new JsonPath("$.items[1:]").Read(json);

        Assert.Equal(new[] { "b", "c" }, tail.Select(j => j.StringObject));
    }

    [Fact]
    public void ReadSingle_below_an_array_wildcard_returns_the_first_deep_match()
    {
        var json = new JsonObject();
        json.Parse("{\"groups\":[{\"x\":{\"name\":\"first\"}},{\"x\":{\"name\":\"second\"}}]}");

        Assert.Equal("first", new JsonPath("$.groups[*]..name").ReadSingle(json).StringObject);
    }
}
