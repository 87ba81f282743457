/*
 * Maps rows of agent_monitor_error, which tie a monitor type and error code to an error type, a
 * description, an optional external code and the monitor version it was first seen in. The class
 * is keyless, so EF Core can read these rows but never tracks them for update.
 */
using System;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	[Table("agent_monitor_error")]
	[Keyless]
	public class AgentMonitorError
	{
		[Column("monitor_type_id")]
		public byte MonitorTypeId
		{
			get;
			set;
		}

		[Column("name")]
		public string Name
		{
			get;
			set;
		}

		[Column("error_code")]
		public int ErrorCode
		{
			get;
			set;
		}

		[Column("error_type_id")]
		public byte ErrorTypeId
		{
			get;
			set;
		}

		[Column("error_description")]
		public string ErrorDescription
		{
			get;
			set;
		}

		[Column("error_code_external")]
		public int? ErrorCodeExternal
		{
			get;
			set;
		}

		[Column("initial_monitor_version")]
		public string InitialMonitorVersion
		{
			get;
			set;
		}

		[Column("create_date")]
		public DateTime CreateDate
		{
			get;
			set;
		}
	}
}
