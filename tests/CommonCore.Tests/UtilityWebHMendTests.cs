using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using Xunit;

namespace CommonCore.Tests;

public class UtilityWebHMendTests
{
    [Fact]
    public void BitArrayStruct_counts_set_bits_from_a_start_bit()
    {
        var bits = new BitArrayStruct(16);
        for (var i = 0; i < 16; i++) bits.Set(i, true);

        Assert.Equal(15, bits.GetCountSet(1));
    }
}
