/*
 * Maps rows of report_synthetic_location_capacity_stats into a class with no key property, marked
 * Keyless. Unlike the other two report classes, ReportInterval is a plain auto-property, so its
 * time of day is kept exactly as assigned or read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF;

[Table("report_synthetic_location_capacity_stats")]
[Keyless]
public class ReportSyntheticLocationCapacityStats
{
    [Column("report_interval")]
    public DateTime ReportInterval { get;set; }
    [Column("count_tests")]
    public int CountTests { get;set; }
    [Column("expected_tests")]
    public int ExpectedTests { get;set; }
    [Column("count_verify_on_error_tests")]
    public int CountVerifyOnErrorTests { get;set; }
    [Column("count_tests_failed")]
    public int CountTestsFailed { get;set; }
    [Column("count_tests_unique")]
    public int CountTestsUnique { get;set; }
    /// <summary>
    /// The millisecond columns are held as long, not int, so totals above int.MaxValue milliseconds
    /// (2,147,483,647, about 24.8 days) still fit. SyntheticMonitorSetId below is a byte, limited
    /// to 0 through 255.
    /// </summary>
    [Column("node_processing_time_msec")]
    public long NodeProcessingTimeMSec { get;set; }
    [Column("synthetic_monitor_set_id")]
    public byte SyntheticMonitorSetId { get;set; }
    [Column("synthetic_location_id")]
    public int SyntheticLocationId { get;set; }
    [Column("test_time_msec")]
    public long TestTimeMSec { get;set; }
}
