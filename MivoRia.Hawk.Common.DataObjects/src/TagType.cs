/*
 * Maps the tag_type lookup table for LINQ to SQL, holding a name and description with optional
 * string key ids beside each.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "tag_type")]
	public class TagType
	{
		#region Properties

		/// <summary>
		/// Not database generated, so the caller must supply a unique key before insert.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? NameStringKeyId { get; set; }

		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public String Description { get; set; }

		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// Assigned by the database and read back only on insert.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}
}
