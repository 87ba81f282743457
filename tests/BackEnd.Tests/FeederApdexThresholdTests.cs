using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederApdexThresholdTests
{
    [Fact]
    public void A_value_past_the_given_tolerating_threshold_scores_as_frustrated()
    {
        // threshold 500 ms, tolerating 1000 ms: 1500 ms is frustrated, not tolerated (500 * 4)
        var threshold = new FeederApdexThreshold(1, 2, 500f, 1000f);

        Assert.Equal(0f, threshold.GenerateScore(1500));
    }
}
