/*
 * Maps five report tables to classes that LINQ to SQL fills from query results: a monthly endpoint
 * count per group, hourly and daily billing rollups per test, an hourly tally per location and
 * per-location division statistics. Each public property carries a Column attribute that gives the
 * column name, its SQL type and whether NULL is allowed, and LINQ to SQL matches result columns to
 * properties by those names. The three billing classes keep their report interval in a private
 * field named as Storage. Rows read from the database fill that field directly, while values set
 * in code pass through a setter that trims them to the hour or the day. Every column is marked
 * UpdateCheck.Never, and none is marked as a primary key.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using DbTypes = System.Data.DbType;
using System.Data;



namespace MivoRia.Hawk.Common.ReportDataObjects
{
   /// <summary>
   /// Holds one row per report interval and sonar group. Its interval setter trims only to the
   /// whole hour, not to the month, so a mid-month timestamp keeps its day and hour; a caller
   /// wanting one key per month must pass the month's first moment itself.
   /// </summary>
   [Table(Name = "report_endpoint_group_billing_month")]
   public class ReportEndpointGroupBillingMonth
   {
      /// <summary>
      /// Backing field named by Storage on the attribute below. LINQ to SQL writes query results
      /// straight into this field, so values read from the database skip the setter's trimming.
      /// </summary>
      private DateTime _reportInterval;
      [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ReportInterval
      {
         get { return _reportInterval; }
         set
         {
            // Date drops the time of day and AddHours puts back only the hour, so minutes, seconds
            // and fractions are cut: 14:37:12.5 becomes 14:00:00 on the same day. Both calls keep
            // the DateTime Kind of the input.
            _reportInterval = value.Date.AddHours(value.Hour);
         }
      }
      [Column(Name = "sonar_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int32 SonarGroupId { get; set; }
      /// <summary>
      /// The only nullable column in this class. CanBeNull true pairs with Int32?, so a NULL
      /// contract reads back as null, which the other, non-nullable Int32 properties could not
      /// hold.
      /// </summary>
      [Column(Name = "contract_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? ContractId { get; set; }
      [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int32 DivisionId { get; set; }
      [Column(Name = "count_unique_endpoints", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int32 CountUniqueEndpoints { get; set; }
      /// <summary>
      /// Plain auto-property with no trimming, so it keeps full time precision, unlike
      /// ReportInterval.
      /// </summary>
      [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ChangeDate { get; set; }
   }

   /// <summary>
   /// Hourly billing rollup per test. Many count columns below leave CanBeNull unset;
   /// ColumnAttribute defaults it to true, which matches their nullable CLR types.
   /// </summary>
   [Table(Name = "report_test_billing_hour")]
   public class ReportTestBillingHour
   {
      /// <summary>
      /// Same Storage pattern as the monthly class: database reads fill this field without
      /// trimming, and only assignments in code are trimmed.
      /// </summary>
      private DateTime _reportInterval;
      [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ReportInterval
      {
         get { return _reportInterval; }
         set
         {
            // Trims to the start of the hour, so 09:00:01 and 09:59:59 both become 09:00:00, and
            // every timestamp within one hour maps to one interval key.
            _reportInterval = value.Date.AddHours(value.Hour);
         }
      }
      /// <summary>
      /// Object type, object id and division are all nullable here, so code reading a row must
      /// handle null in each of them.
      /// </summary>
      [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Byte? ObjectTypeId { get; set; }
      /// <summary>
      /// CanBeNull is left at its default of true, agreeing with Int64?.
      /// </summary>
      [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? ObjectId { get; set; }
      [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? DivisionId { get; set; }
      [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int64 TestId { get; set; }
      [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Byte MonitorTypeId { get; set; }
      [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Byte SyntheticNetworkTypeId { get; set; }
      /// <summary>
      /// BIT columns map to Boolean and are declared non-null, so each row must carry a value for
      /// them.
      /// </summary>
      [Column(Name = "is_debug_on_error", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Boolean IsDebugOnError { get; set; }
      [Column(Name = "pricing_model_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Byte? PricingModelId { get; set; }
      /// <summary>
      /// From here most counts are nullable. Null means the column held NULL, not zero, so code
      /// that adds them up must pick a treatment for null, for example ?? 0.
      /// </summary>
      [Column(Name = "count_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountTestRuns { get; set; }
      [Column(Name = "count_bytes_downloaded", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? CountBytesDownloaded { get; set; }
      [Column(Name = "count_total_time_used_msec", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? CountTotalTimeUsedMsec { get; set; }
      [Column(Name = "count_objects", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountObjects { get; set; }
      [Column(Name = "count_verify_on_error_incidences", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountVerifyOnErrorIncidences { get; set; }
      [Column(Name = "count_custom_metrics_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCustomMetricsMeasured { get; set; }
      [Column(Name = "count_custom_dimensions_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCustomDimensionsMeasured { get; set; }
      /// <summary>
      /// SMALLINT maps to Int16?, so this count holds at most 32767.
      /// </summary>
      [Column(Name = "unique_nodes_ran", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
      public Int16? UniqueNodesRan { get; set; }
      [Column(Name = "count_runs_with_cookie_collections", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithCookieCollections { get; set; }
      [Column(Name = "count_screen_captures", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountScreenCaptures { get; set; }
      [Column(Name = "count_film_strip_frames", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountFilmStripFrames { get; set; }
      [Column(Name = "count_test_steps", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountTestSteps { get; set; }
      [Column(Name = "count_runs_with_host_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithHostCollection { get; set; }
      [Column(Name = "count_collected_hosts", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCollectedHosts { get; set; }
      [Column(Name = "count_runs_with_zone_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithZoneCollection { get; set; }
      [Column(Name = "count_collected_zones", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCollectedZones { get; set; }
      [Column(Name = "count_runs_with_film_strip", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithFilmStrip { get; set; }
      [Column(Name = "count_play_time_sec", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountPlayTimeSec { get; set; }
      [Column(Name = "count_extended_timeout_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountExtendedTimeoutFactor { get; set; }
      [Column(Name = "count_extended_download_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountExtendedDownloadFactor { get; set; }
      /// <summary>
      /// SMALLINT in milliseconds, so the Int16 caps the frequency at 32767 ms, just under 33
      /// seconds.
      /// </summary>
      [Column(Name = "continuous_frequency_msec", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? ContinuousFrequencyMsec { get; set; }
      [Column(Name = "count_minutes_run", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? CountMinutesRun { get; set; }
      [Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Boolean IsInstantTest { get; set; }
      /// <summary>
      /// Present only in the hourly table; the daily class has neither a cleanup date nor a change
      /// date.
      /// </summary>
      [Column(Name = "data_cleanup_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public DateTime? DataCleanupDate { get; set; }
      /// <summary>
      /// Not trimmed like ReportInterval; it stores the time exactly as assigned.
      /// </summary>
      [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ChangeDate { get; set; }

   }

   /// <summary>
   /// Daily billing rollup per test with the same identifying columns as the hourly class. It adds
   /// alert counts and reporting data storage and drops the cleanup and change dates.
   /// </summary>
   [Table(Name = "report_test_billing_day")]
   public class ReportTestBillingDay
   {
      private DateTime _reportInterval;
      [Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ReportInterval
      {
         get { return _reportInterval; }
         set
         {
            // Keeps only the calendar date, so 00:00 and 23:59 of one day both become midnight of
            // that day, giving one key per day. Rows read from the database bypass this through
            // Storage.
            _reportInterval = value.Date;
         }
      }
      [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Byte? ObjectTypeId { get; set; }
      [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? ObjectId { get; set; }
      [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? DivisionId { get; set; }
      [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int64 TestId { get; set; }
      [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Byte MonitorTypeId { get; set; }
      [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Byte SyntheticNetworkTypeId { get; set; }
      [Column(Name = "is_debug_on_error", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Boolean IsDebugOnError { get; set; }
      [Column(Name = "pricing_model_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Byte? PricingModelId { get; set; }
      [Column(Name = "count_test_runs", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountTestRuns { get; set; }
      /// <summary>
      /// These three alert counts exist only in the daily class. The hourly class has no matching
      /// properties, so daily values for them cannot be built by summing hourly rows of that class.
      /// </summary>
      [Column(Name = "count_alerts_issued", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountAlertsIssued { get; set; }
      [Column(Name = "count_alerts_emailed", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountAlertsEmailed { get; set; }
      [Column(Name = "count_alerts_sms", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountAlertsSms { get; set; }
      [Column(Name = "count_bytes_downloaded", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? CountBytesDownloaded { get; set; }
      [Column(Name = "count_total_time_used_msec", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? CountTotalTimeUsedMsec { get; set; }
      /// <summary>
      /// BIGINT, like bytes downloaded and time used, so Int64 holds values past the 2.1 billion
      /// limit of INT.
      /// </summary>
      [Column(Name = "count_reporting_data_storage", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
      public Int64? CountReportingDataStorage { get; set; }
      [Column(Name = "count_objects", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountObjects { get; set; }
      [Column(Name = "count_verify_on_error_incidences", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountVerifyOnErrorIncidences { get; set; }
      [Column(Name = "count_custom_metrics_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCustomMetricsMeasured { get; set; }
      [Column(Name = "count_custom_dimensions_measured", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCustomDimensionsMeasured { get; set; }
      [Column(Name = "unique_nodes_ran", DbType = "SMALLINT", UpdateCheck = UpdateCheck.Never)]
      public Int16? UniqueNodesRan { get; set; }
      [Column(Name = "count_runs_with_cookie_collections", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithCookieCollections { get; set; }
      [Column(Name = "count_screen_captures", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountScreenCaptures { get; set; }
      [Column(Name = "count_film_strip_frames", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountFilmStripFrames { get; set; }
      [Column(Name = "count_test_steps", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountTestSteps { get; set; }
      [Column(Name = "count_runs_with_host_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithHostCollection { get; set; }
      [Column(Name = "count_collected_hosts", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCollectedHosts { get; set; }
      [Column(Name = "count_runs_with_zone_collection", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithZoneCollection { get; set; }
      [Column(Name = "count_collected_zones", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountCollectedZones { get; set; }
      [Column(Name = "count_runs_with_film_strip", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountRunsWithFilmStrip { get; set; }
      [Column(Name = "count_play_time_sec", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountPlayTimeSec { get; set; }
      [Column(Name = "count_extended_timeout_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountExtendedTimeoutFactor { get; set; }
      [Column(Name = "count_extended_download_factor", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
      public Int32? CountExtendedDownloadFactor { get; set; }
      [Column(Name = "continuous_frequency_msec", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? ContinuousFrequencyMsec { get; set; }
      [Column(Name = "count_minutes_run", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? CountMinutesRun { get; set; }
      [Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Boolean IsInstantTest { get; set; }
   }

   /// <summary>
   /// Hourly tally per test and location, counting runs and failures by category. Unlike the
   /// billing classes, its ReportInterval is a plain auto-property, so any time assigned is stored
   /// unchanged, minutes included, and callers must align it to the hour themselves.
   /// </summary>
   [Table(Name = "report_test_synthetic_location_monitor_hour")]
   public class ReportTestSyntheticLocationMonitorHour
   {
      [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public DateTime ReportInterval { get; set; }
      [Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int64 TestId { get; set; }
      [Column(Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Int16 SyntheticLocationId { get; set; }
      [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
      public Byte MonitorTypeId { get; set; }
      /// <summary>
      /// Every count in this class is SMALLINT mapped to Int16?, so each is capped at 32767 per row
      /// and may be null.
      /// </summary>
      [Column(Name = "count_tests", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountTests { get; set; }
      [Column(Name = "count_tests_expected", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountTestsExpected { get; set; }
      [Column(Name = "count_tests_ssl", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountTestsSsl { get; set; }
      [Column(Name = "count_failures_dns", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresDns { get; set; }
      [Column(Name = "count_failures_connection", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresConnection { get; set; }
      [Column(Name = "count_failures_ssl", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresSsl { get; set; }
      [Column(Name = "count_failures_wait", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresWait { get; set; }
      [Column(Name = "count_failures_response", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresResponse { get; set; }
      [Column(Name = "count_failures_system_limit", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresSystemLimit { get; set; }
      [Column(Name = "count_failures_other", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresOther { get; set; }
      [Column(Name = "count_failures_timeout", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int16? CountFailuresTimeout { get; set; }
      /// <summary>
      /// The only INT column among the measures here, with room up to about 2.1 billion
      /// milliseconds, while the SMALLINT counts stop at 32767.
      /// </summary>
      [Column(Name = "total_time_msec", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
      public Int32? TotalTimeMSec { get; set; }
   }
   
   /// <summary>
   /// Statistics per report date, location, division and monitor type. Its counts are INT and
   /// non-nullable, unlike the nullable SMALLINT counts of the hourly class above, so a NULL in any
   /// of them cannot be held by its Int32 property.
   /// </summary>
   [Table( Name = "report_synthetic_location_division_stats")]
   public class ReportSyntheticLocationDivisionStats {
      /// <summary>
      /// Plain DateTime with no trimming, so the time of day stays as assigned even though the
      /// column is a report date.
      /// </summary>
      [Column( Name = "report_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public DateTime ReportDate { get; set; }
      [Column( Name = "synthetic_location_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int16 SyntheticLocationId { get; set; }
      [Column( Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 DivisionId { get; set; }
      [Column( Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Byte MonitorTypeId { get; set; }
      [Column( Name = "count_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountTests { get; set; }
      [Column( Name = "count_tests_ssl", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountTestsSsl { get; set; }
      [Column( Name = "count_failures_dns", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresDns { get; set; }
      [Column( Name = "count_failures_connection", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresConnection { get; set; }
      [Column( Name = "count_failures_ssl", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresSsl { get; set; }
      [Column( Name = "count_failures_wait", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresWait { get; set; }
      [Column( Name = "count_failures_response", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresResponse { get; set; }
      [Column( Name = "count_failures_system_limit", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresSystemLimit { get; set; }
      [Column( Name = "count_failures_other", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
      public Int32 CountFailuresOther { get; set; }
      /// <summary>
      /// The only nullable count in this class. CanBeNull true and Int32? let a NULL read back as
      /// null, while every other count here must be non-null.
      /// </summary>
      [Column( Name = "count_failures_timeout", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never )]
      public Int32? CountFailuresTimeout { get; set; }
   }
}
