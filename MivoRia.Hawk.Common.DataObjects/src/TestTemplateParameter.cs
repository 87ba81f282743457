/*
 * Maps one test_template_parameter row for LINQ to SQL: a parameter of a test template with a
 * display name, a macro name and a default value, plus change and create audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "test_template_parameter")]
	public class TestTemplateParameter : IDataObject
	{
		#region IDataObject Members
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "display_name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string DisplayName { get; set; }

		/// <summary>
		/// Both names are required and capped at 128 characters by their column types.
		/// </summary>
		[Column(Name = "macro_name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string MacroName { get; set; }

		/// <summary>
		/// Links by value to a test template id. No association is mapped here.
		/// </summary>
		[Column(Name = "test_template_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int TestTemplateId { get; set; }

		/// <summary>
		/// The mapping allows no null default, and the text is unbounded NVARCHAR(MAX), just like
		/// Value in associated_test_template_parameter.
		/// </summary>
		[Column(Name = "default_value", DbType = "NVARCHAR(MAX)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string DefaultValue { get; set; }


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
