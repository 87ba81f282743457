using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseEndpointNprobeFlowSegmentTests
{
    [Fact]
    public void Byte_counts_above_int_range_survive_a_json_round_trip()
    {
        var segment = new GlimpseEndpointNprobeFlowSegment { InBytes = 5_000_000_000L, OutBytes = 6_000_000_000L };
        segment.Write(out JsonObject json);

        var read = new GlimpseEndpointNprobeFlowSegment();
        read.Read(json);

        Assert.Equal(5_000_000_000L, read.InBytes);
        Assert.Equal(6_000_000_000L, read.OutBytes);
    }
}
