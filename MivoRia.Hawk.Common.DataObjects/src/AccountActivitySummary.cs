using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// An account activity summary
	/// </summary>
	[Table (Name = "[account_activity_summary_view]")]
	public class AccountActivitySummary
	{
		/// <summary>
		/// Gets the summary query report interval
		/// </summary>
		[Column (Name = "report_interval", DbType="DATETIME")]
		public DateTime ReportInterval
		{
			// Non-nullable, so every row read from the view must carry a report_interval.
			get;
			private set;
		}

		/// <summary>
		/// Gets the object type
		/// </summary>
		[Column (Name = "object_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte ObjectTypeId
		{
			// UpdateCheck.WhenChanged includes this column in the optimistic concurrency check
			// only when its value has been modified.
			get;
			private set;
		}

		/// <summary>
		/// Gets the object id
		/// </summary>
		[Column (Name = "object_id", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? ObjectId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the total points
		/// </summary>
		[Column (Name = "total_points", DbType="FLOAT", CanBeNull=false)]
		public double TotalPoints
		{
			// Total points are a double and may be fractional.
			get;
			private set;
		}
	}
}
