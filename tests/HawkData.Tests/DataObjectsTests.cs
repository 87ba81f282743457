/*
 * xUnit checks of the Hawk data objects. HawkDataContextFake keeps tables as in-memory lists, so
 * rows added or deleted through it show up at once with no submit step. HawkDataContext over an
 * in-memory SQLite connection is used two ways. It renders LINQ queries to SQL text through
 * GetCommand without running them. It also loads rows from tables created on that connection,
 * checking that nullable columns map to null properties.
 */
using Microsoft.Data.Sqlite;
using MivoRia.Hawk.Common.DataObjects;

namespace HawkData.Tests;

public class DataObjectsTests
{
    [Fact]
    public void FakeContextTablesAnswerTheIpAddressLocationFeedQuery()
    {
        var db = new HawkDataContextFake();
        // Tables are set up before any insert so the rows below have a list to go into.
        HawkDataContextFake.SetupEmptyTables(db);
        db.IpAddressLocation.InsertOnSubmit(new IpAddressLocation { Id = 1, IpAddress = "10.0.0.1", ChangeDate = new DateTime(2024, 1, 1) });
        // The second row has the later ChangeDate and the only address ending in ".2".
        db.IpAddressLocation.InsertOnSubmit(new IpAddressLocation { Id = 2, IpAddress = "10.0.0.2", ChangeDate = new DateTime(2024, 3, 1) });
        db.CommandTimeout = 300;

        // FeederIpAddressLocationJob.DoWorkWritingQuery: table.Select(c => c), newest ChangeDate
        var rows = db.IpAddressLocation.Select(c => c).ToList();
        // No submit call has been made, yet both rows are counted: the fake adds them on
        // InsertOnSubmit.
        Assert.Equal(2, rows.Count);
        Assert.Equal(new DateTime(2024, 3, 1), rows.Max(r => r.ChangeDate));
        Assert.Equal(2, db.IpAddressLocation.Where(r => r.IpAddress.EndsWith(".2")).Single().Id);

        // DeleteOnSubmit likewise takes effect at once, leaving only the row with Id 2.
        db.IpAddressLocation.DeleteOnSubmit(rows[0]);
        Assert.Single(db.IpAddressLocation);
        // tables a context never set up stay separate lists
        Assert.Empty(db.ApdexFrustrationRatio);
    }

    [Fact]
    public void HawkDataContextBuildsTheSqlLinqToSqlWouldSend()
    {
        // The connection is never opened in this case, because GetCommand only builds the command
        // text.
        using var connection = new SqliteConnection("Data Source=:memory:");
        using var db = new HawkDataContext(connection);
        var query = db.AgentMonitorError.Where(e => e.MonitorTypeId == 3).Select(e => e.Name);

        var sql = db.GetCommand(query).CommandText;

        // Table and column names appear in their bracketed snake_case form, and the constant 3 is
        // sent as parameter @p0 rather than inlined.
        Assert.Contains("FROM [agent_monitor_error]", sql);
        Assert.Contains("[monitor_type_id] = @p0", sql);
    }

    [Fact]
    public void AlertSubtypeAlertTypeJoinsTheAlertTypeTable()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        using var db = new HawkDataContext(connection);
        // Reading a property through the AlertType navigation needs the joined table.
        var query = db.AlertSubtype.Select(s => s.AlertType.Name);

        var sql = db.GetCommand(query).CommandText;

