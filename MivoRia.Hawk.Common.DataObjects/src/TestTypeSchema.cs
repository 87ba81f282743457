/*
 * Maps one test_type_schema row for LINQ to SQL: a named schema text with an integer version, an
 * object type and an optional object id, plus change and create audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "test_type_schema")]
	public class TestTypeSchema : IDataObject
	{
		#region IDataObject Members
		/// <summary>
		/// Returns the int key widened to long, which is 0 before the row is inserted.
		/// </summary>
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "description", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// May be null while ObjectTypeId stays required. A null ObjectId is written as a NULL
		/// column.
		/// </summary>
		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? ObjectId { get; set; }

		/// <summary>
		/// Version is an int here while test_template.version is text, so the two cannot be
		/// compared without a conversion.
		/// </summary>
		[Column(Name = "version", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int Version { get; set; }

		/// <summary>
		/// The schema body is required, unbounded text. Nothing in this class parses or validates
		/// its contents.
		/// </summary>
		[Column(Name = "test_schema", DbType = "NVARCHAR(MAX)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string TestSchema { get; set; }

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
