/*
 * Maps the partition_test_report_metric_data_type lookup table for LINQ to SQL. Each row holds a
 * caller-chosen byte id, a name and a description, each text with an optional string key id.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="partition_test_report_metric_data_type")]
	public class PartitionTestReportMetricDataType
	{
		/// <summary>
		/// The id is inserted exactly as set. A duplicate fails at the primary key.
		/// </summary>
		[Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id { get; set; }
		
		[Column(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		
		[Column(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }
		
		[Column(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Description { get; set; }
		
		[Column(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }
		
		/// <summary>
		/// The server generates this column, so any value set before insert is ignored and then
		/// replaced after SubmitChanges.
		/// </summary>
		[Column(Name="create_date", AutoSync= AutoSync.OnInsert, DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
