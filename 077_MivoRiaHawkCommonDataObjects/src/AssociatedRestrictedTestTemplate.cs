/*
 * Maps associated_restricted_test_template rows for LINQ to SQL, linking a test template id to an
 * object given by type id and object id. The database assigns Id and CreateDate on insert and they
 * are synced back; ChangeDate and the contact ids come from the caller.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
		[Table(Name = "associated_restricted_test_template")]
		public class AssociatedRestrictedTestTemplate : IDataObject
		{
				/// <summary>
				/// Unmapped; yields Id as a long.
				/// </summary>
				public long ChangeLogId => Id;

				[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
				public int Id
				{
						get; set;
				}

				[Column(Name = "test_template_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public int TestTemplateId
				{
						get; set;
				}

				[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public byte ObjectTypeId
				{
						get; set;
				}

				[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public long ObjectId
				{
						get; set;
				}

				/// <summary>
				/// Unlike the contact columns, ChangeDate uses WhenChanged, so once it is modified
				/// its original value is checked in the update's conflict test.
				/// </summary>
				[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public DateTime ChangeDate
				{
						get; set;
				}

				[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
				public int? ChangeContactId
				{
						get; set;
				}

				/// <summary>
				/// Database-generated, so any value set before insert is ignored and replaced by
				/// the stored one.
				/// </summary>
				[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
				public DateTime CreateDate
				{
						get; set;
				}

				[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
				public int? CreateContactId
				{
						get; set;
				}
		}
}
