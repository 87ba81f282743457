/*
 * Maps one row of the alert_group_item table to an object for LINQ to SQL, holding an alert rule's
 * settings as plain columns: thresholds, trigger ranges, reminder intervals, DNS and metric
 * filters and several bit-flag masks. Six associations reach related rows through backing fields:
 * one EntitySet for notifications and five EntityRef fields for single related rows. Id and
 * CreateDate come from the database on insert, so they hold defaults until the row has been
 * submitted. Most columns join the optimistic-concurrency check only when their value has changed.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core;
using MivoRia.Common.Interfaces;
using Mindbox.Data.Linq;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// LINQ to SQL builds instances through the parameterless constructor when reading rows, so the
	/// backing fields are ready before any association is touched.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="alert_group_item")]
	public class AlertGroupItem : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// The association attribute names this field as a string in Storage, so renaming the field
		/// without updating that string breaks the mapping.
		/// </summary>
		private EntitySet<AlertGroupItemNotification> _alertGroupItemNotifications;
		/// <summary>
		/// Each EntityRef holds the loaded related entity, or none, for the association that names
		/// it as Storage.
		/// </summary>
		private EntityRef<AlertGroup> _alertGroupRef;
		private EntityRef<AlertType> _alertTypeRef;
		private EntityRef<AlertSubtype> _alertSubTypeRef;
		private EntityRef<Schedule> _scheduleRef;
		private EntityRef<AlertInstructions> _alertInstructionsRef;
		/// <summary>
		/// Widens the int key to long for IDataObject. Before insert Id is still 0, so this reads 0
		/// until SubmitChanges syncs the generated key; a row saved as id 42 then reports 42.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		/// The database assigns this key, so a value set here is not sent on insert, and
		/// AutoSync.OnInsert copies the new identity back after SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// ThisKey is omitted, so the join matches this class's primary key Id against the
		/// notification's AlertGroupItemId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertGroupItemNotifications", OtherKey="AlertGroupItemId")]
		public EntitySet<AlertGroupItemNotification> AlertGroupItemNotifications
		{
			get
			{
				return _alertGroupItemNotifications;
			}
			// Assign copies the given items into the existing set instead of swapping the field,
			// so the instance the getter returned earlier stays the tracked one.
			set
			{
				_alertGroupItemNotifications.Assign(value);
			}
		}

		/// <summary>
		/// Foreign key that the AlertGroup association reads through ThisKey. With
		/// UpdateCheck.WhenChanged, the original value goes into the update's WHERE clause only
		/// when it has changed, so a concurrent edit of the same column raises a change conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int AlertGroupId
		{
			get;
			set;
		}

		/// <summary>
		/// On an item loaded from a DataContext with deferred loading, reading Entity may query the
		/// group; on a new detached object it returns whatever was assigned, or null.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertGroupRef", ThisKey="AlertGroupId")]
		public AlertGroup AlertGroup
		{
			get
			{
				return _alertGroupRef.Entity;
			}
			set
			{
				_alertGroupRef.Entity=value;
			}
		}

		/// <summary>
		/// TINYINT maps to byte, so type ids range from 0 to 255. The column and type are both
		/// non-nullable, so an unset value is stored as 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte AlertTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertTypeRef", ThisKey="AlertTypeId")]
		public AlertType AlertType
		{
			get
			{
				return _alertTypeRef.Entity;
			}
			set
			{
				_alertTypeRef.Entity=value;
			}
		}

		/// <summary>
		/// Nullable counterpart of the type id: null stores SQL NULL and leaves the AlertSubtype
		/// association empty.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_sub_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AlertSubtypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertSubTypeRef", ThisKey="AlertSubtypeId")]
		public AlertSubtype AlertSubtype
		{
			get
			{
				return _alertSubTypeRef.Entity;
			}
			set
			{
				_alertSubTypeRef.Entity=value;
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_trigger_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AlertTriggerTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// DefaultValue is metadata for designers and serializers and does not assign the property,
		/// which starts at the type's default of 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="node_threshold_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		[DefaultValue((byte)0)]
		public byte NodeThresholdTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_trigger_level_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AlertTriggerLevelId
		{
			get;
			set;
		}

		/// <summary>
		/// Bit mask in a BIGINT column, giving room for 64 flags; a flag is tested as
		/// (MonitorTypeBitFlags &amp; mask) != 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long MonitorTypeBitFlags
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike MonitorTypeBitFlags this mask is nullable, so null (no value stored) is distinct
		/// from 0 (no bits set).
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="test_type_display_bit_flags", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public long? DisplayTestTypeBitFlags
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="associated_object_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AssociatedObjectTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="associated_object_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? AssociatedObjectId
		{
			get;
			set;
		}

		/// <summary>
		/// A 32-bit INT mask, half the width of the BIGINT masks; null means no value is stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_item_bit_flags", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? AlertGroupItemBitFlags
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="notification_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte NotificationTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="endpoint_notification_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte EndpointNotificationTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Threshold and ThresholdCritical are separate nullable BIGINT columns, so null stores
		/// NULL rather than 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? Threshold
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_critical", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? ThresholdCritical
		{
			get;
			set;
		}

		/// <summary>
		/// REAL maps to a single-precision float, so only about seven significant digits survive
		/// the round trip.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_percentage", DbType="REAL", UpdateCheck=UpdateCheck.WhenChanged)]
		public float? ThresholdPercentage
		{
			get;
			set;
		}

		/// <summary>
		/// A nullable BIT gives three states: true, false, or NULL when unset.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_uses_or_operator", DbType="BIT", UpdateCheck=UpdateCheck.WhenChanged)]
		public bool? ThresholdUsesOrOperator
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_time_interval_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ReportTimeIntervalId
		{
			get;
			set;
		}

		/// <summary>
		/// SMALLINT maps to short, so these counts range from -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_report_time_interval_count", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? ThresholdReportTimeIntervalCount
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="historical_report_time_interval_count", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? HistoricalReportTimeIntervalCount
		{
			get;
			set;
		}

		/// <summary>
		/// As with NodeThresholdTypeId, the attribute is metadata only; the property starts at 0,
		/// not 2, until code or a loaded row sets it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_operator_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		[DefaultValue((byte)2)]
		public byte TriggerOperatorTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// TriggerRangeStart and TriggerRangeEnd are stored independently as nullable REAL values,
		/// and the class does not relate one to the other.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_range_start", DbType="REAL", UpdateCheck=UpdateCheck.WhenChanged)]
		public float? TriggerRangeStart
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_range_end", DbType="REAL", UpdateCheck=UpdateCheck.WhenChanged)]
		public float? TriggerRangeEnd
		{
			get;
			set;
		}

		/// <summary>
		/// Stored as text of up to 255 characters; the class keeps the pattern as a string and
		/// neither compiles nor checks it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_regex_match", DbType="NVARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string TriggerRegexMatch
		{
			get;
			set;
		}

		/// <summary>
		/// Held in SMALLINT, so a set value can be at most 32767 minutes.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="reminder_freq_minutes", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? ReminderFreqMinutes
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="reminder_freq_minutes_critical", DbType="SMALLINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public short? ReminderFreqMinutesCritical
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="uploaded_file_name", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string UploadedFileName
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_item_step_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? AlertGroupItemStepTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_group_item_step_type_value", DbType="NVARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string AlertGroupItemStepTypeValue
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? DataTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="data_type_modifier", DbType="REAL", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public float? DataTypeModifier
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="derivative_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? DerivativeTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable 32-bit mask, stored as NULL when unset.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_error_type_bit_flags", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? SyntheticErrorTypeBitFlags
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="trigger_consecutive_runs", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? TriggerConsecutiveRuns
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="dns_record_type_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DnsRecordTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable 64-bit mask, kept separate from the single DnsRecordTypeId value above.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="dns_record_type_bit_flags", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public long? DnsRecordTypeBitFlags
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="dns_ttl", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public long? DnsTtl
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="dns_name_filter", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string DnsNameFilter
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="metric_type_id", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short? MetricTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable foreign key for the Schedule association; null leaves Schedule empty.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="schedule_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ScheduleId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_scheduleRef", ThisKey="ScheduleId")]
		public Schedule Schedule
		{
			get
			{
				return _scheduleRef.Entity;
			}
			set
			{
				_scheduleRef.Entity=value;
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? ReportTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Foreign key for the AlertInstructions association. AlertInstructionsCustom below is a
		/// separate NVARCHAR(2048) column with no link to it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_instructions_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? AlertInstructionsId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_alertInstructionsRef", ThisKey="AlertInstructionsId")]
		public AlertInstructions AlertInstructions
		{
			get
			{
				return _alertInstructionsRef.Entity;
			}
			set
			{
				_alertInstructionsRef.Entity=value;
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="alert_instructions_custom", CanBeNull=true, DbType="NVARCHAR(2048)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string AlertInstructionsCustom
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="dimension_type_id", DbType="TINYINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? DimensionTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="insight_tracepoint_id", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? InsightTracepointId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="insight_tracepoint_key", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string InsightTracepointKey
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="insight_indicator_key", DbType="NVARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string InsightIndicatorKey
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_unique_users", DbType="BIGINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public long? ThresholdUniqueUsers
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="threshold_node_to_node_correlation", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ThresholdNodeToNodeCorrelation
		{
			get;
			set;
		}

		/// <summary>
		/// Non-nullable status code, so a new object stores 0 unless the status is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Not generated by the database and non-null, so code must set it before submitting: the
		/// DateTime default, DateTime.MinValue, is below the smallest value a DATETIME column
		/// accepts. UpdateCheck.Never keeps it out of concurrency checks, so differing timestamps
		/// never cause a conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate
		{
			get;
			set;
		}

		/// <summary>
		/// Like the other audit columns, this nullable contact id is left out of concurrency
		/// checks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}

		/// <summary>
		/// The database fills this on insert and AutoSync.OnInsert reads it back, so a value
		/// assigned before insert is not written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}

		/// <summary>
		/// Creates empty association holders so the getters work before the object is attached to a
		/// DataContext; the notification set starts with no items.
		/// </summary>
		public AlertGroupItem()
		{
			_alertGroupRef = new EntityRef<AlertGroup>();
			_alertGroupItemNotifications = new EntitySet<AlertGroupItemNotification>();
			_alertSubTypeRef = new EntityRef<AlertSubtype>();
			_alertTypeRef = new EntityRef<AlertType>();
			_scheduleRef = new EntityRef<Schedule>();
		}
	}

}
