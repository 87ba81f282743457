using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseMobileRecordTests
{
    [Fact]
    public void A_user_id_above_int_range_survives_a_json_round_trip()
    {
        var record = new GlimpseMobileRecord { UserId = 5_000_000_000L };
        record.Write(out JsonObject json);

        var read = new GlimpseMobileRecord();
        read.Read(json);

        Assert.Equal(5_000_000_000L, read.UserId);
    }
}
