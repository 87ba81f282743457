/*
 * Checks that updating FTP raw data from test results stores a download time of -1 as 0.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeFtpRawDataTests
{
    [Fact]
    public void A_sub_millisecond_download_time_is_stored_normalized_to_zero_like_the_other_timings()
    {
        // The FTP run times a download under 1 ms as -1.
        var results = new SyntheticNodeFtpTestResultsData { Ftp = new FtpData { DownloadFileSize = 10, DownloadFileTimeMSec = -1 } };
        // The raw record starts fresh, so the stored time can only come from this update.
        var raw = new SyntheticNodeFtpRawData();

        raw.Update(results, false);

        Assert.Equal(0, raw.DownloadFileTimeMSec);
    }
}
