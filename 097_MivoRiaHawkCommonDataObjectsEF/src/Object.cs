/*
 * Maps six reporting tables to read-only Entity Framework Core entities, each property bound to
 * its column by name. Every class is marked keyless, so EF Core can query these rows but never
 * tracks, inserts, updates or deletes them through SaveChanges. Nullable properties mark columns
 * that may hold NULL. Only the monitor health class adds behaviour: it rounds any interval it is
 * given down to the whole hour.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace MivoRia.Hawk.Common.DataObjectsEF;

/// <summary>
/// Keyless rows have no identity, so two identical rows in a query result stay as two separate
/// objects and are not merged.
/// </summary>
[Table("report_synthetic_location_division_stats")]
[Keyless]
public class ReportSyntheticLocationDivisionStats
{
    [Column("report_date")] public DateTime ReportDate { get; set; }

    [Column("synthetic_location_id")] public short SyntheticLocationId { get; set; }

    [Column("division_id")] public int DivisionId { get; set; }

    [Column("monitor_type_id")] public byte MonitorTypeId { get; set; }

    [Column("count_tests")] public int CountTests { get; set; }

    [Column("count_tests_ssl")] public int CountTestsSsl { get; set; }

    [Column("count_failures_dns")] public int CountFailuresDns { get; set; }

    [Column("count_failures_connection")] public int CountFailuresConnection { get; set; }

    [Column("count_failures_ssl")] public int CountFailuresSsl { get; set; }

    [Column("count_failures_wait")] public int CountFailuresWait { get; set; }

    [Column("count_failures_response")] public int CountFailuresResponse { get; set; }

    [Column("count_failures_system_limit")] public int CountFailuresSystemLimit { get; set; }

    [Column("count_failures_other")] public int CountFailuresOther { get; set; }

    /// <summary>
    /// Unlike the other counters in this class, this one is nullable, so a row may carry no timeout
    /// count at all.
    /// </summary>
    [Column("count_failures_timeout")] public int? CountFailuresTimeout { get; set; }
}

/// <summary>
/// Per-location health counts by monitor type; all failure counters here are nullable, unlike the
/// division stats above.
/// </summary>
[Table("report_synthetic_location_monitor_health")]
[Keyless]
public class ReportSyntheticLocationMonitorHealth
{
    /// <summary>
    /// Backing store for ReportInterval, kept so the setter can normalise the value before storing
    /// it.
    /// </summary>
    private DateTime _reportInterval;

    [Column("report_interval")]
    public DateTime ReportInterval
    {
        get => _reportInterval;
        // Drops minutes, seconds and smaller parts, keeping the date and hour. For example,
        // 14:37:52.5 becomes 14:00:00 on the same day. Because Date and AddHours keep the DateTime
        // Kind, a UTC value stays UTC.
        set => _reportInterval = value.Date.AddHours(value.Hour);
    }

    [Column("synthetic_location_id")] public short SyntheticLocationId { get; set; }

    [Column("monitor_type_id")] public byte MonitorTypeId { get; set; }

    [Column("count_tests")] public int CountTests { get; set; }

    /// <summary>
    /// Nullable here, while the division stats class uses a non-nullable int for the same column
    /// name.
    /// </summary>
    [Column("count_tests_ssl")] public int? CountTestsSsl { get; set; }

    [Column("count_failures_page")] public int? CountFailuresPage { get; set; }

    [Column("count_failures_content")] public int? CountFailuresContent { get; set; }

    [Column("count_failures_dns")] public int? CountFailuresDns { get; set; }

    [Column("count_failures_connection")] public int? CountFailuresConnection { get; set; }

    [Column("count_failures_ssl")] public int? CountFailuresSsl { get; set; }

    [Column("count_failures_wait")] public int? CountFailuresWait { get; set; }

    [Column("count_failures_response")] public int? CountFailuresResponse { get; set; }

    [Column("count_failures_system_limit")] public int? CountFailuresSystemLimit { get; set; }

    [Column("count_failures_other")] public int? CountFailuresOther { get; set; }

    [Column("count_failures_timeout")] public int? CountFailuresTimeout { get; set; }
}

/// <summary>
/// Per-test, per-minute figures for each monitor type, where counts are small integers and timings
/// are summed into aggregate columns.
/// </summary>
[Table("report_test_monitor_minute")]
[Keyless]
public class ReportTestMonitorMinute
{
    [Column("report_interval")] public DateTime ReportInterval { get; set; }

    [Column("test_id")] public long TestId { get; set; }

    [Column("monitor_type_id")] public byte MonitorTypeId { get; set; }

    /// <summary>
    /// Stored as short, so any count above 32767 cannot be represented in this property.
    /// </summary>
    [Column("count_tests")] public short CountTests { get; set; }

    [Column("count_tests_failed")] public short CountTestsFailed { get; set; }

    [Column("total_time_msec_aggregate")] public int TotalTimeMSecAggregate { get; set; }

    [Column("page_load_time_msec_aggregate")] public int PageLoadTimeMSecAggregate { get; set; }

    [Column("apdex_count")] public short? ApdexCount { get; set; }

    [Column("apdex_score_aggregate")] public float? ApdexScoreAggregate { get; set; }
}

/// <summary>
/// Per monitor-set figures; location id is an int here, while the other classes use short.
/// </summary>
[Table("report_test_monitor_set")]
[Keyless]
public class ReportTestMonitorSet
{
    [Column("report_interval")] public DateTime ReportInterval { get; set; }

    [Column("count_tests")] public int CountTests { get; set; }

    [Column("count_tests_failed")] public int CountTestsFailed { get; set; }

    /// <summary>
    /// Nullable, so a row may report total and failed counts without a unique-test count.
    /// </summary>
    [Column("count_tests_unique")] public int? CountTestsUnique { get; set; }

    [Column("total_time_msec")] public long TotalTimeMSec { get; set; }

    [Column("synthetic_monitor_set_id")] public int SyntheticMonitorSetId { get; set; }

    [Column("synthetic_location_id")] public int SyntheticLocationId { get; set; }
}

/// <summary>
/// ReportInterval is virtual here, so a derived class may override how the interval is read or
/// stored.
/// </summary>
[Table("report_test_synthetic_location_asn_15min")]
[Keyless]
public class ReportTestSyntheticLocationAsn15min
{
    [Column("report_interval")] public virtual DateTime ReportInterval { get; set; }

    [Column("test_id")] public long TestId { get; set; }

    [Column("synthetic_location_id")] public short SyntheticLocationId { get; set; }

    [Column("asn_value")] public int AsnValue { get; set; }

    [Column("count_traceroute_tests")] public short? CountTracerouteTests { get; set; }

    /// <summary>
    /// Loss is held as a double percentage and may be NULL when no traceroute data exists for the
    /// row.
    /// </summary>
    [Column("total_packet_loss_pct")] public double? TotalPacketLossPct { get; set; }
}

/// <summary>
/// Per-test, per-location, per-minute timing breakdown, where every measurement column is nullable.
/// </summary>
[Table("report_test_synthetic_location_monitor_minute")]
[Keyless]
public class ReportTestSyntheticLocationMonitorMinute
{
    [Column("report_interval")] public DateTime ReportInterval { get; set; }

    [Column("test_id")] public long TestId { get; set; }

    [Column("synthetic_location_id")] public short SyntheticLocationId { get; set; }

    [Column("monitor_type_id")] public byte MonitorTypeId { get; set; }

    /// <summary>
    /// Nullable, so a row may carry no error code; the timing columns below may also be NULL
    /// independently.
    /// </summary>
    [Column("error_code")] public int? ErrorCode { get; set; }

    [Column("total_time_msec")] public int? TotalTimeMSec { get; set; }

    [Column("dns_time_msec")] public int? DnsTimeMSec { get; set; }

    [Column("connection_time_msec")] public int? ConnectionTimeMSec { get; set; }

    [Column("wait_time_msec")] public int? WaitTimeMSec { get; set; }

    [Column("receive_time_msec")] public int? ReceiveTimeMSec { get; set; }
}
