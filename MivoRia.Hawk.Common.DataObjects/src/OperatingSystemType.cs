/*
 * Maps the operating_system_type lookup table: a caller-assigned one-byte id, a required name of
 * up to 64 characters, an optional string key id and a create date set by the database.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Data.Linq.Mapping;

	#endregion

	#region OperatingSystemType

	[Table(Name = "operating_system_type")]
	public class OperatingSystemType
	{
		#region Auto-generated Properties

		/// <summary>
		/// Not generated on insert, so the caller picks an id from 0 to 255.
		/// </summary>
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		/// <summary>
		/// Filled by the database on insert, read back, and never used in concurrency checks.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		#endregion
	}

	#endregion
}
