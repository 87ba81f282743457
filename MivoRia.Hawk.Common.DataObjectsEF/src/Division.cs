/*
 * Maps a division row, the widest entity here. It holds partition assignments, report-length
 * limits, real-user and sampling settings, several flag sets, alert and notification group ids,
 * and checkpoint dates. Some limits start with property initializers, and the allocated-points
 * percentage is stored as decimal but exposed as double through a mapped wrapper. ChangeLogId
 * widens the int key to long.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("division")]
    public class Division : IDataObject, IChangeAndCreateDate
    {

        /// <summary>
        /// Computed from Id with no setter, so it is not a mapped column. It reads 0 until the
        /// database assigns the identity key.
        /// </summary>
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        /// <summary>
        /// PartitionId is required, while the new, old and type-specific partition ids further down
        /// are all nullable. A division can therefore carry one partition with no others set.
        /// </summary>
        [Column("partition_id")]
        public int PartitionId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue only describes the value and assigns nothing. A new instance reads 0
        /// because that is the byte default.
        /// </summary>
        [Column("status_type_id")]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("timezone_id")]
        public byte TimeZoneId { get; set; }

        [Column("language_id")]
        public byte LanguageId { get; set; }

        /// <summary>
        /// The bool defaults to false in C# whatever this attribute says. An entity that is never
        /// set therefore inserts false explicitly.
        /// </summary>
        [Column("is_start_of_week_monday")]
        [DefaultValue(false)]
        public bool IsStartOfWeekMonday { get; set; }

        /// <summary>
        /// Initializers run only when an instance is constructed, so a new Division carries these
        /// starting values. When Entity Framework loads a row, it overwrites them with the stored
        /// values.
        /// </summary>
        [Column("max_test_report_days_5min")]
        public short MaxTestReportDays5Min { get; set; } = 100;

        /// <summary>
        /// Because this property is nullable, loading a row whose column is null replaces 120 with
        /// null. Code reading it must therefore handle null even though new objects start with a
        /// value.
        /// </summary>
        [Column("max_test_report_days_1hour")]
        public short? MaxTestReportDays1Hour { get; set; } = 120;

        [Column("max_test_report_days_1day")]
        public short? MaxTestReportDays1Day { get; set; } = 1100;

        [Column("max_custom_report_days_test")]
        public short? MaxCustomReportDaysTest { get; set; } = 40;

        /// <summary>
        /// Unlike its neighbours, this limit has no initializer, so new instances start with null.
        /// </summary>
        [Column("max_custom_report_days_test_host")]
        public short? MaxCustomReportDaysTestHost { get; set; }

        [Column("division_bit_flags")]
        public int? DivisionBitFlags { get; set; }

        [Column("is_default_for_object")]
        [DefaultValue(false)]
        public bool IsDefaultForObject { get; set; }

        [Column("real_user_enabled")]
        [DefaultValue(false)]
        public bool IsRealUserEnabled { get; set; }

        [Column("real_user_sample_rate")]
        [DefaultValue(false)]
        public int? RealUserSampleRate { get; set; }

        /// <summary>
        /// The real-user record limits start at 250, 500 and 2000 on new instances. They are
        /// nullable like the day limits above, so stored nulls replace those values on load.
        /// </summary>
        [Column("max_real_user_records_5min")]
        [DefaultValue(false)]
        public int? MaxRealUserRecords5Min { get; set; } = 250;

        [Column("max_real_user_records_1hour")]
        [DefaultValue(false)]
        public int? MaxRealUserRecords1Hour { get; set; } = 500;

        [Column("max_real_user_records_1day")]
        [DefaultValue(false)]
        public int? MaxRealUserRecords1Day { get; set; } = 2000;

        [Column("test_type_display_flags")]
        public int DisplayTestTypeBitFlags { get; set; }

        [Column("test_type_search_flags")]
        public int? DisplayTestTypeSearchBitFlags { get; set; }

        /// <summary>
        /// The three settings flag sets are non-nullable longs, so unset sets are written as 0. The
        /// separate search flag set is nullable.
        /// </summary>
        [Column("settings_bit_flags")]
        public long SettingsBitFlags { get; set; }

        [Column("settings_bit_flags_2")]
        public long SettingsBitFlags2 { get; set; }

        [Column("settings_bit_flags_3")]
        public long SettingsBitFlags3 { get; set; }

        [Column("settings_search_bit_flags")]
        public long? SettingsSearchBitFlags { get; set; }

        [Column("api_post_url_alerts")]
        public string ApiPostUrlAlerts { get; set; }

        [Column("api_post_url_alerts_format_type_id")]
        public byte? ApiPostUrlAlertsFormatTypeId { get; set; }

        [Column("api_post_url_alerts_alert_group_id")]
        public int? ApiPostUrlAlertsAlertGroupId { get; set; }

        [Column("api_push_template_alerts_id")]
        public int? ApiPushTemplateAlertsId { get; set; }

        [Column("new_partition_id")]
        public int? NewPartitionId { get; set; }

        [Column("new_partition_state_id")]
        public byte? NewPartitionStateId { get; set; }

        /// <summary>
        /// This checkpoint is nullable, so null means no checkpoint has been written. It is a
        /// separate state from any DateTime value.
        /// </summary>
        [Column("new_partition_state_checkpoint")]
        public DateTime? NewPartitionStateCheckpoint { get; set; }

        [Column("old_partition_id")]
        public int? OldPartitionId { get; set; }

        [Column("new_partition_type_id")]
        public byte? NewPartitionTypeId { get; set; }

        [Column("real_user_partition_id")]
        public int? RealUserPartitionId { get; set; }

        [Column("real_user_old_partition_id")]
        public int? RealUserOldPartitionId { get; set; }

        [Column("last_overview_email_date")]
        public DateTime? LastOverviewEmailDate { get; set; }

        [Column("account_activity_last_email_date")]
        public DateTime? AccountActivityLastEmailDate { get; set; }

        [Column("data_cleanup_checkpoint")]
        public DateTime? DataCleanupCheckpoint { get; set; }

        [Column("apm_partition_id")]
        public int? ApmPartitionId { get; set; }

        [Column("apm_old_partition_id")]
        public int? ApmOldPartitionId { get; set; }

        /// <summary>
        /// Entity Framework reads and writes the decimal column through this property, while C#
        /// code works with the double in DailyAllocatedPointsPct. No separate field is kept, so
        /// both properties always reflect the same value.
        /// </summary>
        [Column("allocated_pts_pct")]
        public decimal DailyAllocatedPointsPctDecimal
        {
            // If the double holds NaN, infinity or a value beyond decimal range, this cast throws
            // OverflowException at save time. Ordinary percentages such as 12.5 convert directly.
            get => (decimal)DailyAllocatedPointsPct;
            // A loaded decimal such as 12.5m becomes 12.5. Decimal values with more precision than
            // a double holds are rounded on the way in.
            set => DailyAllocatedPointsPct = (double)value;
        }

        /// <summary>
        /// Not mapped, so assigning only this property is how callers change the stored percentage
        /// through the wrapper above.
        /// </summary>
        [NotMapped]
        public double DailyAllocatedPointsPct { get; set; }

        [Column("point_allocation_notification_group_id")]
        public int? PointAllocationNotificationGroupId { get; set; }

        [Column("point_allocation_alert_group_id")]
        public int? PointAllocationAlertGroupId { get; set; }

        [Column("account_usage_warning_last_email_date")]
        public DateTime? AccountUsageWarningLastEmailDate { get; set; }

        /// <summary>
        /// RumSampleRate is a non-nullable float and a separate column from the nullable int
        /// RealUserSampleRate. Each is read and written independently.
        /// </summary>
        [Column("rum_sample_rate")]
        public float RumSampleRate { get; set; }

        [Column("internet_weather_alert_group_id")]
        public int? InternetWeatherAlertGroupId { get; set; }

        /// <summary>
        /// Any code that reads or writes this property gets a compiler warning, but the column is
        /// still mapped and saved.
        /// </summary>
        [Column("tracing_alert_group_id")]
        [Obsolete("Deprecate after the Lynx 2024 release.")]
        public int? TracingAlertGroupId { get; set; }
        
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
