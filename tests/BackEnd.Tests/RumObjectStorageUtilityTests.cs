using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class RumObjectStorageUtilityTests
{
    [Fact]
    public void The_timestamp_is_read_back_from_a_session_event_key()
    {
        var timestamp = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);
        var key = RumObjectStorageUtility.ConstructSessionEventKey(new FeederGlimpseSite(2) { DivisionId = 1 }, timestamp, 42, 7);

        Assert.Equal(timestamp, RumObjectStorageUtility.GetTimestampFromSessionReplayKey(key));
    }
}
