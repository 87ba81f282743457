using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Read-only change-log row; every mapped property has a private setter, so only LINQ to SQL
	/// materialization fills it. The class carries no Table attribute, so rows come from a query or
	/// procedure result rather than a mapped table.
	/// </summary>
	public class ChangeLogRecord : IDataObject
	{

		[Column(Name = "id", DbType = "BIGINT")]
		public long Id												//[id] [bigint] IDENTITY(1,1) NOT NULL,
		{ get; private set; }
		/// <summary>
		/// Mapped as DATETIME while the column is DATETIME2(7); DateTime values keep full precision
		/// but DATETIME range limits apply if parameters are built from this type.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME")]
		public DateTime ChangeDate									//[change_date]								[DATETIME2](7)	NOT NULL,
		{ get; private set; }
		[Column(Name = "change_type_id", DbType = "TINYINT")]
		public byte ChangeTypeId									//[change_type_id]							[TINYINT]		NOT NULL,
		{ get; private set; }
		[Column(Name = "division_id", DbType = "INT", CanBeNull = true)]
		public int? DivisionId										//[division_id]								[INT]			NULL, -- null refers to 'core', otherwise refers to object_id in caboodle_config.division 
		{ get; private set; }
		[Column(Name = "object_type_id", DbType = "TINYINT")]
		public byte ObjectTypeId									//[object_type_id]							[TINYINT]		NOT NULL, -- generically handles test config, agent config, ss config
		{ get; private set; }
		[Column(Name = "object_id", DbType = "BIGINT")]
		public long ObjectId										//[object_id] [bigint] NOT NULL,			-- test_id, agent_id, sensor_server_id
		{ get; private set; }
		[Column(Name = "format_version", DbType = "INT")]
		public int FormatVersion									//[format_version] [INT] NOT NULL,
		{ get; private set; }
		[Column(Name = "change_data", DbType = "VARCHAR(MAX)", CanBeNull = true)]
		public string ChangeData									//[change_data]								[VARCHAR](MAX) NULL, -- DELTA serialisation of xmls
		{ get; private set; }
		[Column(Name = "localization_ids_heavy", DbType = "VARCHAR(MAX)", CanBeNull = true)]
		public string LocalizationIdsHeavy							//[localization_ids_heavy]	[VARCHAR](MAX) NULL,
		{ get; private set; }
		/// <summary>
		/// Nullable int, yet the attribute omits CanBeNull; a null contact means the change came
		/// from an uploaded xml/plist rather than a known user.
		/// </summary>
		[Column(Name = "contact_id", DbType = "INT")]
		public int? ContactId										//[contact_id]								[INT] NULL, -- null refers to the user that persists with the uploaded xml/plist
		{ get; private set; }
		[Column(Name = "contact_email", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactEmail									//[contact_email] VARCHAR(1000) NULL,
		{ get; private set; }
		[Column(Name = "contact_first_name", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactFirstName								//[contact_first_name] VARCHAR(1000) NULL,
		{ get; private set; }
		[Column(Name = "contact_last_name", DbType = "VARCHAR(1000)", CanBeNull = true)]
		public string ContactLastName								//[contact_last_name] VARCHAR(1000) NULL,
		{ get; private set; }

		/// <summary>
		/// Not mapped and publicly settable, unlike the other members; it keeps its default of zero
		/// unless the caller assigns it.
		/// </summary>
		public long ChangeLogId
		{ get; set; }
	}
}
