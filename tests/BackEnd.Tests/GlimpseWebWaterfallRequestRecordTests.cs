/*
 * Checks that the download-size-minimum metric of a waterfall request record is taken from its
 * response size.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseWebWaterfallRequestRecordTests
{
    [Fact]
    public void The_download_size_minimum_reports_the_response_size_not_the_send_size()
    {
        // The two sizes, 5000 and 300, differ, so the result shows which field the metric reads.
        var record = new GlimpseWebWaterfallRequestRecord { ResponseSize = 5000, SendSize = 300 };

        Assert.Equal(5000, record.GetMetricValue(AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMin, null));
    }
}
