using Xunit;
using MivoRia.Common.Data;

namespace CommonServer.Tests;

public class UIntNullableDataTests
{
    [Fact]
    public void Condense_on_a_null_value_starts_from_the_delta()
    {
        var data = new UIntNullableData();

        // With no value yet, condensing a delta of 5 gives 5 rather than leaving null.
        data.Condense(5u, true);

        Assert.Equal(5u, data.Value);
    }
}
