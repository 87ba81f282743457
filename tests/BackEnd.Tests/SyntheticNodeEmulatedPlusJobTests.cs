using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeEmulatedPlusJobTests
{
    [Fact]
    public void Parameters_start_at_their_configured_defaults()
    {
        // the defaults come from limits declared later in the class; the type must still load
        Assert.Equal(3600, SyntheticNodeEmulatedPlusJob.FailureRetryFreqSec);
        Assert.Equal(3, SyntheticNodeEmulatedPlusJob.MaxConsecutiveFailures);
    }
}
