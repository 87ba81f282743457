/*
 * Checks that a user-agent match item keeps its match type, data string and hash after a
 * DataContractSerializer round trip through memory.
 */
using System.Runtime.Serialization;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseMatchDataFlyweightTests
{
    [Fact]
    public void A_user_agent_item_survives_a_data_contract_round_trip()
    {
        var item = new GlimpseMatchDataFlyweight { MatchTypeValue = GlimpseMatchDataFlyweight.MatchType.UserAgent };
        item.Data = "Mozilla/5.0 (X11; Linux x86_64) Firefox/120.0";
        var serializer = new DataContractSerializer(typeof(GlimpseMatchDataFlyweight));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, item);
        // The stream is rewound so that ReadObject starts at the first byte written.
        stream.Position = 0;

        var read = (GlimpseMatchDataFlyweight)serializer.ReadObject(stream)!;

        Assert.Equal(GlimpseMatchDataFlyweight.MatchType.UserAgent, read.MatchTypeValue);
        Assert.Equal(item.Data, read.Data);
        // The read hash must equal the original's, whether it is carried in the serialized form or
        // derived from Data on read.
        Assert.Equal(item.HashSDBM, read.HashSDBM);
    }
}
