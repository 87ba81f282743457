/*
 * Maps a row of the change_type lookup table, giving each change type id a name and a description,
 * each with an optional string key id.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "change_type")]
	public class ChangeType
	{
		/// <summary>
		/// Not database generated, so the caller must supply the id when inserting.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, IsPrimaryKey = true)]
		public byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string Name { get; set; }
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }
		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }
		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// Set by the database on insert and copied back via AutoSync.OnInsert.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert,
			UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime CreateDate { get; set; }
	}
}
