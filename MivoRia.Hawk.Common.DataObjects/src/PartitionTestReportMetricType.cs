/*
 * Maps the partition_test_report_metric_type table. Each row gives a metric a name, a description
 * and optional string key ids, plus a 64-bit monitor type mask, a 32-bit report type mask and the
 * id of a PartitionTestReportMeasurementType.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Data.Linq.Mapping;

	#endregion

	#region PartitionTestReportMetricType

	[Table(Name = "partition_test_report_metric_type")]
	public class PartitionTestReportMetricType
	{
		#region Auto-generated Properties

		/// <summary>
		/// A caller-supplied SMALLINT key from -32768 to 32767. It is wider than the byte keys of
		/// the other lookup tables here.
		/// </summary>
		[Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		/// <summary>
		/// Allows up to 1024 characters, against 255 in the sibling lookup tables.
		/// </summary>
		[Column(Name = "description", DbType = "VARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// A 64-bit mask, while the report type mask below it is 32-bit. For example, setting flags
		/// 2 and 8 stores 10.
		/// </summary>
		[Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long MonitorTypeBitFlags { get; set; }

		[Column(Name = "partition_test_report_type_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int PartitionTestReportTypeBitFlags { get; set; }

		/// <summary>
		/// Holds a PartitionTestReportMeasurementType.Id. No Association is declared, so the
		/// related row is not loaded through this object.
		/// </summary>
		[Column(Name = "partition_test_report_measurement_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte PartitionTestReportMeasurementTypeId { get; set; }

		[Column(Name = "string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? StringKeyId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}

	#endregion
}
