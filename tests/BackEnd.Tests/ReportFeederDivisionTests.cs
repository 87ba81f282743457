using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using Xunit;

namespace BackEnd.Tests;

public class ReportFeederDivisionTests
{
    [Fact]
    public void Clone_keeps_report_version_and_test_ids()
    {
        var division = new ReportFeederDivision(7) { VersionReport = 1 };
        division.AddTestId(42);

        var copy = (ReportFeederDivision)division.Clone();

        Assert.Equal(1, copy.VersionReport);
        Assert.Equal(new long[] { 42 }, copy.ListTestIds);
    }
}
