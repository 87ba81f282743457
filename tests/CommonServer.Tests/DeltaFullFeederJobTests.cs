using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using Xunit;

namespace CommonServer.Tests;

/// <summary>A delta/full feeder of the test cities.</summary>
public class CityDeltaFullFeederJob : DictionaryDeltaFullFeederJob<long, CityData>
{
    public CityDeltaFullFeederJob(string dir) : base(true, "cities.dat", dir) { IsInUnitTestMode = true; }
    public override string MonitorName => "cities-delta-full";
    public override string MonitorDescription => "test cities";
    protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader();
    protected override object GetMonitorItem(long id) => null;
    protected override DateTime GetChangeDate(CityData value) => DateTime.MinValue;
    protected override void DoWorkWritingQuery() { }
}

public class DeltaFullFeederJobTests
{
    [Fact]
    public void GetFeederFileName_gives_names_that_the_reading_patterns_find()
    {
        var job = new CityDeltaFullFeederJob(Path.GetTempPath());
        var stamp = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);

        string full = job.GetFeederFileName(false, stamp);
        Assert.Matches(job.RegexFilePatternFull, full);
        Assert.Equal(job.FilePatternFull.Length, full.Length); // the "?" glob takes one character each
        Assert.Matches(job.RegexFilePatternDelta, job.GetFeederFileName(true, stamp));
    }
}
