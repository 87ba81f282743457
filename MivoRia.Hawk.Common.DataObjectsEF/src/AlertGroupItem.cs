/*
 * Maps alert_group_item rows, the individual alert rules inside a group: the alert type and
 * subtype watched, monitor and display test type masks, warning and critical thresholds, trigger
 * operator, range or regex, reminder frequencies, DNS, metric, schedule and insight settings, plus
 * status and audit fields. Two smallint columns hold unsigned values, so each is paired with an
 * unmapped ushort property that callers use while EF reads and writes the signed mirror.
 */
using System;
using System.ComponentModel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_group_item")]
	public class AlertGroupItem : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Widens the int key to long for IDataObject; it is computed from Id on each read.
		/// </summary>
		public long ChangeLogId => Id;

		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id
		{
			get;
			set;
		}

		[Column("alert_group_id")]
		public int AlertGroupId
		{
			get;
			set;
		}

		[Column("alert_type_id")]
		public byte AlertTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Mapped mirror of AlertSubtypeId for a signed smallint column; the casts keep all 16
		/// bits, so subtype 40000 is written as -25536 and read back as 40000, and null passes
		/// through as null both ways.
		/// </summary>
		[Column("alert_sub_type_id")]
		public short? AlertSubtypeIdSigned
		{
			get
			{
				return (short?)AlertSubtypeId;
			}
			set
			{
				AlertSubtypeId = (ushort?)value;
			}
		}

		/// <summary>
		/// The value the rest of the code uses; it has no column of its own and is persisted only
		/// through AlertSubtypeIdSigned, so setting either property changes the other.
		/// </summary>
		[NotMapped]
		public ushort? AlertSubtypeId
		{
			get;
			set;
		}

		[Column("alert_trigger_type_id")]
		public byte? AlertTriggerTypeId
		{
			get;
			set;
		}

		[Column("node_threshold_type_id")]
		[DefaultValue((byte)0)]
		public byte NodeThresholdTypeId
		{
			get;
			set;
		}

		[Column("alert_trigger_level_id")]
		public byte? AlertTriggerLevelId
		{
			get;
			set;
		}

		/// <summary>
		/// Stored as a 64-bit mask and, unlike the display test-type mask after it, never null.
		/// </summary>
		[Column("monitor_type_bit_flags")]
		public long MonitorTypeBitFlags
		{
			get;
			set;
		}

		[Column("test_type_display_bit_flags")]
		public long? DisplayTestTypeBitFlags
		{
			get;
			set;
		}

		[Column("associated_object_type_id")]
		public byte? AssociatedObjectTypeId
		{
			get;
			set;
		}

		[Column("associated_object_id")]
		public int? AssociatedObjectId
		{
			get;
			set;
		}

		[Column("alert_group_item_bit_flags")]
		public int? AlertGroupItemBitFlags
		{
			get;
			set;
		}

		[Column("notification_type_id")]
		public byte NotificationTypeId
		{
			get;
			set;
		}

		[Column("endpoint_notification_type_id")]
		public byte EndpointNotificationTypeId
		{
			get;
			set;
		}

		[Column("threshold")]
		public long? Threshold
		{
			get;
			set;
		}

		[Column("threshold_critical")]
		public long? ThresholdCritical
		{
			get;
			set;
		}

		[Column("threshold_percentage")]
		public float? ThresholdPercentage
		{
			get;
			set;
		}

		[Column("threshold_uses_or_operator")]
		public bool? ThresholdUsesOrOperator
		{
			get;
			set;
		}

		[Column("threshold_severity")]
		public byte? ThresholdSeverity
		{
			get;
			set;
		}

		[Column("report_time_interval_id")]
		public byte ReportTimeIntervalId
		{
			get;
			set;
		}

		[Column("threshold_report_time_interval_count")]
		public short? ThresholdReportTimeIntervalCount
		{
			get;
			set;
		}

		[Column("historical_report_time_interval_count")]
		public short? HistoricalReportTimeIntervalCount
		{
			get;
			set;
		}

		[Column("trigger_operator_type_id")]
		[DefaultValue((byte)2)]
		public byte TriggerOperatorTypeId
		{
			get;
			set;
		}

		[Column("trigger_range_start")]
		public float? TriggerRangeStart
		{
			get;
			set;
		}

		[Column("trigger_range_end")]
		public float? TriggerRangeEnd
		{
			get;
			set;
		}

		[Column("trigger_regex_match")]
		public string TriggerRegexMatch
		{
			get;
			set;
		}

		[Column("reminder_freq_minutes")]
		public short? ReminderFreqMinutes
		{
			get;
			set;
		}

		[Column("reminder_freq_minutes_critical")]
		public short? ReminderFreqMinutesCritical
		{
			get;
			set;
		}

		[Column("uploaded_file_name")]
		public string UploadedFileName
		{
			get;
			set;
		}

		[Column("alert_group_item_step_type_id")]
		public byte? AlertGroupItemStepTypeId
		{
			get;
			set;
		}

		[Column("alert_group_item_step_type_value")]
		public string AlertGroupItemStepTypeValue
		{
			get;
			set;
		}

		[Column("data_type_id")]
		public byte? DataTypeId
		{
			get;
			set;
		}

		[Column("data_type_modifier")]
		public float? DataTypeModifier
		{
			get;
			set;
		}

		[Column("derivative_type_id")]
		public byte? DerivativeTypeId
		{
			get;
			set;
		}

		[Column("synthetic_error_type_bit_flags")]
		public int? SyntheticErrorTypeBitFlags
		{
			get;
			set;
		}

		[Column("trigger_consecutive_runs")]
		public int? TriggerConsecutiveRuns
		{
			get;
			set;
		}

		[Column("dns_record_type_id")]
		public int? DnsRecordTypeId
		{
			get;
			set;
		}

		[Column("dns_record_type_bit_flags")]
		public long? DnsRecordTypeBitFlags
		{
			get;
			set;
		}

		[Column("dns_ttl")]
		public long? DnsTtl
		{
			get;
			set;
		}

		[Column("dns_name_filter")]
		public string DnsNameFilter
		{
			get;
			set;
		}

		[Column("metric_type_id")]
		public short? MetricTypeId
		{
			get;
			set;
		}

		[Column("schedule_id")]
		public int? ScheduleId
		{
			get;
			set;
		}

		[Column("report_type_id")]
		public byte? ReportTypeId
		{
			get;
			set;
		}

		[Column("alert_instructions_id")]
		public int? AlertInstructionsId
		{
			get;
			set;
		}

		[Column("alert_instructions_custom")]
		public string AlertInstructionsCustom
		{
			get;
			set;
		}

		[Column("name")]
		public string Name
		{
			get;
			set;
		}

		[Column("description")]
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Same signed mirror as AlertSubtypeIdSigned: DimensionTypeId 65535 is stored as -1 and
		/// restored as 65535, and null stays null.
		/// </summary>
		[Column("dimension_type_id")]
		public short? DimensionTypeIdSigned
		{
			get
			{
				return (short?)DimensionTypeId;
			}
			set
			{
				DimensionTypeId = (ushort?)value;
			}
		}

		/// <summary>
		/// Unsigned dimension type used by callers; saved only through DimensionTypeIdSigned.
		/// </summary>
		[NotMapped]
		public ushort? DimensionTypeId
		{
			get;
			set;
		}

		[Column("insight_tracepoint_id")]
		public int? InsightTracepointId
		{
			get;
			set;
		}

		[Column("insight_tracepoint_key")]
		public string InsightTracepointKey
		{
			get;
			set;
		}

		[Column("insight_indicator_key")]
		public string InsightIndicatorKey
		{
			get;
			set;
		}

		[Column("threshold_unique_users")]
		public long? ThresholdUniqueUsers
		{
			get;
			set;
		}

		[Column("threshold_node_to_node_correlation")]
		public int? ThresholdNodeToNodeCorrelation
		{
			get;
			set;
		}

		[Column("status_type_id")]
		public byte StatusTypeId
		{
			get;
			set;
		}

		[Column("change_date")]
		public DateTime ChangeDate
		{
			get;
			set;
		}

		[Column("change_contact_id")]
		public int? ChangeContactId
		{
			get;
			set;
		}

		[Column("create_date")]
		public DateTime CreateDate
		{
			get;
			set;
		}

		[Column("create_contact_id")]
		public int? CreateContactId
		{
			get;
			set;
		}

		[Column("analytics_metric_type_id")]
		public short? AnalyticsMetricTypeId
		{
			get;
			set;
		}

		[Column("historical_warning_report_time_interval_count")]
		public short? HistoricaWarninglReportTimeIntervalCount
		{
			get;
			set;
		}

		[Column("threshold_warning_report_time_interval_count")]
		public short? ThresholdWarningReportTimeIntervalCount
		{
			get;
			set;
		}

		[Column("interval_type_id")]
		public byte? IntervalTypeId
		{
			get;
			set;
		}
	}
}
