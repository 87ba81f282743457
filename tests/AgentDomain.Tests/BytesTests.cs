using MivoRia.Agent.Domain.ValueTypes.General;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>Bytes compared with Invalid: a set value orders after Invalid from either side.</summary>
public class BytesTests
{
    [Fact]
    public void SetValue_IsGreaterThanInvalid_InEitherOrder()
    {
        var five = new Bytes(5);

        Assert.True(five > Bytes.Invalid);
        Assert.False(five < Bytes.Invalid);
        Assert.True(Bytes.Invalid < five);
        Assert.False(Bytes.Invalid > five);
    }
}
