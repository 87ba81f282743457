/*
 * Maps the agent_monitor_error table: each row holds a named error for a monitor type with its
 * code, error type, description, external code, initial monitor version and creation date. All
 * setters are public, so rows can be built in code and written back.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "agent_monitor_error")]
	public class AgentMonitorError
	{
		/// <summary>
		/// Every column here uses UpdateCheck.WhenChanged, so LINQ to SQL includes a column's
		/// original value in an update's optimistic concurrency check only when that member was
		/// modified.
		/// </summary>
		[Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte MonitorTypeId { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "error_code", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int ErrorCode { get; set; }

		[Column(Name = "error_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ErrorTypeId { get; set; }

		[Column(Name = "error_description", DbType = "VARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string ErrorDescription { get; set; }

		[Column(Name = "error_code_external", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ErrorCodeExternal { get; set; }

		[Column(Name = "initial_monitor_version", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string InitialMonitorVersion { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }
	}
}
