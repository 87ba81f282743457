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

/// <summary>A test city that can be deactivated.</summary>
public class ActiveCityData : CityData, IIsActive
{
    public bool IsActive { get; set; } = true;
}

/// <summary>A delta/full feeder of deactivatable cities that exposes the dictionary update.</summary>
public class ActiveCityDeltaFullFeederJob : DictionaryDeltaFullFeederJob<long, ActiveCityData>
{
    public ActiveCityDeltaFullFeederJob(string dir) : base(true, "active-cities.dat", dir) { IsInUnitTestMode = true; }
    public override string MonitorName => "active-cities-delta-full";
    public override string MonitorDescription => "test cities";
    protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader();
    protected override object GetMonitorItem(long id) => null;
    protected override DateTime GetChangeDate(ActiveCityData value) => DateTime.MinValue;
    protected override void DoWorkWritingQuery() { }

    /// <summary>
    /// Opens the protected UpdateDictionary to the test; the insert, update, delete and
    /// out-of-order counts it fills are dropped.
    /// </summary>
    public void Update(bool isDelta, List<ActiveCityData> list)
    {
        int inserts = 0, updates = 0, deletes = 0, outOfOrder = 0;
        UpdateDictionary(isDelta, list, ref inserts, ref updates, ref deletes, ref outOfOrder);
    }
}

public class DeltaFullFeederJobTests
{
    [Fact]
    public void A_full_update_over_an_existing_dictionary_leaves_out_inactive_records()
    {
        var job = new ActiveCityDeltaFullFeederJob(Path.GetTempPath());
        job.Update(false, new List<ActiveCityData> { new ActiveCityData { Id = 1, Name = "Oslo" }, new ActiveCityData { Id = 2, Name = "Lima" } });

        // The second full list still names Lima, now inactive. The full update must remove it from
        // the existing dictionary, not keep the earlier active copy.
        job.Update(false, new List<ActiveCityData> { new ActiveCityData { Id = 1, Name = "Oslo" }, new ActiveCityData { Id = 2, Name = "Lima", IsActive = false } });

        Assert.NotNull(job[1]);
        Assert.Null(job[2]);
        // A single entry left shows Lima was removed, not kept under its key with a null value.
        Assert.Equal(1, job.CountDictionary);
    }

    [Fact]
    public void GetFeederFileName_gives_names_that_the_reading_patterns_find()
    {
        var job = new CityDeltaFullFeederJob(Path.GetTempPath());
        // A fixed UTC stamp, so the same names come back on every run.
        var stamp = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);

        string full = job.GetFeederFileName(false, stamp);
        Assert.Matches(job.RegexFilePatternFull, full);
        Assert.Equal(job.FilePatternFull.Length, full.Length); // the "?" glob takes one character each
        Assert.Matches(job.RegexFilePatternDelta, job.GetFeederFileName(true, stamp));
    }
}
