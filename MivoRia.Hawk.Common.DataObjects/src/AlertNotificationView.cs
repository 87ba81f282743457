/*
 * Maps a read-only row of the alert_notification_view database view through LINQ to SQL
 * attributes, covering notification, test, acknowledging contact, incident and trigger columns. It
 * also provides two static helpers that turn alert chart parameters into a compact token string
 * and back. BuildAlertChartToken joins several fields with '-': the division, the test, an 'R' or
 * 'S' character for isReal together with the packed alert type and subtype, the timestamp ticks,
 * and an optional associated id. Each number goes through StringUtility's modified Base64
 * conversion. ExtractAlertChartToken reads the same layout back into ref parameters, and the
 * helpers share no state with the mapped properties.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "alert_notification_view" )]
    public class AlertNotificationView : IDataObject
    {
        /// <summary>
        /// Satisfies IDataObject by reusing the primary key, so change-log entries for a row are
        /// keyed by its id.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        /// <summary>
        /// Every mapped property has a private setter, so callers outside this class can read the
        /// values but cannot assign them.
        /// </summary>
        [Column( Name = "id", DbType = "BIGINT", IsPrimaryKey = true )]
        public long Id { get; private set; }

        [Column( Name = "report_date", DbType = "DATETIME", CanBeNull = false )]
        public DateTime ReportDate { get; private set; }

        [Column( Name = "alert_processing_timestamp", DbType = "DATETIME", CanBeNull = false )]
        public DateTime AlertProcessingTimestamp { get; private set; }

        [Column( Name = "notification_level_id", DbType = "TINYINT", CanBeNull = false )]
        public byte  NotificationLevelId { get; private set; }

        [Column( Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false )]
        public byte MonitorTypeId
        {
            get; private set; 
        }

        [Column( Name = "alert_type_id", DbType = "TINYINT", CanBeNull = false )]
        public byte  AlertTypeId { get; private set; }

        [Column( Name = "alert_sub_type_id", DbType = "SMALLINT" )]
        public short? AlertSubtypeId { get; private set; }

        /// <summary>
        /// DefaultValue is component-model metadata only; it does not assign 2, so the property
        /// keeps 0 until a row supplies a value.
        /// </summary>
        [Column( Name = "trigger_operator_type_id", DbType = "TINYINT" )]
        [DefaultValue( (byte)2 )] 
        public byte TriggerOperatorTypeId { get; private set; }

        [Column( Name = "historical_report_time_interval_count", DbType = "SMALLINT" )]
        public short? HistoricalReportTimeIntervalCount { get; private set; }

        [Column( Name = "data_type_id", DbType = "TINYINT" )]
        public byte? DataTypeId { get; private set; }

        [Column( Name = "trigger_range_start", DbType = "REAL" )]
        public float? TriggerRangeStart { get; private set; }

        [Column( Name = "trigger_range_end", DbType = "REAL" )]
        public float? TriggerRangeEnd { get; private set; }

        [Column( Name = "trigger_regex_match", DbType = "NVARCHAR(255)" )]
        public string TriggerRegexMatch { get; private set; }
        
        [Column( Name = "test_id", DbType = "BIGINT" )]
        public long TestId { get; private set; }

        [Column( Name = "test_name", DbType = "VARCHAR(128)", CanBeNull = false )]
        public string TestName { get; private set; }

        [Column( Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true )]
        public string TestUrl { get; private set; }

        [Column( Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false )]
        public byte DisplayTestTypeId { get; private set; }

        [Column( Name = "test_bit_flags", DbType = "BIGINT", CanBeNull = true )]
        public long? TestBitFlags { get; private set; }

        [Column( Name = "test_level_bit_flags", DbType = "BIGINT", CanBeNull = true )]
        public long? TestLevelBitFlags { get; private set; }

        [Column( Name = "ack_contact_id", DbType = "INT" )]
        public int? AcknowledgeContactId { get; private set; }

        [Column( Name = "ack_contact_first_name", DbType = "VARCHAR(255)" )]
        public string AcknowledgeContactFirstName { get; private set; }

        [Column( Name = "ack_contact_last_name", DbType = "VARCHAR(255)" )]
        public string AcknowledgeContactLastName { get; private set; }
        
        [Column( Name = "division_id", DbType = "INT" )]
        public int DivisionId { get; private set; }

        [Column( Name = "product_id", DbType = "INT" )]
        public int ProductId{ get; private set; }

        [Column( Name = "node_threshold_type_id", DbType = "TINYINT" )]
        public byte? NodeThresholdTypeId { get; private set; }

        [Column( Name = "associated_object_id", DbType = "INT" )]
        public int? AssociatedObjectId { get; private set; }

        [Column( Name = "transaction_step_index", DbType = "TINYINT" )]
        public byte? TransactionStepIndex { get; private set; }

        [Column( Name = "incident_id", DbType = "BIGINT" )]
        public long? IncidentId { get; private set; }

        [Column( Name = "incident_name", DbType = "VARCHAR(128)" )]
        public string IncidentName { get; private set; }

        [Column( Name = "incident_status_type_id", DbType = "TINYINT" )]
        public byte? IncidentStatusTypeId { get; private set; }
                
        /// <summary>
        /// As with TriggerTypeId's sibling above, DefaultValue does not initialize the property;
        /// the value 1 matches AlertTriggerType.DETAIL_LEVEL.
        /// </summary>
        [Column( Name = "alert_trigger_type_id", DbType = "TINYINT" )]
        [DefaultValue( (byte)1 )]
        public byte? TriggerTypeId { get; private set; }

        [Column( Name = "derivative_type_id", DbType = "TINYINT" )]
        public byte? DerivativeTypeId { get; private set; }

        [Column( Name = "metric_type_id", DbType = "SMALLINT" )]
        public short? MetricTypeId { get; private set; }
        
        #region Helper methods

        /// <summary>
        /// Builds a token string for alert chart.
        /// </summary>
        public static string BuildAlertChartToken( int divisionId, long testId, bool isReal, int alertTypeId, int alertSubTypeId, long? associatedId, DateTime dateTime )
        {
            var builder = new System.Text.StringBuilder();
            // The type and subtype share one 64-bit number, with the type in the high 32 bits and
            // the subtype added below. For example, divisionId 7, isReal true, alertTypeId 3 and
            // alertSubTypeId 5 give "A" + enc(7) + "-" + enc(testId) + "-R" + enc(12884901893) +
            // "-" + enc(ticks), where 3 << 32 = 12884901888 plus 5 is 12884901893.
            builder.AppendFormat( System.Globalization.CultureInfo.InvariantCulture, "A{0}-{1}-{2}{3}-{4}",
                                  StringUtility.ConvertIntegerToModifiedBase64String( (long)divisionId ),
                                  StringUtility.ConvertIntegerToModifiedBase64String( testId ),
                                  isReal ? 'R' : 'S',
                                  StringUtility.ConvertIntegerToModifiedBase64String( ( (long)alertTypeId << 32 ) + alertSubTypeId ),
                                  StringUtility.ConvertIntegerToModifiedBase64String( dateTime.Ticks ) );

            // Without an associated id the token has exactly four '-'-separated parts. Both return
            // paths rewrite every '~' as ".B", which ExtractAlertChartToken reverses before
            // splitting.
            if( !associatedId.HasValue )
                return builder.Replace("~", ".B").ToString();

            string token = null;

            //check for lab node and traceroute tokens
            if( associatedId < 0 && alertTypeId == 14 )
            {
                // Only alertTypeId 14 with -2 or -3 gets a literal marker. Any other negative id
                // leaves token null and is encoded like a positive one by the line below.
                if( associatedId == -2 )
                    token = "\\S";

                if( associatedId == -3 )
                    token = "\\T";
            }
            
            // Appends the fifth part, either the literal marker or the encoded id;
            // ExtractAlertChartToken tells them apart only when the type is 14.
            builder.AppendFormat("-{0}", token ?? StringUtility.ConvertIntegerToModifiedBase64String( associatedId.Value ));

            builder.Replace("~", ".B");
         
            return builder.ToString();
        }

        /// <summary>
        /// Inverse of BuildAlertChartToken; it returns true on success and false on any exception,
        /// such as a null token, too few parts or a failed conversion. Values assigned before the
        /// failure stay in the ref parameters. When the token has only four parts, associatedId is
        /// left as the caller passed it.
        /// </summary>
        public static bool ExtractAlertChartToken( string token, ref int divisionId, ref long testId, ref bool isReal, ref int alertTypeId, ref int alertSubTypeId, ref long? associatedId, ref DateTime dateTime )
        {
            // '~' is restored from ".B" before splitting on '-', matching the substitution made
            // when the token was built.
            string[] parts = new string(token.ToCharArray()).Replace(".B", "~").Split(new[] {'-'});

            try
            {
                divisionId = (int)StringUtility.ConvertModifiedBase64StringToInteger( parts[0].Substring( 1 ) ); //strip off first character
                testId = StringUtility.ConvertModifiedBase64StringToInteger( parts[1] );
                isReal = parts[2].Substring( 0, 1 ) == "R";
                var alertBitFlags = StringUtility.ConvertModifiedBase64StringToInteger( parts[2].Substring( 1 ) );
                // Shifting left then arithmetically right by 32 keeps the low 32 bits
                // sign-extended, and shifting right alone keeps the high bits. For example,
                // 12884901893 gives subtype 5 and type 3.
                alertSubTypeId = (int)(alertBitFlags << 32 >> 32);
                alertTypeId = (int)(alertBitFlags >> 32);
                // The DateTime is rebuilt from ticks alone, so its Kind is Unspecified whatever
                // Kind the original value had.
                dateTime = new DateTime( StringUtility.ConvertModifiedBase64StringToInteger( parts[3] ) );

                if( parts.Length > 4 )
                {
                    string value = parts[4];
                    // The "\S" and "\T" literals map to -2 and -3 only for type 14; for any other
                    // type the fifth part is always decoded as a number.
                    bool lookForLiteral = alertTypeId == 14;

                    if( String.Equals( "\\S", value ) && lookForLiteral )
                        associatedId = -2L;
                    else if( String.Equals( "\\T", value ) && lookForLiteral )
                        associatedId = -3L;
                    else
                        associatedId = StringUtility.ConvertModifiedBase64StringToInteger( value );
                }
                
                return true;
            } 
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
