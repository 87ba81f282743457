/*
 * Maps two LINQ to SQL entity classes onto tables: an alert group item, with its settings columns
 * and references to its group, type, subtype, schedule and instructions, and a notification row
 * that links one item to one notification group. The item's AlertGroupItemNotifications set and
 * each notification's AlertGroupItem reference are the two ends of one one-to-many link, matched
 * on the notification's AlertGroupItemId and the item's Id. Key and create-date values come from
 * the database and are copied back into the objects after an insert, while change dates and
 * contact ids must be set by callers. Both classes also expose their int key as a long
 * ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Each property with a Column attribute is one column of alert_group_item; ChangeLogId and the
    /// association properties have none and are not stored. Almost every column uses
    /// UpdateCheck.WhenChanged, so on update LINQ to SQL puts a column into its
    /// optimistic-concurrency WHERE clause only if that member was modified; the audit columns use
    /// Never and are left out of the check.
    /// </summary>
    [Table(Name = "alert_group_item")]
    public class AlertGroupItem : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Widens the int key to long, which is lossless, so each Id gives a distinct value; it
        /// reads 0 until the database has assigned an Id on insert.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// Generated by the database: LINQ to SQL leaves it out of the INSERT and, because of
        /// AutoSync.OnInsert, writes the new key into the property after SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// LINQ to SQL reads and writes this field directly through the Storage setting, bypassing
        /// the property; the constructor creates it, and the property setter needs it to be
        /// non-null.
        /// </summary>
        private EntitySet<AlertGroupItemNotification> _alertGroupItemNotifications;
        /// <summary>
        /// OtherKey names the notification's AlertGroupItemId; with no ThisKey given, it is matched
        /// against this class's primary key, Id.
        /// </summary>
        [Association(Storage = "_alertGroupItemNotifications", OtherKey = "AlertGroupItemId")]
        public EntitySet<AlertGroupItemNotification> AlertGroupItemNotifications
        {
            get { return _alertGroupItemNotifications; }
            // Assign copies the given items into the existing set instead of replacing the field,
            // so the instance created in the constructor, which LINQ to SQL tracks, stays in
            // place.
            set { _alertGroupItemNotifications.Assign(value); }
        }

        /// <summary>
        /// Required foreign key to the owning group; a new instance holds 0 here until a caller
        /// sets it.
        /// </summary>
        [Column(Name = "alert_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertGroupId { get; set; }
        private EntityRef<AlertGroup> _alertGroupRef;
        /// <summary>
        /// ThisKey ties the reference to AlertGroupId, but the setter only changes the referenced
        /// entity: nothing in this class copies the group's key into AlertGroupId, so the two are
        /// kept in step by the caller.
        /// </summary>
        [Association(Storage = "_alertGroupRef", ThisKey = "AlertGroupId")]
        public AlertGroup AlertGroup
        {
            // On an item attached to a DataContext with deferred loading, reading Entity can load
            // the group from the database; on a new, detached item it returns null until set.
            get { return _alertGroupRef.Entity; }
            set { _alertGroupRef.Entity = value; }
        }

        [Column(Name = "alert_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte AlertTypeId { get; set; }
        private EntityRef<AlertType> _alertTypeRef;
        [Association(Storage = "_alertTypeRef", ThisKey = "AlertTypeId")]
        public AlertType AlertType
        {
            get { return _alertTypeRef.Entity; }
            set { _alertTypeRef.Entity = value; }
        }

        /// <summary>
        /// Nullable SMALLINT, so an item may have no subtype, and the AlertSubtype property then
        /// returns null.
        /// </summary>
        [Column(Name = "alert_sub_type_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? AlertSubtypeId { get; set; }
        private EntityRef<AlertSubtype> _alertSubTypeRef;
        [Association(Storage = "_alertSubTypeRef", ThisKey = "AlertSubtypeId")]
        public AlertSubtype AlertSubtype
        {
            get { return _alertSubTypeRef.Entity; }
            set { _alertSubTypeRef.Entity = value; }
        }

        [Column(Name = "alert_trigger_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AlertTriggerTypeId { get; set; }

        /// <summary>
        /// DefaultValue from System.ComponentModel is metadata only and does not assign the
        /// property; a new instance starts at the byte default, 0, which here agrees with the
        /// attribute.
        /// </summary>
        [Column(Name = "node_threshold_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte NodeThresholdTypeId { get; set; }

        [Column(Name = "alert_trigger_level_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AlertTriggerLevelId { get; set; }

        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags { get; set; }

        [Column(Name = "test_type_display_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? DisplayTestTypeBitFlags { get; set; }

        [Column(Name = "associated_object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AssociatedObjectTypeId { get; set; }

        [Column(Name = "associated_object_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AssociatedObjectId { get; set; }

        [Column(Name = "alert_group_item_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AlertGroupItemBitFlags { get; set; }

        [Column(Name = "notification_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte NotificationTypeId { get; set; }

        [Column(Name = "endpoint_notification_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte EndpointNotificationTypeId { get; set; }

        /// <summary>
        /// Both thresholds are nullable and independent, so an item can carry neither, either or
        /// both; this class does not relate their values.
        /// </summary>
        [Column(Name = "threshold", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? Threshold { get; set; }

        [Column(Name = "threshold_critical", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ThresholdCritical { get; set; }

        /// <summary>
        /// REAL is a single-precision float, matching float?, so values keep only about seven
        /// significant digits.
        /// </summary>
        [Column(Name = "threshold_percentage", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? ThresholdPercentage { get; set; }

        [Column(Name = "threshold_uses_or_operator", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged)]
        public bool? ThresholdUsesOrOperator { get; set; }

        /// <summary>
        /// Required TINYINT, so the id must fit a byte, 0 through 255.
        /// </summary>
        [Column(Name = "report_time_interval_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ReportTimeIntervalId { get; set; }

        
        [Column(Name = "threshold_report_time_interval_count", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ThresholdReportTimeIntervalCount { get; set; }

        [Column(Name = "historical_report_time_interval_count", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? HistoricalReportTimeIntervalCount { get; set; }

        /// <summary>
        /// As with NodeThresholdTypeId, the attribute only describes a default to component-model
        /// tools; the stored value is whatever the property holds, which is 0 on a new instance
        /// unless assigned.
        /// </summary>
        [Column(Name = "trigger_operator_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)2)]
        public byte TriggerOperatorTypeId { get; set; }

        /// <summary>
        /// TriggerRangeStart and TriggerRangeEnd are separate nullable REAL columns; this class
        /// does not check one against the other.
        /// </summary>
        [Column(Name = "trigger_range_start", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? TriggerRangeStart { get; set; }

        [Column(Name = "trigger_range_end", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? TriggerRangeEnd { get; set; }

        /// <summary>
        /// The 255-character limit is enforced by the database at SubmitChanges, not by the
        /// property, which accepts a string of any length.
        /// </summary>
        [Column(Name = "trigger_regex_match", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string TriggerRegexMatch { get; set; }

        [Column(Name = "reminder_freq_minutes", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ReminderFreqMinutes { get; set; }

        [Column(Name = "reminder_freq_minutes_critical", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ReminderFreqMinutesCritical { get; set; }

        [Column(Name = "uploaded_file_name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string UploadedFileName { get; set; }

        [Column(Name = "alert_group_item_step_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AlertGroupItemStepTypeId { get; set; }

        [Column(Name = "alert_group_item_step_type_value", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AlertGroupItemStepTypeValue { get; set; }
        
        [Column(Name = "data_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DataTypeId { get; set; }

        [Column(Name = "data_type_modifier", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public float? DataTypeModifier { get; set; }

        [Column(Name = "derivative_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DerivativeTypeId { get; set; }

        [Column(Name = "synthetic_error_type_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? SyntheticErrorTypeBitFlags { get; set; }

        [Column(Name = "trigger_consecutive_runs", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TriggerConsecutiveRuns { get; set; }

        [Column(Name = "dns_record_type_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DnsRecordTypeId { get; set; }

        [Column(Name = "dns_record_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? DnsRecordTypeBitFlags { get; set; }

        [Column(Name = "dns_ttl", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? DnsTtl { get; set; }

        [Column(Name = "dns_name_filter", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DnsNameFilter { get; set; }

        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MetricTypeId { get; set; }

        [Column(Name = "schedule_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ScheduleId { get; set; }
        /// <summary>
        /// Like the other references, this is keyed on its nullable id, ScheduleId, and Schedule is
        /// null when no schedule is linked.
        /// </summary>
        private EntityRef<Schedule> _scheduleRef;
        [Association(Storage = "_scheduleRef", ThisKey = "ScheduleId")]
        public Schedule Schedule
        {
            get { return _scheduleRef.Entity; }
            set { _scheduleRef.Entity = value; }
        }

        [Column(Name = "report_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ReportTypeId { get; set; }

        [Column(Name = "alert_instructions_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AlertInstructionsId { get; set; }
        private EntityRef<AlertInstructions> _alertInstructionsRef;
        [Association(Storage = "_alertInstructionsRef", ThisKey = "AlertInstructionsId")]
        public AlertInstructions AlertInstructions
        {
            get { return _alertInstructionsRef.Entity; }
            set { _alertInstructionsRef.Entity = value; }
        }

        /// <summary>
        /// Allows far longer text than the other string columns, 2048 characters; the limit again
        /// applies only in the database.
        /// </summary>
        [Column(Name = "alert_instructions_custom", CanBeNull = true, DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AlertInstructionsCustom { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "dimension_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? DimensionTypeId { get; set; }

        [Column(Name = "insight_tracepoint_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? InsightTracepointId { get; set; }

        [Column(Name = "insight_tracepoint_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightTracepointKey { get; set; }

        [Column(Name = "insight_indicator_key", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string InsightIndicatorKey { get; set; }

        [Column(Name = "threshold_unique_users", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ThresholdUniqueUsers { get; set; }

        [Column(Name = "threshold_node_to_node_correlation", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ThresholdNodeToNodeCorrelation { get; set; }

        /// <summary>
        /// Required TINYINT; a new instance holds 0 until set.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Neither generated by the database nor part of the concurrency check, so callers must set
        /// it before each insert and update; an unset DateTime is DateTime.MinValue, which is below
        /// the range a SQL Server DATETIME column holds.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Nullable and left out of concurrency checks like ChangeDate, so null is stored when no
        /// contact is recorded.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Supplied by the database: LINQ to SQL omits it from the INSERT and reads the value back
        /// afterwards, so a value set before insert is not stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Creates the notification set so the AlertGroupItemNotifications setter has an instance
        /// to Assign into. The EntityRef assignments store the default a struct field already
        /// holds, leaving each reference empty; _alertInstructionsRef stays at that default as
        /// well.
        /// </summary>
        public AlertGroupItem()
        {
            _alertGroupRef = default(EntityRef<AlertGroup>);
            _alertGroupItemNotifications = new EntitySet<AlertGroupItemNotification>();
            _alertSubTypeRef = default(EntityRef<AlertSubtype>);
            _alertTypeRef = default(EntityRef<AlertType>);
            _scheduleRef = default(EntityRef<Schedule>);
        }
    }

    /// <summary>
    /// One row links one alert group item to one notification group; many rows may share an
    /// AlertGroupItemId, and those rows fill the item's AlertGroupItemNotifications set. Only the
    /// create audit pair is mapped here.
    /// </summary>
    [Table(Name = "alert_group_item_notification")]
    public class AlertGroupItemNotification : IDataObject, ICreateDate
    {
        /// <summary>
        /// Same lossless widening of the int key as AlertGroupItem.ChangeLogId.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "alert_group_item_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertGroupItemId { get; set; }
        private EntityRef<AlertGroupItem> _alertGroupItemRef;
        /// <summary>
        /// The other end of AlertGroupItem.AlertGroupItemNotifications, keyed on AlertGroupItemId;
        /// setting the reference does not change AlertGroupItemId.
        /// </summary>
        [Association(Storage = "_alertGroupItemRef", ThisKey = "AlertGroupItemId")]
        public AlertGroupItem AlertGroupItem
        {
            get { return _alertGroupItemRef.Entity; }
            set { _alertGroupItemRef.Entity = value; }
        }

        /// <summary>
        /// Required key of the linked notification group, held in step with the NotificationGroup
        /// reference only by callers.
        /// </summary>
        [Column(Name = "notification_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int NotificationGroupId { get; set; }
        private EntityRef<NotificationGroup> _notificationGroupRef;
        [Association(Storage = "_notificationGroupRef", ThisKey = "NotificationGroupId")]
        public NotificationGroup NotificationGroup
        {
            get { return _notificationGroupRef.Entity; }
            set { _notificationGroupRef.Entity = value; }
        }


        /// <summary>
        /// Filled by the database on insert and read back through AutoSync.OnInsert; a value set
        /// beforehand is not stored.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Leaves both references empty; unlike AlertGroupItem there is no EntitySet to create.
        /// </summary>
        public AlertGroupItemNotification() {
            _alertGroupItemRef = default(EntityRef<AlertGroupItem>);
            _notificationGroupRef = default(EntityRef<NotificationGroup>);
        }
    }
}
