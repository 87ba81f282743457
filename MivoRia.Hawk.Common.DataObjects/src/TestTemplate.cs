/*
 * Maps one test_template row for LINQ to SQL. A row is a named, versioned template with byte codes
 * for status, application group and display, a schema id, optional request data, an optional
 * owning object and an optional transaction script type. The nullable value-type properties
 * (ObjectId, TransactionScriptTypeId, DeprecationDate) match the columns declared CanBeNull. The
 * audit columns follow the same create and change pattern as the other mapped rows.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "test_template")]
	public class TestTemplate : IDataObject
	{
		#region IDataObject Members
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Version is text here, up to 128 characters. Sorting on it orders versions as strings,
		/// e.g. "10" sorts before "9".
		/// </summary>
		[Column(Name = "version", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Version { get; set; }

		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "description", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "test_template_status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte TestTemplateStatusTypeId { get; set; }

		[Column(Name = "test_template_application_group_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte TestTemplateApplicationGroupId { get; set; }

		[Column(Name = "parent_test_type_display_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ParentTestTypeDisplayId { get; set; }

		/// <summary>
		/// Matches TestTypeSchema.Id in type. No association is mapped, so the schema is loaded
		/// with its own query.
		/// </summary>
		[Column(Name = "test_type_schema_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int TestTypeSchemaId { get; set; }

		/// <summary>
		/// Request data may be null and holds unbounded text.
		/// </summary>
		[Column(Name = "request_data", DbType = "NVARCHAR(MAX)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string RequestData { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// Unlike in the associated tables, the owning object id may be null here, while
		/// ObjectTypeId is still required.
		/// </summary>
		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? ObjectId { get; set; }

		[Column(Name = "transaction_script_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? TransactionScriptTypeId { get; set; }

		[Column(Name = "is_locked", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public bool IsLocked { get; set; }

		/// <summary>
		/// Never keeps deprecation_date out of the update's WHERE clause, so setting it takes no
		/// part in conflict detection.
		/// </summary>
		[Column(Name = "deprecation_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public DateTime? DeprecationDate { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
		#endregion
	}
}