        // The join links alias t1's id to the alert_type_id column of the subtype table, t0.
        Assert.Contains("JOIN [alert_type] AS [t1] ON [t1].[id] = [t0].[alert_type_id]", sql);
    }

    [Fact]
    public void ALightCustomReportRequestWithoutATemplateLoads()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        // The connection is opened and then handed to the context, because an in-memory SQLite
        // database lasts only as long as its connection. Without that, the context would not see
        // the table created here.
        connection.Open();
        using (var create = connection.CreateCommand())
        {
            // SQLite columns here have no declared types. Columns left out of the INSERT are NULL,
            // and template_id is set to NULL explicitly.
            create.CommandText = "CREATE TABLE light_custom_report_request (id,division_id,template_id,json_macros,name,status_type_id,denormalized_test_ids,object_type_id,interval_type_id,date_aggregation_type_id,schedule_id,request_bit_flags,test_report_query_filter_flags,timezone_id,run_once_date_start,run_once_date_end,lookback_interval_max_amount,trim_timing_min,trim_timing_max,trim_timing_field_index,filter_day_of_week_bit_flags,filter_hour_of_day_bit_flags,apdex_threshold_override,notification_group_id,checkpoint_date,checkpoint_processing_timestamp,email_content,last_email_date,top_errors,parent_report_request_id,change_date,change_contact_id,create_date,create_contact_id,data_view_display_type_id,retention_days_override,cache_hours,delay_minutes);"
                + "INSERT INTO light_custom_report_request (id, template_id, name, status_type_id, object_type_id, date_aggregation_type_id, change_date, create_date) VALUES (1, NULL, 'daily', 0, 1, 1, '2024-01-01 00:00:00', '2024-01-01 00:00:00')";
            create.ExecuteNonQuery();
        }
        using var db = new HawkDataContext(connection);

        var request = db.LightCustomReportRequest.Single();

        // TemplateId must be nullable for this row to load, since its column is NULL.
        Assert.Null(request.TemplateId);
    }

    [Fact]
    public void PricingModelContractAndChartTemplateRowsWithNullColumnsLoad()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using (var create = connection.CreateCommand())
        {
            // Three tables are created on one connection. Each row leaves out or nulls a column
            // that the mapped entity must accept as null.
            create.CommandText = "CREATE TABLE pricing_model (id,name,name_string_key_id,description,description_string_key_id,status_type_id,ie_multiplier,single_object_multiplier,emulated_multiplier,dns_trace_multiplier,ping_tcp_multiplier,dns_experience_multiplier,dns_direct_multiplier,port_tcp_multiplier,ftp_multiplier,browser_chrome_multiplier,emulated_plus_multiplier,emulated_plus_mobile_multiplier,smtp_multiplier,port_udp_multiplier,ping_udp_multiplier,streaming_multiplier,emulated_api_multiplier,emulated_websocket_multiplier,browser_mobile_multiplier,ssh_multiplier,ntp_multiplier,imap_multiplier,mqtt_multiplier,traceroute_udp_multiplier,traceroute_tcp_multiplier,traceroute_multiplier,debug_traceroute_multiplier,indicator_multiplier,tracepoint_multiplier,verify_on_failure_multiplier,debug_on_failure_multiplier,ping_multiplier,host_multiplier,zone_multiplier,flimstrip_multiplier,screenshot_multiplier,backbone_multiplier,lastmile_multiplier,wireless_multiplier,private_multiplier,onprem_multiplier,has_request_multiplier,create_date,instant_test_ui_multiplier,instant_test_api_multiplier,public_cloud_multiplier,ssl_multiplier,bgp_multiplier,wifi_multiplier,wpt_monitor_multiplier,bgp_basic_multiplier,continuous_frequency_200_multiplier,continuous_frequency_500_multiplier,continuous_frequency_1000_multiplier);"
                + "INSERT INTO pricing_model (id, name, status_type_id, has_request_multiplier, create_date) VALUES (1, '2015', 1, NULL, '2024-01-01 00:00:00');"
                + "CREATE TABLE business_contract (id,object_type_id,object_id,start_time,end_time,points,average_price,overage_price,salesforce_id,pricing_model_id,storage_model_id,change_date,change_contact_id,create_date,create_contact_id);"
                + "INSERT INTO business_contract (id, object_type_id, start_time, end_time, points, average_price, overage_price, pricing_model_id, storage_model_id, change_date, create_date) VALUES (1, 17, '2024-01-01 00:00:00', '2025-01-01 00:00:00', 1000, 1, 1, NULL, NULL, '2024-01-01 00:00:00', '2024-01-01 00:00:00');"
                + "CREATE TABLE chart_template (id,name,name_string_key_id,object_type_id,object_id,test_type_display_id,chart_test_content_filter_id,feature_bit_flags,chart_synthetic_metric_type_bit_flags,chart_synthetic_metric_type_bit_flags_2,chart_synthetic_metric_type_bit_flags_3,chart_real_metric_type_bit_flags,display_index,change_date,change_contact_id,create_date,create_contact_id);"
                + "INSERT INTO chart_template (id, name, test_type_display_id, chart_synthetic_metric_type_bit_flags, chart_synthetic_metric_type_bit_flags_2, chart_synthetic_metric_type_bit_flags_3, chart_real_metric_type_bit_flags, display_index, change_date, create_date) VALUES (1, 'response', 1, 1, 0, 0, 0, NULL, '2024-01-01 00:00:00', '2024-01-01 00:00:00')";
            create.ExecuteNonQuery();
        }
        using var db = new HawkDataContext(connection);

        // Each assertion reads back one of the NULL columns: has_request_multiplier,
        // pricing_model_id, storage_model_id and display_index.
        Assert.Null(db.PricingModel.Single().HasRequestMultiplier);
        var contract = db.BusinessContract.Single();
        Assert.Null(contract.PricingModelId);
        Assert.Null(contract.StorageModelId);
        Assert.Null(db.ChartTemplate.Single().DisplayIndex);
    }
}
