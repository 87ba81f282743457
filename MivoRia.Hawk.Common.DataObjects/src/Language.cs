/*
 * Maps the language table: a one-byte Id that the caller assigns, a required name and culture
 * name, and an optional name string key id. Only IDataObject is implemented, and there are no
 * change-tracking columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "language" )]
	public class Language : IDataObject
	{
		public long ChangeLogId { get { return Id; } }
		/// <summary>
		/// Id is a primary key without IsDbGenerated, so each new Language needs a caller-chosen
		/// value that no other row uses.
		/// </summary>
		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte Id { get; set; }

		[Column( Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name { get; set; }

		[Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? NameStringKeyId { get; set; }

		public EntityRef<StringKey> StringKey { get; set; }

		[Column( Name = "culture_name", DbType = "VARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string CultureName { get; set; }

		/// <summary>
		/// Generated by the database on insert and copied back onto the object.
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }
	}
}
