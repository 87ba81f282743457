using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using Xunit;

namespace BackEnd.Tests;

public class ApdexDataTests
{
    [Fact]
    public void A_binary_round_trip_keeps_the_tolerating_threshold()
    {
        // threshold 500 ms, ratio 4: 1000 ms is tolerated (0.5), also after a binary round trip
        var apdex = new ApdexData(500f, 4f);
        var ms = new MemoryStream();
        apdex.Write(new BinaryWriter(ms));
        ms.Position = 0;
        var read = new ApdexData();
        read.Read(new BinaryReader(ms));

        Assert.Equal(0.5f, read.GenerateScore(1000));
    }
}
