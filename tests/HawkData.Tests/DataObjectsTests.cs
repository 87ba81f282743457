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

    [Fact]
    public void ALightCustomReportRequestWithoutATemplateLoads()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using (var create = connection.CreateCommand())
        {
            create.CommandText = "CREATE TABLE light_custom_report_request (id,division_id,template_id,json_macros,name,status_type_id,denormalized_test_ids,object_type_id,interval_type_id,date_aggregation_type_id,schedule_id,request_bit_flags,test_report_query_filter_flags,timezone_id,run_once_date_start,run_once_date_end,lookback_interval_max_amount,trim_timing_min,trim_timing_max,trim_timing_field_index,filter_day_of_week_bit_flags,filter_hour_of_day_bit_flags,apdex_threshold_override,notification_group_id,checkpoint_date,checkpoint_processing_timestamp,email_content,last_email_date,top_errors,parent_report_request_id,change_date,change_contact_id,create_date,create_contact_id,data_view_display_type_id,retention_days_override,cache_hours,delay_minutes);"
                + "INSERT INTO light_custom_report_request (id, template_id, name, status_type_id, object_type_id, date_aggregation_type_id, change_date, create_date) VALUES (1, NULL, 'daily', 0, 1, 1, '2024-01-01 00:00:00', '2024-01-01 00:00:00')";
            create.ExecuteNonQuery();
        }
        using var db = new HawkDataContext(connection);

        var request = db.LightCustomReportRequest.Single();

        Assert.Null(request.TemplateId);
    }
}
