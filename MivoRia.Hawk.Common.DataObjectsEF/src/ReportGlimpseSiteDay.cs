/*
 * Maps rows of report_glimpse_site_day to a class with no key property, marked Keyless. The
 * ReportInterval setter truncates each assigned value to midnight. Most count and identifier
 * columns are nullable, so missing database values arrive as null rather than zero.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF;

[Table("report_glimpse_site_day")]
[Keyless]
public class ReportGlimpseSiteDay
{
    private DateTime _reportInterval;

    [Column("report_interval")]
    public DateTime ReportInterval 
    { 
        get => _reportInterval; 
        // Keeps only the date part, so 23:59:59 and 00:00:01 of the same day are both stored as
        // 00:00:00 of that day.
        set => _reportInterval = value.Date;
    }
    [Column("object_type_id")]
    public byte? ObjectTypeId { get;set; }
    [Column("object_id")]
    public long? ObjectId { get;set; }
    [Column("division_id")]
    public int? DivisionId { get;set; }
    [Column("glimpse_site_id")]
    public int GlimpseSiteId { get;set; }
    [Column("glimpse_site_package_id")]
    public int? GlimpseSitePackageId { get;set; }
    [Column("count_page_views")]
    public long? CountPageViews { get;set; }
    [Column("count_reporting_data_storage")]
    public long? CountReportingDataStorage { get;set; }
    [Column("count_page_views_with_session_replay")]
    public long? CountPageViewsWithSessionReplay { get;set; }
}
