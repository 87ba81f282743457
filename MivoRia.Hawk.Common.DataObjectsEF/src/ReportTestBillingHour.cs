/*
 * Describes one row of report_test_billing_hour, a keyless EF Core entity with per-hour usage
 * counters for a test. It is close to the daily billing entity but has no alert channel counts or
 * reporting storage. The ReportInterval setter cuts assigned values to the start of their hour. It
 * adds a nullable data cleanup date and a required change date.
 */
using System;
using Microsoft.EntityFrameworkCore;
using MivoRia.Common.Core.Database;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_test_billing_hour")]
    [Keyless]
    public class ReportTestBillingHour
    {
        private DateTime _reportInterval;
        [Column("report_interval")]
        public DateTime ReportInterval{ 
            get => _reportInterval;
            // Drops minutes and below: 14:59:59.999 becomes 14:00:00, while 14:00:00 is unchanged.
            // Under EF Core's default field access, loaded rows fill _reportInterval directly
            // without this rounding.
            set => _reportInterval = value.Date.AddHours(value.Hour);
        }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("division_id")]
        public int? DivisionId { get; set; }

        /// <summary>
        /// TestId and the other non-nullable ids and flags default to 0 or false when unset; the
        /// counters are nullable and stay null unless assigned.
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

        [Column("count_bytes_downloaded")]
        public long? CountBytesDownloaded { get; set; }

        [Column("count_total_time_used_msec")]
        public long? CountTotalTimeUsedMsec { get; set; }

        [Column("count_objects")]
        public int? CountObjects { get; set; }

        [Column("count_verify_on_error_incidences")]
        public int? CountVerifyOnErrorIncidences { get; set; }

        [Column("count_custom_metrics_measured")]
        public int? CountCustomMetricsMeasured { get; set; }

        [Column("count_custom_dimensions_measured")]
        public int? CountCustomDimensionsMeasured { get; set; }

        /// <summary>
        /// short? node count, at most 32767.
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
        /// Held as short? in milliseconds, so the frequency is capped at 32767 ms.
        /// </summary>
        [Column("continuous_frequency_msec")]
        public short? ContinuousFrequencyMsec { get; set; }

        [Column("count_minutes_run")]
        public int? CountMinutesRun { get; set; }

        [Column("is_instant_test")]
        public bool IsInstantTest { get; set; }

        /// <summary>
        /// Nullable, so rows with no cleanup yet carry NULL.
        /// </summary>
        [Column("data_cleanup_date")]
        public DateTime? DataCleanupDate { get; set; }

        /// <summary>
        /// Non-nullable, so if never assigned it is written as DateTime.MinValue; unlike
        /// ReportInterval, it is not rounded.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Non-nullable bool here, unlike the daily entity's bool?, so EF Core fails to materialize
        /// a row whose column holds NULL.
        /// </summary>
        [Column("is_additional_monitor")]
        public bool IsAdditionalMonitor { get; set; }

    }
}
