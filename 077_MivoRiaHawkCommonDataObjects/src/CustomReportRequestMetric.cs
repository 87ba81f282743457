/*
 * Maps the custom_report_request_metric table to a LINQ to SQL entity, each row tying one metric
 * setting to a request through CustomReportRequestId. The link is a plain key column with no
 * Association attribute, so loading the parent request takes a separate query on this value.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "custom_report_request_metric")]
  public class CustomReportRequestMetric
  {
    [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public long Id { get; set; }

    /// <summary>
    /// BIGINT matches the long Id of CustomReportRequest; the column is not nullable, so every
    /// metric row must name a request.
    /// </summary>
    [Column(Name = "custom_report_request_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public long CustomReportRequestId { get; set; }

    [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte StatusTypeId { get; set; }

    [Column(Name = "partition_test_report_metric_type_id", DbType = "SMALLINT", CanBeNull = false,
      UpdateCheck = UpdateCheck.WhenChanged)]
    public short PartitionTestReportMetricTypeId { get; set; }

    [Column(Name = "partition_test_report_metric_data_type_id", DbType = "TINYINT", CanBeNull = false,
      UpdateCheck = UpdateCheck.WhenChanged)]
    public byte PartitionTestReportMetricDataTypeId { get; set; }

    /// <summary>
    /// REAL maps to a single-precision float; NULL is allowed and reaches the property as null.
    /// </summary>
    [Column(Name = "partition_test_report_metric_data_type_modifier", DbType = "REAL", CanBeNull = true,
      UpdateCheck = UpdateCheck.WhenChanged)]
    public float? PartitionTestReportMetricDataTypeModifier { get; set; }

    [Column(Name = "custom_test_data_element_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
    public int? CustomTestDataElementId { get; set; }

    /// <summary>
    /// As in CustomReportRequest, these audit columns are skipped in conflict checks and must be
    /// set by the caller before insert.
    /// </summary>
    [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime ChangeDate { get; set; }

    [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? ChangeContactId { get; set; }

    [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
    public int? CreateContactId { get; set; }
  }
}
