using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Collection of data errors for statistical information in a <see cref="MivoRia.Hawk.Common.DataObjects.AgentMonitorResult"/>
	/// </summary>
	[Table (Name = "agent_monitor_error")]
	public class AgentMonitorError
	{
		/// <summary>
		/// Gets or sets the identifier of the <see cref="MivoRia.Hawk.Common.DataObjects.AgentMonitorType"/> 
		/// </summary>
		[Column (Name = "monitor_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			// Every column uses UpdateCheck.Never, so no column takes part in the concurrency
			// check on update. A concurrent change to the same row is overwritten without a
			// conflict.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name the error
		/// </summary>
		[Column (Name = "name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the error identifier
		/// </summary>
		[Column (Name = "error_code", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int ErrorCode
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the error type
		/// </summary>
		[Column (Name = "error_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public byte ErrorTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the error description, if available
		/// </summary>
		[Column (Name = "error_description", DbType="VARCHAR(1024)", UpdateCheck=UpdateCheck.Never)]
		public string ErrorDescription {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the external error id
		/// </summary>
		[Column (Name = "error_code_external", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int? ErrorCodeExternal {
			// The property is nullable but mapped with CanBeNull = false. Callers should not rely
			// on null round-tripping here.
			get;
			set;
		}

		/// <summary>
		/// Gets the version of the monitor in which the error was seen for the first time
		/// </summary>
		[Column (Name = "initial_monitor_version", DbType="VARCHAR(64)", UpdateCheck=UpdateCheck.Never)]
		public string InitialMonitorVersion {
			get;
			set;
		}

		/// <summary>
		/// Gets the date/time in which the error was created
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate {
			get;
			// Not database-generated, so the caller must set it before insert. A default DateTime
			// (year 1) is below the SQL DATETIME minimum of 1753-01-01, and the insert fails.
			set;
		}
	}
}
