/*
 * Maps rows of alert_notification_view to read-only objects that describe one alert notification
 * with its trigger settings, test, acknowledging contact and incident. It also adds a pair of
 * static helpers that pack alert chart parameters into a text token and unpack them again.
 * BuildAlertChartToken writes dash-separated parts, each number converted by
 * ConvertIntegerToModifiedBase64String, and ExtractAlertChartToken splits the token and reverses
 * each conversion. The two methods must agree on part order, the R/S marker, the packing of type
 * and subtype into one long, the escaped associated ids for alert type 14, and the '~'
 * substitution.
 */
#region

using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.Text;

using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


#endregion

namespace MivoRia.Hawk.Common.DataObjects {
    [Table(Name = "alert_notification_view")]
    public class AlertNotificationView : IDataObject {
        #region IDataObject Members

        public long ChangeLogId { get { return this.Id; } }

        #endregion

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true)]
        public long Id { get; private set; }

        [Column(Name = "report_date", DbType = "DATETIME", CanBeNull = false)]
        public DateTime ReportDate { get; private set; }

        [Column(Name = "alert_processing_timestamp", DbType = "DATETIME", CanBeNull = false)]
        public DateTime AlertProcessingTimestamp { get; private set; }

        [Column(Name = "notification_level_id", DbType = "TINYINT", CanBeNull = false)]
        public byte NotificationLevelId { get; private set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false)]
        public byte MonitorTypeId { get; private set; }

        [Column(Name = "alert_type_id", DbType = "TINYINT", CanBeNull = false)]
        public byte AlertTypeId { get; private set; }

        [Column(Name = "alert_sub_type_id", DbType = "TINYINT")]
        public byte? AlertSubtypeId { get; private set; }

        /// <summary>
        /// DefaultValue is component-model metadata only; neither it nor the column mapping assigns
        /// 2 to the property.
        /// </summary>
        [Column(Name = "trigger_operator_type_id", DbType = "TINYINT")]
        [DefaultValue((byte)2)]
        public byte TriggerOperatorTypeId { get; private set; }

        [Column(Name = "historical_report_time_interval_count", DbType = "SMALLINT")]
        public short? HistoricalReportTimeIntervalCount { get; private set; }

        [Column(Name = "data_type_id", DbType = "TINYINT")]
        public byte? DataTypeId { get; private set; }

        [Column(Name = "trigger_range_start", DbType = "REAL")]
        public float? TriggerRangeStart { get; private set; }

        [Column(Name = "trigger_range_end", DbType = "REAL")]
        public float? TriggerRangeEnd { get; private set; }

        [Column(Name = "trigger_regex_match", DbType = "NVARCHAR(255)")]
        public string TriggerRegexMatch { get; private set; }


        [Column(Name = "test_id", DbType = "BIGINT")]
        public long TestId { get; private set; }

        [Column(Name = "test_name", DbType = "VARCHAR(128)", CanBeNull = false)]
        public string TestName { get; private set; }

        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string TestUrl { get; private set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false)]
        public byte DisplayTestTypeId { get; private set; }

        [Column(Name = "test_bit_flags", DbType = "BIGINT", CanBeNull = true)]
        public long? TestBitFlags { get; private set; }

        [Column(Name = "test_level_bit_flags", DbType = "BIGINT", CanBeNull = true)]
        public long? TestLevelBitFlags { get; private set; }

        [Column(Name = "ack_contact_id", DbType = "INT")]
        public int? AcknowledgeContactId { get; private set; }

        [Column(Name = "ack_contact_first_name", DbType = "VARCHAR(255)")]
        public string AcknowledgeContactFirstName { get; private set; }

        [Column(Name = "ack_contact_last_name", DbType = "VARCHAR(255)")]
        public string AcknowledgeContactLastName { get; private set; }

        [Column(Name = "division_id", DbType = "INT")]
        public int DivisionId { get; private set; }

        [Column(Name = "product_id", DbType = "INT")]
        public int ProductId { get; private set; }

        [Column(Name = "node_threshold_type_id", DbType = "TINYINT")]
        public byte? NodeThresholdTypeId { get; private set; }

        [Column(Name = "associated_object_id", DbType = "INT")]
        public int? AssociatedObjectId { get; private set; }

        [Column(Name = "transaction_step_index", DbType = "TINYINT")]
        public byte? TransactionStepIndex { get; private set; }


        [Column(Name = "incident_id", DbType = "BIGINT")]
        public long? IncidentId { get; private set; }

        [Column(Name = "incident_name", DbType = "VARCHAR(128)")]
        public string IncidentName { get; private set; }

        [Column(Name = "incident_status_type_id", DbType = "TINYINT")]
        public byte? IncidentStatusTypeId { get; private set; }

        [Column(Name = "alert_trigger_type_id", DbType = "TINYINT")]
        [DefaultValue((byte)1)]
        public byte? TriggerTypeId { get; private set; }

        [Column(Name = "derivative_type_id", DbType = "TINYINT")]
        public byte? DerivativeTypeId { get; private set; }

        [Column(Name = "metric_type_id", DbType = "SMALLINT")]
        public short? MetricTypeId { get; private set; }

        /// <summary>
        /// Builds a token of the form A{division}-{test}-{R or S}{types}-{ticks}, followed by
        /// -{associated} when associatedId has a value. The alert type sits in the upper 32 bits of
        /// one long and the subtype in the lower 32: type 3 with subtype 5 gives 3 * 2^32 + 5 =
        /// 12884901893 before encoding.
        /// </summary>
        public static string BuildAlertChartToken(int divisionId, long testId, bool isReal, int alertTypeId,
                                                  int alertSubTypeId, long? associatedId, DateTime dateTime) {
            var sb = new StringBuilder();
            // InvariantCulture keeps the formatting independent of the thread culture; the
            // division id is cast to long like the other encoded values.
            sb.AppendFormat(CultureInfo.InvariantCulture, "A{0}-{1}-{2}{3}-{4}",
                            ((long)divisionId).ConvertIntegerToModifiedBase64String(), testId.ConvertIntegerToModifiedBase64String(),
                            isReal ? 'R' : 'S',
                            (((long)alertTypeId << 32) + alertSubTypeId).ConvertIntegerToModifiedBase64String(),
                            dateTime.Ticks.ConvertIntegerToModifiedBase64String());
            if (associatedId.HasValue) {
                string associatedIdString = null;
                // For alert type 14, the ids -2 and -3 are written as the literal markers \S and
                // \T instead of encoded numbers. Any other value, including other negatives, falls
                // through to the numeric encoding.
                if (associatedId < 0 && alertTypeId == 14) {
                    if (associatedId == -2)
                        associatedIdString = "\\S";
                    else if (associatedId == -3)
                        associatedIdString = "\\T";
                }
                sb.AppendFormat(CultureInfo.InvariantCulture, "-{0}",
                                (associatedIdString ?? associatedId.Value.ConvertIntegerToModifiedBase64String()));
            }
            // Every '~' in the finished token, from any part, becomes ".B", so the token holds no
            // '~'. ExtractAlertChartToken turns ".B" back into '~' before splitting.
            sb.Replace("~", ".B");

            return sb.ToString();
        }

        /// <summary>
        /// Returns true and fills the ref parameters when the token parses. Any exception inside
        /// the try, such as too few parts or a part the decoder rejects, yields false, and
        /// parameters set before the failing step keep their new values. associatedId keeps its
        /// passed-in value when there is no fifth part. A null token throws, because Replace runs
        /// before the try.
        /// </summary>
        public static bool ExtractAlertChartToken(string token, ref int divisionId, ref long testId, ref bool isReal, ref int alertTypeId,
                                                  ref int alertSubTypeId, ref long? associatedId, ref DateTime dateTime) {
            string[] ids = token.Replace(".B", "~").Split('-');
            try {
                // The first part begins with the letter A, so Substring(1) drops it before
                // decoding.
                divisionId = (int)ids[0].Substring(1).ConvertModifiedBase64StringToInteger();
                testId = ids[1].ConvertModifiedBase64StringToInteger();
                isReal = ids[2].Substring(0, 1) == "R";
                long typeIds = ids[2].Substring(1).ConvertModifiedBase64StringToInteger();
                // Shifting left and then right by 32 keeps only the low 32 bits: 12884901893 gives
                // subtype 5, and the plain right shift gives type 3.
                alertSubTypeId = (int)(typeIds << 32 >> 32);
                alertTypeId = (int)(typeIds >> 32);
                // The date is rebuilt from ticks alone, so its Kind is Unspecified, whatever Kind
                // was passed to the builder.
                dateTime = new DateTime(ids[3].ConvertModifiedBase64StringToInteger());
                if (ids.Length > 4) {
                    string associatedIdString = ids[4];
                    bool isAssociatedIdTracerouteType = alertTypeId == 14;
                    // The \S and \T markers map back to -2 and -3 only for alert type 14; for
                    // other types the part goes to the numeric decoder.
                    if (associatedIdString.Equals("\\S") && isAssociatedIdTracerouteType)
                        associatedId = -2;
                    else if (associatedIdString.Equals("\\T") && isAssociatedIdTracerouteType)
                        associatedId = -3;
                    else
                        associatedId = associatedIdString.ConvertModifiedBase64StringToInteger();
                }
                return true;
            } catch {
                return false;
            }
        }
    }
}
