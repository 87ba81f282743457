using Microsoft.Data.Sqlite;
using MivoRia.Hawk.Common.DataObjects;

namespace HawkData.Tests;

public class DataObjectsTests
{
    [Fact]
    public void FakeContextTablesAnswerTheIpAddressLocationFeedQuery()
    {
        var db = new HawkDataContextFake();
        HawkDataContextFake.SetupEmptyTables(db);
        db.IpAddressLocation.InsertOnSubmit(new IpAddressLocation { Id = 1, IpAddress = "10.0.0.1", ChangeDate = new DateTime(2024, 1, 1) });
        db.IpAddressLocation.InsertOnSubmit(new IpAddressLocation { Id = 2, IpAddress = "10.0.0.2", ChangeDate = new DateTime(2024, 3, 1) });
        db.CommandTimeout = 300;

        // FeederIpAddressLocationJob.DoWorkWritingQuery: table.Select(c => c), newest ChangeDate
        var rows = db.IpAddressLocation.Select(c => c).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal(new DateTime(2024, 3, 1), rows.Max(r => r.ChangeDate));
        Assert.Equal(2, db.IpAddressLocation.Where(r => r.IpAddress.EndsWith(".2")).Single().Id);

        db.IpAddressLocation.DeleteOnSubmit(rows[0]);
        Assert.Single(db.IpAddressLocation);
        // tables a context never set up stay separate lists
        Assert.Empty(db.ApdexFrustrationRatio);
    }

    [Fact]
    public void HawkDataContextBuildsTheSqlLinqToSqlWouldSend()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        using var db = new HawkDataContext(connection);
        var query = db.AgentMonitorError.Where(e => e.MonitorTypeId == 3).Select(e => e.Name);

        var sql = db.GetCommand(query).CommandText;

        Assert.Contains("FROM [agent_monitor_error]", sql);
        Assert.Contains("[monitor_type_id] = @p0", sql);
    }

    [Fact]
    public void AlertSubtypeAlertTypeJoinsTheAlertTypeTable()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        using var db = new HawkDataContext(connection);
        var query = db.AlertSubtype.Select(s => s.AlertType.Name);

        var sql = db.GetCommand(query).CommandText;

        Assert.Contains("JOIN [alert_type] AS [t1] ON [t1].[id] = [t0].[alert_type_id]", sql);
    }
}
