using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Hosting.Timing;
using Xunit;

namespace Monitor.Tests;

public class Agent20TimeConversionProviderTests
{
    [Fact]
    public void TwoProvidersWithDifferentFrequencies_EachConvertWithTheirOwn()
    {
        var utcBase = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var first = new Agent20TimeConversionProvider(utcBase, 1000000);
        var second = new Agent20TimeConversionProvider(utcBase, 10000000);

        // Both stamps are 2 s: 2,000,000 ticks at 1,000,000 per second, and 20,000,000 ticks at
        // 10,000,000 per second.
        Assert.Equal(utcBase.AddSeconds(2), first.ToDateTime(new Timestamp(2000000)));
        Assert.Equal(utcBase.AddSeconds(2), second.ToDateTime(new Timestamp(20000000)));
    }
}
