/*
 * Maps rows of account_activity_summary_view, each pairing a report interval and an object type
 * and id with a total of points. Private setters leave the values to the LINQ to SQL mapper, so
 * rows are only read.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "[account_activity_summary_view]")]
	public class AccountActivitySummary
	{
		[Column(Name = "report_interval", DbType = "DATETIME")]
		public DateTime ReportInterval { get; private set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte ObjectTypeId { get; private set; }

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
		public long? ObjectId { get; private set; }

		[Column(Name = "total_points", DbType = "FLOAT", CanBeNull = false)]
		public double TotalPoints { get; private set; }
	}
}
