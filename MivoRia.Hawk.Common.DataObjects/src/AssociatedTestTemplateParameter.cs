/*
 * Maps one associated_test_template_parameter row for LINQ to SQL. Each row holds a per-object
 * value for a test template parameter, with the object given by a type byte and a long id, plus
 * change and create audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_test_template_parameter")]
	public class AssociatedTestTemplateParameter : IDataObject
	{
		#region IDataObject Members
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// TINYINT maps to byte, so object type ids run from 0 to 255. Together with ObjectId they
		/// name the object the value applies to.
		/// </summary>
		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long ObjectId { get; set; }

		[Column(Name = "test_template_parameter_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int TestTemplateParameterId { get; set; }

		/// <summary>
		/// The mapping declares this column NOT NULL and unbounded (NVARCHAR(MAX)). An empty string
		/// is a stored value distinct from null.
		/// </summary>
		[Column(Name = "value", DbType = "NVARCHAR(MAX)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Value { get; set; }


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
