/*
 * Maps one associated_restricted_test_template row for LINQ to SQL. Each row ties a test template
 * id to an object, given by a type byte and a long id, with audit columns for the last change and
 * the creation.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_restricted_test_template")]
	public class AssociatedRestrictedTestTemplate : IDataObject
	{
		#region IDataObject Members
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "test_template_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int TestTemplateId { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId { get; set; }


		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Never leaves the contact ids out of the update's WHERE clause, so a change to them alone
		/// cannot raise a conflict.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// The database supplies create_date on insert and AutoSync reads it back, so a value set
		/// here before insert is not what gets stored. Never keeps it out of concurrency checks.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
		#endregion
	}
}
