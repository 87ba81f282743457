using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    /// <summary>
    /// Maps one row of report_test_billing_day: the billing usage totals for one test on one
    /// calendar day. The ReportInterval setter snaps any assigned time to midnight, so every value
    /// set in code lands on a whole-day boundary. Every column uses UpdateCheck.Never, so an update
    /// sends no original values in its WHERE clause and a concurrent change to the same row is
    /// overwritten without a conflict. Compared with the hourly table, this class adds the alert
    /// counts (issued, emailed, SMS) and count_reporting_data_storage, and it has no
    /// data_cleanup_date or change_date columns. Code that rolls hourly rows up into a daily row
    /// has to fill those extra day-only columns itself, because the hourly row has no source for
    /// them.
    /// </summary>
    [Table(Name = "report_test_billing_day")]
    public class ReportTestBillingDay
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            // Returns the stored field as it is. Rows loaded from the database reach this field
            // directly through the Storage mapping and skip the setter, so a read value is only
            // day-aligned if the stored value was.
            get { return this._reportInterval; }
            // The Date property drops the time of day and keeps the Kind. For example, 2:45:10 PM
            // on any date becomes 12:00:00 AM on that same date. Any two times on one calendar day
            // therefore map to the same report_interval, which lets them group or match as one
            // daily row. No time zone is converted, so the day boundary follows whatever zone the
            // caller's value is in. Input at 11:30 PM local time and at 1:00 AM the next local day
            // falls into two different rows even if both are the same UTC day.
            set { this._reportInterval = value.Date; }
        }

        /// <summary>
        /// This is the backing field named in Storage = "_reportInterval". LINQ to SQL writes it
        /// directly when it materializes a row and reads it when it builds an insert. If the field
        /// is renamed, the Storage string must change with it, or the mapping fails at run time and
        /// not at compile time.
        /// </summary>
        private DateTime _reportInterval;

        /// <summary>
        /// Gets/Sets the objectTypeId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'object_type_id' as type TINYINT
        /// </value>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the objectId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'object_id' as type BIGINT
        /// </value>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Gets/Sets the divisionId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'division_id' as type INT
        /// </value>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? DivisionId { get; set; }

        /// <summary>
        /// Gets/Sets the testId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'test_id' as type BIGINT
        /// </value>
        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// Gets/Sets the monitorTypeId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'monitor_type_id' as type TINYINT
        /// </value>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the syntheticNetworkTypeId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'synthetic_network_type_id' as type TINYINT
        /// </value>
        [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte SyntheticNetworkTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the isDebugOnError column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'is_debug_on_error' as type BIT
        /// </value>
        [Column(Name = "is_debug_on_error", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public bool IsDebugOnError { get; set; }

        /// <summary>
        /// Gets/Sets the pricingModelId column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'pricing_model_id' as type TINYINT
        /// </value>
        [Column(Name = "pricing_model_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? PricingModelId { get; set; }

        /// <summary>
        /// Gets/Sets the countTestRuns column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_test_runs' as type INT
        /// </value>
        [Column(Name = "count_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountTestRuns { get; set; }

        /// <summary>
        /// Gets/Sets the countAlertsIssued column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_alerts_issued' as type INT
        /// </value>
        [Column(Name = "count_alerts_issued", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountAlertsIssued { get; set; }

        /// <summary>
        /// Gets/Sets the countAlertsEmailed column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_alerts_emailed' as type INT
        /// </value>
        [Column(Name = "count_alerts_emailed", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountAlertsEmailed { get; set; }

        /// <summary>
        /// Gets/Sets the countAlertsSms column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_alerts_sms' as type INT
        /// </value>
        [Column(Name = "count_alerts_sms", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountAlertsSms { get; set; }

        /// <summary>
        /// Gets/Sets the countBytesDownloaded column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_bytes_downloaded' as type BIGINT
        /// </value>
        [Column(Name = "count_bytes_downloaded", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? CountBytesDownloaded { get; set; }

        /// <summary>
        /// Gets/Sets the countTotalTimeUsedMsec column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_total_time_used_msec' as type BIGINT
        /// </value>
        [Column(Name = "count_total_time_used_msec", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? CountTotalTimeUsedMsec { get; set; }

        /// <summary>
        /// Gets/Sets the countReportingDataStorage column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_reporting_data_storage' as type BIGINT
        /// </value>
        [Column(Name = "count_reporting_data_storage", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? CountReportingDataStorage { get; set; }

        /// <summary>
        /// Gets/Sets the countObjects column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_objects' as type INT
        /// </value>
        [Column(Name = "count_objects", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountObjects { get; set; }

        /// <summary>
        /// Gets/Sets the countVerifyOnErrorIncidences column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_verify_on_error_incidences' as type INT
        /// </value>
        [Column(Name = "count_verify_on_error_incidences", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountVerifyOnErrorIncidences { get; set; }

        /// <summary>
        /// Gets/Sets the countCustomMetricsMeasured column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_custom_metrics_measured' as type INT
        /// </value>
        [Column(Name = "count_custom_metrics_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCustomMetricsMeasured { get; set; }

        /// <summary>
        /// Gets/Sets the countCustomDimensionsMeasured column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_custom_dimensions_measured' as type INT
        /// </value>
        [Column(Name = "count_custom_dimensions_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCustomDimensionsMeasured { get; set; }

        /// <summary>
        /// Gets/Sets the uniqueNodesRan column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'unique_nodes_ran' as type SMALLINT
        /// </value>
        [Column(Name = "unique_nodes_ran", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
        public short? UniqueNodesRan { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithCookieCollections column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_runs_with_cookie_collections' as type INT
        /// </value>
        [Column(Name = "count_runs_with_cookie_collections", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithCookieCollections { get; set; }

        /// <summary>
        /// Gets/Sets the countScreenCaptures column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_screen_captures' as type INT
        /// </value>
        [Column(Name = "count_screen_captures", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountScreenCaptures { get; set; }

        /// <summary>
        /// Gets/Sets the countFilmStripFrames column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_film_strip_frames' as type INT
        /// </value>
        [Column(Name = "count_film_strip_frames", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountFilmStripFrames { get; set; }

        /// <summary>
        /// Gets/Sets the countTestSteps column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_test_steps' as type INT
        /// </value>
        [Column(Name = "count_test_steps", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountTestSteps { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithHostCollection column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_runs_with_host_collection' as type INT
        /// </value>
        [Column(Name = "count_runs_with_host_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithHostCollection { get; set; }

        /// <summary>
        /// Gets/Sets the countCollectedHosts column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_collected_hosts' as type INT
        /// </value>
        [Column(Name = "count_collected_hosts", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCollectedHosts { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithZoneCollection column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_runs_with_zone_collection' as type INT
        /// </value>
        [Column(Name = "count_runs_with_zone_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithZoneCollection { get; set; }

        /// <summary>
        /// Gets/Sets the countCollectedZones column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_collected_zones' as type INT
        /// </value>
        [Column(Name = "count_collected_zones", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCollectedZones { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithFilmStrip column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_runs_with_film_strip' as type INT
        /// </value>
        [Column(Name = "count_runs_with_film_strip", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithFilmStrip { get; set; }

        /// <summary>
        /// Gets/Sets the countPlayTimeSec column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_play_time_sec' as type INT
        /// </value>
        [Column(Name = "count_play_time_sec", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountPlayTimeSec { get; set; }

        /// <summary>
        /// Gets/Sets the countExtendedTimeoutFactor column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_extended_timeout_factor' as type INT
        /// </value>
        [Column(Name = "count_extended_timeout_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountExtendedTimeoutFactor { get; set; }

        /// <summary>
        /// Gets/Sets the countExtendedDownloadFactor column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_extended_download_factor' as type INT
        /// </value>
        [Column(Name = "count_extended_download_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountExtendedDownloadFactor { get; set; }

        /// <summary>
        /// Gets/Sets the continuousFrequencyMsec column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'continuous_frequency_msec' as type SMALLINT
        /// </value>
        [Column(Name = "continuous_frequency_msec", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? ContinuousFrequencyMsec { get; set; }

        /// <summary>
        /// Gets/Sets the countMinutesRun column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'count_minutes_run' as type INT
        /// </value>
        [Column(Name = "count_minutes_run", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CountMinutesRun { get; set; }

        /// <summary>
        /// Gets/Sets the isInstantTest column for the report_test_billing_day table
        /// </summary>
        /// <value>
        /// 'is_instant_test' as type BIT
        /// </value>
        [Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public bool IsInstantTest { get; set; }
    }

    /// <summary>
    /// Maps one row of report_test_billing_hour: the billing usage totals for one test in one clock
    /// hour. The ReportInterval setter snaps any assigned time down to the start of its hour. This
    /// class shares the core columns of the daily billing table but has no alert counts and no
    /// count_reporting_data_storage. It adds data_cleanup_date, which is nullable, and change_date,
    /// which is not nullable. ChangeDate is a plain DateTime, so a row built in code and inserted
    /// without setting it carries DateTime.MinValue. As in the daily table, every column uses
    /// UpdateCheck.Never, so updates do no optimistic concurrency check.
    /// </summary>
    [Table(Name = "report_test_billing_hour")]
    public class ReportTestBillingHour
    {
        /// <summary>
        /// Gets/Sets the reportInterval column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'report_interval' as type DATETIME
        /// </value>
        [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ReportInterval
        {
            // Returns the stored field as it is. Values materialized from the database bypass the
            // setter through the Storage mapping and are not re-snapped here.
            get { return this._reportInterval; }
            // This truncates to the hour. Date gives midnight, and then the hour is added back, so
            // minutes, seconds and sub-second ticks are dropped. For example, 14:37:12.500 becomes
            // 14:00:00.000, and 00:59:59 becomes 00:00:00. The result is never later than the
            // input and never rounds up into the next hour. No time-zone or daylight-saving
            // adjustment is applied: the hour is taken from the value as given.
            set { this._reportInterval = value.Date.AddHours(value.Hour); }
        }

        /// <summary>
        /// Backing field named by Storage = "_reportInterval" in the column mapping. LINQ to SQL
        /// reads and writes it by name through reflection, so it must keep this exact name.
        /// </summary>
        private DateTime _reportInterval;

        /// <summary>
        /// Gets/Sets the objectTypeId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'object_type_id' as type TINYINT
        /// </value>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the objectId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'object_id' as type BIGINT
        /// </value>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Gets/Sets the divisionId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'division_id' as type INT
        /// </value>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? DivisionId { get; set; }

        /// <summary>
        /// Gets/Sets the testId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'test_id' as type BIGINT
        /// </value>
        [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long TestId { get; set; }

        /// <summary>
        /// Gets/Sets the monitorTypeId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'monitor_type_id' as type TINYINT
        /// </value>
        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte MonitorTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the syntheticNetworkTypeId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'synthetic_network_type_id' as type TINYINT
        /// </value>
        [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public byte SyntheticNetworkTypeId { get; set; }

        /// <summary>
        /// Gets/Sets the isDebugOnError column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'is_debug_on_error' as type BIT
        /// </value>
        [Column(Name = "is_debug_on_error", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public bool IsDebugOnError { get; set; }

        /// <summary>
        /// Gets/Sets the pricingModelId column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'pricing_model_id' as type TINYINT
        /// </value>
        [Column(Name = "pricing_model_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public byte? PricingModelId { get; set; }

        /// <summary>
        /// Gets/Sets the countTestRuns column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_test_runs' as type INT
        /// </value>
        [Column(Name = "count_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountTestRuns { get; set; }

        /// <summary>
        /// Gets/Sets the countBytesDownloaded column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_bytes_downloaded' as type BIGINT
        /// </value>
        [Column(Name = "count_bytes_downloaded", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? CountBytesDownloaded { get; set; }

        /// <summary>
        /// Gets/Sets the countTotalTimeUsedMsec column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_total_time_used_msec' as type BIGINT
        /// </value>
        [Column(Name = "count_total_time_used_msec", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public long? CountTotalTimeUsedMsec { get; set; }

        /// <summary>
        /// Gets/Sets the countObjects column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_objects' as type INT
        /// </value>
        [Column(Name = "count_objects", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountObjects { get; set; }

        /// <summary>
        /// Gets/Sets the countVerifyOnErrorIncidences column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_verify_on_error_incidences' as type INT
        /// </value>
        [Column(Name = "count_verify_on_error_incidences", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountVerifyOnErrorIncidences { get; set; }

        /// <summary>
        /// Gets/Sets the countCustomMetricsMeasured column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_custom_metrics_measured' as type INT
        /// </value>
        [Column(Name = "count_custom_metrics_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCustomMetricsMeasured { get; set; }

        /// <summary>
        /// Gets/Sets the countCustomDimensionsMeasured column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_custom_dimensions_measured' as type INT
        /// </value>
        [Column(Name = "count_custom_dimensions_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCustomDimensionsMeasured { get; set; }

        /// <summary>
        /// Gets/Sets the uniqueNodesRan column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'unique_nodes_ran' as type SMALLINT
        /// </value>
        [Column(Name = "unique_nodes_ran", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
        public short? UniqueNodesRan { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithCookieCollections column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_runs_with_cookie_collections' as type INT
        /// </value>
        [Column(Name = "count_runs_with_cookie_collections", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithCookieCollections { get; set; }

        /// <summary>
        /// Gets/Sets the countScreenCaptures column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_screen_captures' as type INT
        /// </value>
        [Column(Name = "count_screen_captures", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountScreenCaptures { get; set; }

        /// <summary>
        /// Gets/Sets the countFilmStripFrames column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_film_strip_frames' as type INT
        /// </value>
        [Column(Name = "count_film_strip_frames", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountFilmStripFrames { get; set; }

        /// <summary>
        /// Gets/Sets the countTestSteps column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_test_steps' as type INT
        /// </value>
        [Column(Name = "count_test_steps", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountTestSteps { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithHostCollection column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_runs_with_host_collection' as type INT
        /// </value>
        [Column(Name = "count_runs_with_host_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithHostCollection { get; set; }

        /// <summary>
        /// Gets/Sets the countCollectedHosts column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_collected_hosts' as type INT
        /// </value>
        [Column(Name = "count_collected_hosts", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCollectedHosts { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithZoneCollection column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_runs_with_zone_collection' as type INT
        /// </value>
        [Column(Name = "count_runs_with_zone_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithZoneCollection { get; set; }

        /// <summary>
        /// Gets/Sets the countCollectedZones column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_collected_zones' as type INT
        /// </value>
        [Column(Name = "count_collected_zones", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountCollectedZones { get; set; }

        /// <summary>
        /// Gets/Sets the countRunsWithFilmStrip column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_runs_with_film_strip' as type INT
        /// </value>
        [Column(Name = "count_runs_with_film_strip", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountRunsWithFilmStrip { get; set; }

        /// <summary>
        /// Gets/Sets the countPlayTimeSec column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_play_time_sec' as type INT
        /// </value>
        [Column(Name = "count_play_time_sec", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountPlayTimeSec { get; set; }

        /// <summary>
        /// Gets/Sets the countExtendedTimeoutFactor column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_extended_timeout_factor' as type INT
        /// </value>
        [Column(Name = "count_extended_timeout_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountExtendedTimeoutFactor { get; set; }

        /// <summary>
        /// Gets/Sets the countExtendedDownloadFactor column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_extended_download_factor' as type INT
        /// </value>
        [Column(Name = "count_extended_download_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CountExtendedDownloadFactor { get; set; }

        /// <summary>
        /// Gets/Sets the continuousFrequencyMsec column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'continuous_frequency_msec' as type SMALLINT
        /// </value>
        [Column(Name = "continuous_frequency_msec", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public short? ContinuousFrequencyMsec { get; set; }

        /// <summary>
        /// Gets/Sets the countMinutesRun column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'count_minutes_run' as type INT
        /// </value>
        [Column(Name = "count_minutes_run", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CountMinutesRun { get; set; }

        /// <summary>
        /// Gets/Sets the isInstantTest column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'is_instant_test' as type BIT
        /// </value>
        [Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public bool IsInstantTest { get; set; }

        /// <summary>
        /// Gets/Sets the dataCleanupDate column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'data_cleanup_date' as type DATETIME
        /// </value>
        [Column(Name = "data_cleanup_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public DateTime? DataCleanupDate { get; set; }

        /// <summary>
        /// Gets/Sets the changeDate column for the report_test_billing_hour table
        /// </summary>
        /// <value>
        /// 'change_date' as type DATETIME
        /// </value>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
    }
}
