/*
 * Maps associated_test_template_parameter rows for LINQ to SQL, holding a parameter value for one
 * test template parameter on an object given by type id and object id. Id and CreateDate are
 * produced by the database and read back on insert; ChangeDate and the contact ids come from the
 * caller.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
		[Table(Name = "associated_test_template_parameter")]
		public class AssociatedTestTemplateParameter : IDataObject
		{
				/// <summary>
				/// Unmapped; returns Id widened to long.
				/// </summary>
				public long ChangeLogId => Id;

				[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
				public int Id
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

				[Column(Name = "test_template_parameter_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public int TestTemplateParameterId
				{
						get; set;
				}

				/// <summary>
				/// NVARCHAR(MAX) puts no length limit on the text, but the column is non-nullable,
				/// so a null string cannot be stored.
				/// </summary>
				[Column(Name = "value", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
				public string Value
				{
						get; set;
				}

				/// <summary>
				/// Uses WhenChanged, so a modified ChangeDate joins the conflict check, while the
				/// contact ids never do.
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
