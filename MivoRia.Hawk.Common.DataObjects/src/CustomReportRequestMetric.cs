/*
 * Maps one row of the custom_report_request_metric table for LINQ to SQL, so a DataContext can
 * query, insert and update it. Apart from the key, the schema columns take part in optimistic
 * concurrency checks only when their value has changed. The date and contact columns are never
 * part of that check. The class has no association members, so related rows are reached only
 * through the ids stored here.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_report_request_metric")]
    public class CustomReportRequestMetric
    {
        #region schema
        /// <summary>
        /// The database assigns Id, so it is left out of the INSERT and read back after
        /// SubmitChanges; on a new object it stays 0 until then.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "custom_report_request_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long CustomReportRequestId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "partition_test_report_metric_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short PartitionTestReportMetricTypeId { get; set; }

        [Column(Name = "partition_test_report_metric_data_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte PartitionTestReportMetricDataTypeId { get; set; }

        /// <summary>
        /// Nullable float, so a NULL in the REAL column reads as null instead of 0.
        /// </summary>
        [Column(Name = "partition_test_report_metric_data_type_modifier", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public float? PartitionTestReportMetricDataTypeModifier { get; set; }

        [Column(Name = "custom_test_data_element_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CustomTestDataElementId { get; set; }
        #endregion
        #region change and create dates & ids
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
        #endregion change and create dates & ids
    }
}
