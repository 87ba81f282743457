/*
 * Describes one row of report_test_billing_day, a keyless EF Core entity that holds per-day usage
 * counters for a test: runs, alerts by channel, bytes, time used, storage, captured objects and
 * collection counts. The ReportInterval setter cuts assigned values to midnight, so each row names
 * a whole day. Unlike the hourly entity, it carries alert channel counts and reporting data
 * storage, and it lacks the cleanup and change dates.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_test_billing_day")]
    [Keyless]
    public class ReportTestBillingDay
    {
        private DateTime _reportInterval;
        [Column("report_interval")]
        public DateTime ReportInterval {
            get => _reportInterval;
            // value.Date keeps the day and Kind and zeroes the time: 23:59:59.999 becomes 00:00:00
            // of that same day. With EF Core's default field access, values materialized from the
            // database are written to _reportInterval and skip this truncation.
            set => _reportInterval = value.Date;
        }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("division_id")]
        public int? DivisionId { get; set; }

        /// <summary>
        /// Non-nullable identifiers and flags default to 0 or false when unset, while the nullable
        /// counters stay null.
        /// </summary>
        [Column("test_id")]
        public long TestId { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("synthetic_network_type_id")]
        public byte SyntheticNetworkTypeId { get; set; }

        [Column("is_debug_on_error")]
        public bool IsDebugOnError { get; set; }

        [Column("pricing_model_id")]
        public byte? PricingModelId { get; set; }

        [Column("count_test_runs")]
        public int? CountTestRuns { get; set; }

        [Column("count_alerts_issued")]
        public int? CountAlertsIssued { get; set; }

        [Column("count_alerts_emailed")]
        public int? CountAlertsEmailed { get; set; }

        [Column("count_alerts_sms")]
        public int? CountAlertsSms { get; set; }

        /// <summary>
        /// The property name differs from the column (Alert versus Alerts, Calls versus call). The
        /// Column attribute is what binds them, so raw queries must use count_alerts_voice_call.
        /// </summary>
        [Column("count_alerts_voice_call")]
        public int? CountAlertVoiceCalls { get; set; }

        [Column("count_bytes_downloaded")]
        public long? CountBytesDownloaded { get; set; }

        [Column("count_total_time_used_msec")]
        public long? CountTotalTimeUsedMsec { get; set; }

        /// <summary>
        /// Among these billing entities, only the daily one has this column.
        /// </summary>
        [Column("count_reporting_data_storage")]
        public long? CountReportingDataStorage { get; set; }

        [Column("count_objects")]
        public int? CountObjects { get; set; }

        [Column("count_verify_on_error_incidences")]
        public int? CountVerifyOnErrorIncidences { get; set; }

        [Column("count_custom_metrics_measured")]
        public int? CountCustomMetricsMeasured { get; set; }

        [Column("count_custom_dimensions_measured")]
        public int? CountCustomDimensionsMeasured { get; set; }

        /// <summary>
        /// short? caps the node count at 32767.
        /// </summary>
        [Column("unique_nodes_ran")]
        public short? UniqueNodesRan { get; set; }

        [Column("count_runs_with_cookie_collections")]
        public int? CountRunsWithCookieCollections { get; set; }

        [Column("count_screen_captures")]
        public int? CountScreenCaptures { get; set; }

        [Column("count_film_strip_frames")]
        public int? CountFilmStripFrames { get; set; }

        [Column("count_test_steps")]
        public int? CountTestSteps { get; set; }

        [Column("count_runs_with_host_collection")]
        public int? CountRunsWithHostCollection { get; set; }

        [Column("count_collected_hosts")]
        public int? CountCollectedHosts { get; set; }

        [Column("count_runs_with_zone_collection")]
        public int? CountRunsWithZoneCollection { get; set; }

        [Column("count_collected_zones")]
        public int? CountCollectedZones { get; set; }

        [Column("count_runs_with_film_strip")]
        public int? CountRunsWithFilmStrip { get; set; }

        [Column("count_play_time_sec")]
        public int? CountPlayTimeSec { get; set; }

        [Column("count_extended_timeout_factor")]
        public int? CountExtendedTimeoutFactor { get; set; }

        [Column("count_extended_download_factor")]
        public int? CountExtendedDownloadFactor { get; set; }

        /// <summary>
        /// Held as short? in milliseconds, so the most it can hold is 32767 ms, just under 33
        /// seconds.
        /// </summary>
        [Column("continuous_frequency_msec")]
        public short? ContinuousFrequencyMsec { get; set; }

        [Column("count_minutes_run")]
        public int? CountMinutesRun { get; set; }

        [Column("is_instant_test")]
        public bool IsInstantTest { get; set; }

        /// <summary>
        /// Nullable here, while the hourly entity declares the same column as a non-nullable bool.
        /// </summary>
        [Column("is_additional_monitor")]
        public bool? IsAdditionalMonitor { get; set; }

    }
}
