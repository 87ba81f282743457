/*
 * Maps the partition_test_report_metric_type table through LINQ to SQL. Besides the shared name
 * and description columns, each row holds two bit-flag masks and the byte id of a measurement
 * type. No Association is declared, so that id is a plain value with no navigation property.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="partition_test_report_metric_type")]
	public class PartitionTestReportMetricType
	{
		/// <summary>
		/// SMALLINT maps to short, which allows ids from -32,768 to 32,767. The id is supplied by
		/// the caller.
		/// </summary>
		[Column(Name="id", DbType="SMALLINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short Id { get; set; }
		
		[Column(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }
		
		[Column(Name="description", DbType="VARCHAR(1024)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }
		
		/// <summary>
		/// BIGINT gives this mask 64 bit positions. Bit 40, for example, is 1L &lt;&lt; 40, a value
		/// no int could hold.
		/// </summary>
		[Column(Name="monitor_type_bit_flags", DbType="BIGINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public long MonitorTypeBitFlags { get; set; }
		
		/// <summary>
		/// This mask is an int, so only 32 bit positions are available, unlike the 64-bit mask
		/// above.
		/// </summary>
		[Column(Name="partition_test_report_type_bit_flags", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PartitionTestReportTypeBitFlags { get; set; }
		
		/// <summary>
		/// Holds a byte, the same type as PartitionTestReportMeasurementType.Id. Joining the two
		/// must be done in the query.
		/// </summary>
		[Column(Name="partition_test_report_measurement_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte PartitionTestReportMeasurementTypeId { get; set; }
		
		[Column(Name="string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? StringKeyId { get; set; }
		
		/// <summary>
		/// Generated by the database at insert and read back into the object afterwards.
		/// </summary>
		[Column(Name="create_date", AutoSync= AutoSync.OnInsert, DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
