/*
 * Maps rows of alert_notification_item_view for reading: every mapped property has a private
 * setter, so outside code cannot assign them, and values arrive when LINQ to SQL fills the members
 * while materializing query results. Each row carries a ReportTestAlertNotificationId plus
 * optional location, address, error and triggered-statistics columns.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "alert_notification_item_view")]
    public class AlertNotificationItemView : IDataObject
    {
        /// <summary>
        /// The key is already a BIGINT, so it is returned unchanged, with no widening.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true)]
        public long Id { get; private set; }

        /// <summary>
        /// The only non-key column declared CanBeNull = false, matching its non-nullable long;
        /// every other column maps to a nullable type or a string, so any of them may be null in a
        /// row.
        /// </summary>
        [Column(Name = "report_test_alert_notification_id", DbType = "BIGINT", CanBeNull = false)]
        public long ReportTestAlertNotificationId { get; private set; }

        [Column(Name = "synthetic_location_id", DbType = "INT", CanBeNull = true)]
        public int? SyntheticLocationId { get; private set; }

        [Column(Name = "client_address", DbType = "VARCHAR(64)")]
        public string ClientAddress { get; private set; }

        [Column(Name = "server_address", DbType = "VARCHAR(64)")]
        public string ServerAddress { get; private set; }

        [Column(Name = "page_failure_error_code", DbType = "INT")]
        public int? PageFailureErrorCode { get; private set; }

        [Column(Name = "page_failure_error_explanation_type_id", DbType = "TINYINT")]
        public byte? PageFailureErrorExplanationTypeId { get; private set; }

        [Column(Name = "error_key", DbType = "NVARCHAR(128)")]
        public string ErrorKey { get; private set; }
        
        [Column(Name = "error_value", DbType = "NVARCHAR(64)")]
        public string ErrorValue { get; private set; }

        [Column(Name = "trigger_value", DbType = "INT")]
        public int? TriggerValue { get; private set; }

        [Column(Name = "counter", DbType = "INT")]
        public int? Counter { get; private set; }

        [Column(Name = "counter_triggered", DbType = "INT")]
        public int? CounterTriggered { get; private set; }

        /// <summary>
        /// The mean and median values are single-precision REAL, while the min and max values are
        /// INT.
        /// </summary>
        [Column(Name = "mean", DbType = "REAL")]
        public float? Mean { get; private set; }

        [Column(Name = "mean_triggered", DbType = "REAL")]
        public float? MeanTriggered { get; private set; }

        [Column(Name = "median_triggered", DbType = "REAL")]
        public float? MedianTriggered { get; private set; }

        [Column(Name = "min_triggered", DbType = "INT")]
        public int? MinTriggered { get; private set; }

        [Column(Name = "max_triggered", DbType = "INT")]
        public int? MaxTriggered { get; private set; }

        [Column(Name = "worst_host", DbType = "NVARCHAR(128)")]
        public string WorstHost { get; private set; }

        [Column(Name = "worst_host_details", DbType = "NVARCHAR(128)")]
        public string WorstHostDetails { get; private set; }

        /// <summary>
        /// TINYINT, so this count cannot exceed 255.
        /// </summary>
        [Column(Name = "total_hosts_with_failures", DbType = "TINYINT")]
        public byte? TotalHostsWithFailures { get; private set; }

        /// <summary>
        /// Nullable, so a row may have no report interval.
        /// </summary>
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = true)]
        public DateTime? ReportInterval { get; private set; }

    }
}
