using MivoRia.Agent.Foundation.DateTime;
using Xunit;
using DateTime = System.DateTime;
using Format = MivoRia.Agent.Foundation.DateTime.DateTimeUtility.Format;

namespace AgentFoundation.Tests;

public class DateTimeTests
{
    /// <summary>
    /// The last argument is 45 ms. It shows only in the MSC format, as .045.
    /// </summary>
    private static readonly DateTime Sample = new(2024, 3, 5, 14, 7, 9, 45);

    [Theory]
    [InlineData(Format.DDMMYY, "05-03-24")]
    [InlineData(Format.DDMMYYYYHHMISS, "05-03-2024 14:07:09")]
    [InlineData(Format.MMDDYYYYHHMIAMPM, "03/05/2024 02:07 PM")]
    [InlineData(Format.MMDDYYYYHHMISSMSC, "03/05/2024 14:07:09.045")]
    [InlineData(Format.YYYYMMDDHH, "2024030514")]
    public void GetString_FormatsAsNamed(Format format, string expected) =>
        Assert.Equal(expected, DateTimeUtility.GetString(Sample, format));

    [Fact]
    public void EpochAndTimeSpan_FollowTheirRules()
    {
        Assert.Equal("60.50", DateTimeUtility.GetEpochTimeString(DateTimeUtility.TimeEpochUtc.AddSeconds(60.5), 2));
        // Instants before the epoch give an empty string, not a negative number.
        Assert.Equal(string.Empty, DateTimeUtility.GetEpochTimeString(DateTimeUtility.TimeEpochUtc.AddSeconds(-1)));
        // 14:07:09.045 drops to 14:07:00, the start of its 15-second slot.
        Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 0), DateTimeUtility.TruncateToInterval(Sample, 15));
        // Hours are not wrapped at 24 and the sign leads: -(26h 3m 4s) prints -26:03:04.
        Assert.Equal("-26:03:04", TimeSpan.FromSeconds(-(26 * 3600 + 3 * 60 + 4)).GetString(TimeSpanExtension.Format.HHMISS));
    }
}
