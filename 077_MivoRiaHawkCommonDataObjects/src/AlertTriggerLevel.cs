/*
 * Maps each row of the alert_trigger_level table to an object with a one-byte key, a required
 * name, an optional description, optional localized string key ids and a creation date that the
 * database sets.
 */
#region

using System;
using System.Data.Linq.Mapping;


#endregion

namespace MivoRia.Hawk.Common.DataObjects {
	[Table(Name = "alert_trigger_level")]
	public class AlertTriggerLevel
	{
		/// <summary>
		/// The key is not generated by the database, so callers must supply the id when inserting a
		/// new level.
		/// </summary>
		[Column(Name = "id",
	DbType = "TINYINT",
	IsPrimaryKey = true,
	UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "name",
			DbType = "VARCHAR(64)",
			CanBeNull = false,
			UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id",
					DbType = "INT",
					UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name = "description",
			DbType = "VARCHAR(512)",
			UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name = "description_string_key_id",
			DbType = "INT",
			UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DescriptionStringKeyId { get; set; }

		/// <summary>
		/// Set by the database on insert and copied back through AutoSync; it never takes part in
		/// update checks.
		/// </summary>
		[Column(Name = "create_date",
			DbType = "DATETIME",
			IsDbGenerated = true,
			AutoSync = AutoSync.OnInsert,
			CanBeNull = false,
			UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
	}
}
