/*
 * Defines two row shapes for activity figures that have no Table attribute and no key. The Column
 * names tie each property to a result column by name. Both report a constant ChangeLogId of -1.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	#region TracingAccountActivitySummary
	/// <summary>
	/// Holds a single FLOAT result column read as double.
	/// </summary>
	public class TracingAccountActivitySummary:IDataObject
	{
		[Column(Name="points", DbType="FLOAT")]
		public double Points {get;set;}

		#region IDataObject implementation
        /// <summary>
        /// Returns -1 on every read, and the setter discards its value, so assigning 10 still reads
        /// back -1.
        /// </summary>
        public long ChangeLogId
        {
            get { return -1; }
            set { }
        }
		#endregion

	}
	#endregion

	#region TracingAccountActivity
	/// <summary>
	/// One row per system and service with counts and points. Nullable properties accept NULL from
	/// the result; Spans, Transactions and Points need a value in each row.
	/// </summary>
	public class TracingAccountActivity : IDataObject
	{
		[Column(Name = "distinct_systems", DbType = "INT")]
		public Nullable<int> DistinctSystems { get; set; }
		[Column(Name = "distinct_days", DbType = "INT")]
		public Nullable<int> DistinctDays { get; set; }
		[Column(Name = "system_id", DbType = "NVARCHAR(255)")]
		public string SystemId { get; set; }
		[Column(Name = "service_name", DbType = "NVARCHAR(255)")]
		public string ServiceName { get; set; }
		[Column(Name = "division_id", DbType = "INT")]
		public Nullable<int> DivisionId { get; set; }
		[Column(Name = "division_name", DbType = "NVARCHAR(255)")]
		public string DivisionName { get; set; }
		/// <summary>
		/// BIGINT maps to long, so counts beyond the int range fit.
		/// </summary>
		[Column(Name = "spans", DbType = "BIGINT")]
		public long Spans { get; set; }
		[Column(Name = "transactions", DbType = "BIGINT")]
		public long Transactions { get; set; }
		[Column(Name = "report_interval", DbType = "DATETIME")]
		public Nullable<DateTime> ReportInterval { get; set; }
		[Column(Name = "points", DbType = "FLOAT")]
		public double Points { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return -1; }
            set { }
		}
		#endregion
	} 
	#endregion
}
