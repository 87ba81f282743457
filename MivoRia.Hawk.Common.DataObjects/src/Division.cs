/*
 * Maps one row of the division table to an object for LINQ to SQL. The row carries a division's
 * owner, partition assignments, locale, report-length limits, real-user sampling limits, alert
 * posting settings, several bit-flag settings and audit dates. The class declares no associations,
 * so related rows are reached only through the plain id columns it stores. The constructor seeds
 * the report-day and real-user record limits for new objects; when a row is loaded, the mapped
 * column values replace them. Most columns join the optimistic concurrency check only when
 * changed, while IsDefaultForObject and the audit columns never take part.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "division")]
    public class Division : IDataObject, IChangeAndCreateDate, IStatusType
    {
        /// <summary>
        /// Widens the INT key to long, so a division with Id 42 reports a ChangeLogId of 42L.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// The database generates the key and it is read back on insert, so Id stays 0 on a new
        /// object until it is submitted.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }
        [Column(Name = "partition_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int PartitionId { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        /// <summary>
        /// DefaultValue is component metadata only and does not assign the property; a new object
        /// still starts at 0 because a byte field starts at 0.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// TINYINT ids map to byte, so the time zone and language ids each range from 0 to 255.
        /// </summary>
        [Column(Name = "timezone_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TimeZoneId { get; set; }
        [Column(Name = "language_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte LanguageId { get; set; }
        [Column(Name = "is_start_of_week_monday", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public bool IsStartOfWeekMonday { get; set; }
        /// <summary>
        /// SMALLINT maps to short, so each day limit tops out at 32767; only the 5-minute limit is
        /// required, and the other three may be null.
        /// </summary>
        [Column(Name = "max_test_report_days_5min", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short MaxTestReportDays5Min { get; set; }
        [Column(Name = "max_test_report_days_1hour", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxTestReportDays1Hour { get; set; }
        [Column(Name = "max_test_report_days_1day", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxTestReportDays1Day { get; set; }
        [Column(Name = "max_custom_report_days_test", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxCustomReportDaysTest { get; set; }
        [Column(Name = "max_custom_report_days_test_host", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxCustomReportDaysTestHost { get; set; }
        [Column(Name = "division_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DivisionBitFlags { get; set; }

        /// <summary>
        /// UpdateCheck.Never leaves this column out of the concurrency check, so a change made to
        /// it elsewhere does not make an update of this object fail.
        /// </summary>
        [Column(Name = "is_default_for_object", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [DefaultValue(false)]
        public bool IsDefaultForObject { get; set; }

        [Column(Name = "real_user_enabled", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public bool IsRealUserEnabled { get; set; }
        [Column(Name = "real_user_sample_rate", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public int? RealUserSampleRate { get; set; }
        [Column(Name = "max_real_user_records_5min", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public int? MaxRealUserRecords5Min { get; set; }
        [Column(Name = "max_real_user_records_1hour", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public int? MaxRealUserRecords1Hour { get; set; }
        [Column(Name = "max_real_user_records_1day", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        [DefaultValue(false)]
        public int? MaxRealUserRecords1Day { get; set; }

        [Column(Name = "test_type_display_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DisplayTestTypeBitFlags { get; set; }
        [Column(Name = "test_type_search_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DisplayTestTypeSearchBitFlags { get; set; }

        /// <summary>
        /// Three required BIGINT columns give 64 bits of settings flags each, while the search
        /// flags column after them may be null.
        /// </summary>
        [Column(Name = "settings_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SettingsBitFlags { get; set; }

        [Column(Name = "settings_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SettingsBitFlags2 { get; set; }

        [Column(Name = "settings_bit_flags_3", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SettingsBitFlags3 { get; set; }
        [Column(Name = "settings_search_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? SettingsSearchBitFlags { get; set; }

        /// <summary>
        /// VARCHAR(1024) stores up to 1024 non-Unicode characters, unlike the NVARCHAR name column.
        /// </summary>
        [Column(Name = "api_post_url_alerts", DbType = "VARCHAR(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ApiPostUrlAlerts { get; set; }
        [Column(Name = "api_post_url_alerts_format_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ApiPostUrlAlertsFormatTypeId { get; set; }

        [Column(Name = "api_post_url_alerts_alert_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApiPostUrlAlertsAlertGroupId { get; set; }

        [Column(Name = "api_push_template_alerts_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApiPushTemplateAlertsId { get; set; }

        /// <summary>
        /// These five nullable columns sit beside the required PartitionId and can all be null at
        /// the same time.
        /// </summary>
        [Column(Name = "new_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NewPartitionId { get; set; }
        [Column(Name = "new_partition_state_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? NewPartitionStateId { get; set; }
        [Column(Name = "new_partition_state_checkpoint", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? NewPartitionStateCheckpoint { get; set; }
        [Column(Name = "old_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? OldPartitionId { get; set; }
        [Column(Name = "new_partition_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? NewPartitionTypeId { get; set; }

        /// <summary>
        /// The real-user and APM partition ids each come as a nullable current and old pair.
        /// </summary>
        [Column(Name = "real_user_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RealUserPartitionId { get; set; }
        [Column(Name = "real_user_old_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RealUserOldPartitionId { get; set; }

        [Column(Name = "last_overview_email_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? LastOverviewEmailDate { get; set; }
        [Column(Name = "account_activity_last_email_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? AccountActivityLastEmailDate { get; set; }
        [Column(Name = "data_cleanup_checkpoint", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? DataCleanupCheckpoint { get; set; }

        /// <summary>
        /// ChangeDate is required but not generated, so it must be set before insert; a new object
        /// left at DateTime's default of year 1 falls below the DATETIME minimum of 1753, and the
        /// insert fails.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Generated by the database and read back after insert, so a value set on a new object is
        /// not the one stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        [Column(Name = "apm_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApmPartitionId { get; set; }
        [Column(Name = "apm_old_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApmOldPartitionId { get; set; }

        /// <summary>
        /// NUMERIC(5,2) keeps two decimals and holds at most 999.99; the value is carried here as a
        /// double.
        /// </summary>
        [Column(Name = "allocated_pts_pct", DbType = "NUMERIC(5,2)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public double DailyAllocatedPointsPct { get; set; }

        [Column(Name = "point_allocation_notification_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PointAllocationNotificationGroupId { get; set; }

        [Column(Name = "account_usage_warning_last_email_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? AccountUsageWarningLastEmailDate { get; set; }

        /// <summary>
        /// REAL is single precision and maps to float; unlike the nullable integer
        /// RealUserSampleRate, this rate is required.
        /// </summary>
        [Column(Name = "rum_sample_rate", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float RumSampleRate { get; set; }

        [Column(Name = "internet_weather_alert_group_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? InternetWeatherAlertGroupId { get; set; }

        /// <summary>
        /// Seeds limits for new objects: MaxTestReportDays5Min 100, MaxTestReportDays1Hour 120,
        /// MaxTestReportDays1Day 1100, MaxCustomReportDaysTest 40, and real-user record limits of
        /// 250, 500 and 2000. MaxCustomReportDaysTestHost stays null, and loaded rows overwrite all
        /// of these with their stored values.
        /// </summary>
        public Division()
        {
            MaxTestReportDays5Min = 100;
            MaxTestReportDays1Hour = 120;
            MaxTestReportDays1Day = 1100;
            MaxCustomReportDaysTest = 40;

            MaxRealUserRecords5Min = 250;
            MaxRealUserRecords1Hour = 500;
            MaxRealUserRecords1Day = 2000;
        }
    }
}
