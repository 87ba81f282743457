using MivoRia.Common.Core.TimeSeries;
using Xunit;

namespace CommonCore.Tests;

public class TimeSeriesTests
{
    [Fact]
    public void Resample_keeps_each_point_in_its_own_bucket()
    {
        var day = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var series = TimeSeries<double?>.Create(new List<(DateTime Timestamp, double? Value)>
        {
            (day.AddMinutes(607), 1.0), // 10:07
            (day.AddMinutes(640), 5.0), // 10:40
        });

        // Each point goes to the 15-minute bucket it falls in (10:07 to 10:00, 10:40 to 10:30),
        // and the 10:15 bucket between them makes three.
        var resampled = series.ResampleWithInterpolation(TimeSpan.FromMinutes(15));

        Assert.Equal(3, resampled.Count);
        Assert.Equal((day.AddMinutes(600), (double?)1.0), resampled[0]); // 10:00 bucket holds 10:07
        Assert.Equal((day.AddMinutes(630), (double?)5.0), resampled[2]); // 10:30 bucket holds 10:40
    }

    [Fact]
    public void CreateAndFillGaps_takes_a_descending_list_unfilled()
    {
        var day = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var data = new List<(DateTime Timestamp, double Value)> { (day.AddHours(3), 1.0), (day.AddHours(1), 2.0) };

        // The input is newest first; it comes back in the same order with no 2:00 point added, so
        // 1:00 stays second.
        var series = TimeSeries<double>.CreateAndFillGaps(data, TimeSpan.FromHours(1), v => v);

        Assert.Equal(2, series.Count);
        Assert.Equal((day.AddHours(1), 2.0), series[1]);
    }
}
