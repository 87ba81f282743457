using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederAssociatedRequestHeaderFlyweightTests
{
    [Fact]
    public void A_request_header_keeps_its_name_and_value_through_the_test_definition_json()
    {
        var header = new FeederAssociatedRequestHeaderFlyweight { RequestHeaderTypeId = 1, HeaderName = "X-Trace", RequestValue = "abc" };
        var json = new Dictionary<string, JsonObject>();
        header.WriteForSyntheticNodeTest(json);

        var read = new FeederAssociatedRequestHeaderFlyweight();
        read.ReadForSyntheticNodeTest(json, 0);

        Assert.Equal("X-Trace", read.HeaderName);
        Assert.Equal("abc", read.RequestValue);
    }
}
