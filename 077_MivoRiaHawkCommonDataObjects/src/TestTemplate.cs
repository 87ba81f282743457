using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


using Mindbox.Data.Linq;
using Mindbox.Data.Linq.Mapping;


using System.ComponentModel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjects.Schema;
using MivoRia.Hawk.Common.Enums;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps to the Db Table "[dbo].[test_template]"
	/// </summary> 
	[Table( Name = "test_template" )]
	public class TestTemplate : IDataObject
	{
	#region properties
		/// <summary>
		/// Maps to column "id".
		/// </summary>
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, AutoSync = AutoSync.OnInsert, IsDbGenerated = true )]
		public Int32 Id { get; set; }

		/// <summary>
		/// The ChangeLogId is the part of the version which fits into an Int64 (i.e. the Id)
		/// </summary>
		public Int64 ChangeLogId { get { return this.Id; } }

		/// <summary>
		/// Maps to column "version".
		/// </summary>
		[Column( Name = "version", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Version { get; set; }
		/// <summary>
		/// Maps to column "name".
		/// </summary>
		[Column( Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public string Name { get; set; }

		/// <summary>
		/// Maps to column "description".
		/// </summary>
		[Column( Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true )]
		public string Description { get; set; }

		/// <summary>
		/// Maps to column "test_template_status_type_id".
		/// </summary>
		[Column( Name = "test_template_status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte TestTemplateStatusTypeId { get; set; }

		/// <summary>
		/// Maps to column "test_template_application_group_id".
		/// </summary>
		[Column( Name = "test_template_application_group_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte TestTemplateApplicationGroupId { get; set; }

		/// <summary>
		/// Maps to column "parent_test_type_display_id".
		/// </summary>
		[Column( Name = "parent_test_type_display_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte ParentTestTypeDisplayId { get; set; }

		/// <summary>
		/// Maps to column "test_type_schema_id".
		/// </summary>
		[Column( Name = "test_type_schema_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Int32 TestTypeSchemaId { get; set; }

		/// <summary>
		/// Maps to column "request_data".
		/// </summary>
		[Column( Name = "request_data", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true )]
		public string RequestData { get; set; }

		/// <summary>
		/// Maps to column "object_type_id".
		/// </summary>
		[Column( Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Byte ObjectTypeId { get; set; }

		/// <summary>
		/// Maps to column "object_id".
		/// </summary>
		[Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true )]
		public Int64? ObjectId { get; set; }

		/// <summary>
		/// Maps to column "transaction_script_type_id".
		/// </summary>
		[Column( Name = "transaction_script_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true )]
		public Byte? TransactionScriptTypeId { get; set; }

		/// <summary>
		/// Maps to column "is_locked".
		/// </summary>
		[Column( Name = "is_locked", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public Boolean IsLocked { get; set; }

		/// <summary>
		/// Maps to column "deprecation_date".
		/// </summary>
		[Column( Name = "deprecation_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = true )]
		public DateTime? DeprecationDate { get; set; }

		/// <summary>
		/// Maps to column "change_date".
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false )]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Maps to column "change_contact_id".
		/// </summary>
		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true )]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Maps to column "create_date".
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert, IsDbGenerated = true, CanBeNull = false )]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Maps to column "create_contact_id".
		/// </summary>
		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true )]
		public Int32? CreateContactId { get; set; }
	#endregion
	}
}
