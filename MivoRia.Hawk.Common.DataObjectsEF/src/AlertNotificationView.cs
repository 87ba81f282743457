/*
 * Maps rows of alert_notification_view, a flattened read model of an alert notification with its
 * alert type, trigger settings, test, acknowledging contact, division, product and incident;
 * properties have private setters except AlertSubtypeIdSigned, so outside code only reads them.
 * Two static helpers pack an alert's division, test, R or S flag, type and subtype, timestamp and
 * optional associated id into a dash-separated chart token and parse it back, so both must agree
 * on field order, separators and literal markers.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("alert_notification_view")]
	public class AlertNotificationView : IDataObject
	{
		public long ChangeLogId => Id;

		[Column("id")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public long Id
		{
			get;
			private set;
		}

		[Column("report_date")]
		public DateTime ReportDate
		{
			get;
			private set;
		}

		[Column("alert_processing_timestamp")]
		public DateTime AlertProcessingTimestamp
		{
			get;
			private set;
		}

		[Column("notification_level_id")]
		public byte NotificationLevelId
		{
			get;
			private set;
		}

		[Column("monitor_type_id")]
		public byte MonitorTypeId
		{
			get;
			private set;
		}

		[Column("alert_type_id")]
		public byte AlertTypeId
		{
			get;
			private set;
		}

		/// <summary>
		/// Signed mirror for the smallint column with a public setter, unlike AlertSubtypeId; it
		/// reinterprets bits, so -1 from the database reads as 65535.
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

		[NotMapped]
		public ushort? AlertSubtypeId
		{
			get;
			private set;
		}

		[Column("trigger_operator_type_id")]
		[DefaultValue((byte)2)]
		public byte TriggerOperatorTypeId
		{
			get;
			private set;
		}

		[Column("historical_report_time_interval_count")]
		public short? HistoricalReportTimeIntervalCount
		{
			get;
			private set;
		}

		[Column("data_type_id")]
		public byte? DataTypeId
		{
			get;
			private set;
		}

		[Column("trigger_range_start")]
		public float? TriggerRangeStart
		{
			get;
			private set;
		}

		[Column("trigger_range_end")]
		public float? TriggerRangeEnd
		{
			get;
			private set;
		}

		[Column("trigger_regex_match")]
		public string TriggerRegexMatch
		{
			get;
			private set;
		}

		[Column("test_id")]
		public long TestId
		{
			get;
			private set;
		}

		[Column("test_name")]
		public string TestName
		{
			get;
			private set;
		}

		[Column("url")]
		public string TestUrl
		{
			get;
			private set;
		}

		[Column("test_type_display_id")]
		public byte DisplayTestTypeId
		{
			get;
			private set;
		}

		[Column("test_bit_flags")]
		public long? TestBitFlags
		{
			get;
			private set;
		}

		[Column("test_level_bit_flags")]
		public long? TestLevelBitFlags
		{
			get;
			private set;
		}

		[Column("ack_contact_id")]
		public int? AcknowledgeContactId
		{
			get;
			private set;
		}

		[Column("ack_contact_first_name")]
		public string AcknowledgeContactFirstName
		{
			get;
			private set;
		}

		[Column("ack_contact_last_name")]
		public string AcknowledgeContactLastName
		{
			get;
			private set;
		}

		[Column("division_id")]
		public int DivisionId
		{
			get;
			private set;
		}

		[Column("product_id")]
		public int ProductId
		{
			get;
			private set;
		}

		[Column("node_threshold_type_id")]
		public byte? NodeThresholdTypeId
		{
			get;
			private set;
		}

		[Column("associated_object_id")]
		public int? AssociatedObjectId
		{
			get;
			private set;
		}

		[Column("transaction_step_index")]
		public byte? TransactionStepIndex
		{
			get;
			private set;
		}

		[Column("incident_id")]
		public long? IncidentId
		{
			get;
			private set;
		}

		[Column("incident_name")]
		public string IncidentName
		{
			get;
			private set;
		}

		[Column("incident_status_type_id")]
		public byte? IncidentStatusTypeId
		{
			get;
			private set;
		}

		[Column("alert_trigger_type_id")]
		[DefaultValue((byte)1)]
		public byte? TriggerTypeId
		{
			get;
			private set;
		}

		[Column("derivative_type_id")]
		public byte? DerivativeTypeId
		{
			get;
			private set;
		}

		[Column("metric_type_id")]
		public short? MetricTypeId
		{
			get;
			private set;
		}

		/// <summary>
		/// Builds A{division}-{test}-{R or S}{packed type}-{ticks}, appending -{associated} when an
		/// id is given, each number passed through the modified base64 converter. The packed value
		/// shifts alertTypeId into the high 32 bits and adds alertSubTypeId: type 3 and subtype 5
		/// give 3 × 2^32 + 5 = 12884901893.
		/// </summary>
		public static string BuildAlertChartToken(int divisionId, long testId, bool isReal, int alertTypeId, int alertSubTypeId, long? associatedId, DateTime dateTime)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "A{0}-{1}-{2}{3}-{4}", StringUtility.ConvertIntegerToModifiedBase64String(divisionId), StringUtility.ConvertIntegerToModifiedBase64String(testId), isReal ? 'R' : 'S', StringUtility.ConvertIntegerToModifiedBase64String(((long)alertTypeId << 32) + alertSubTypeId), StringUtility.ConvertIntegerToModifiedBase64String(dateTime.Ticks));
			if (associatedId.HasValue)
			{
				string value = null;
				long? num = associatedId;
				// Only under alert type 14 are the ids -2 and -3 written as the literals \S and
				// \T; every other associated id, including other negatives, falls through to the
				// converter.
				if (0 > num && num.HasValue && alertTypeId == 14)
				{
					num = associatedId;
					if (num == -2)
					{
						value = "\\S";
					}
					else
					{
						num = associatedId;
						if (num == -3)
						{
							value = "\\T";
						}
					}
				}
				stringBuilder.AppendFormat("-{0}", value ?? StringUtility.ConvertIntegerToModifiedBase64String(associatedId.Value));
			}
			// Every ~ becomes .B here and ExtractAlertChartToken turns .B back into ~ before
			// splitting, so the two methods depend on the same pair.
			stringBuilder.Replace("~", ".B");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Parses a token from BuildAlertChartToken into the ref arguments, returning false when
		/// any step throws; a null token throws instead, as Replace runs before the try. Arguments
		/// are written in order, so on failure those already parsed keep their new values, and
		/// associatedId is untouched when the token has only four parts.
		/// </summary>
		public static bool ExtractAlertChartToken(string token, ref int divisionId, ref long testId, ref bool isReal, ref int alertTypeId, ref int alertSubTypeId, ref long? associatedId, ref DateTime dateTime)
		{
			string[] parts = token.Replace(".B", "~").Split('-');
			try
			{
				divisionId = (int)StringUtility.ConvertModifiedBase64StringToInteger(parts[0].Substring(1));
				testId = StringUtility.ConvertModifiedBase64StringToInteger(parts[1]);
				// Any first character other than R yields false.
				isReal = parts[2].Substring(0, 1) == "R";
				long alertBitFlags = StringUtility.ConvertModifiedBase64StringToInteger(parts[2].Substring(1));
				// Shifting left then arithmetically right by 32 keeps the low 32 bits as a signed
				// int, while the plain right shift gives the high part: 12884901893 yields subtype
				// 5 and type 3.
				alertSubTypeId = (int)(alertBitFlags << 32 >> 32);
				alertTypeId = (int)(alertBitFlags >> 32);
				dateTime = new DateTime(StringUtility.ConvertModifiedBase64StringToInteger(parts[3]));
				if (parts.Length > 4)
				{
					string value = parts[4];
					// The \S and \T literals count only when the decoded type is 14, matching the
					// build side; otherwise the text goes to the converter.
					bool lookForLiteral = alertTypeId == 14;
					if (string.Equals("\\S", value) && lookForLiteral)
					{
						associatedId = -2L;
					}
					else if (string.Equals("\\T", value) && lookForLiteral)
					{
						associatedId = -3L;
					}
					else
					{
						associatedId = StringUtility.ConvertModifiedBase64StringToInteger(value);
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
