/*
 * Maps a glimpse_event row: a named and aliased event with a status, an optional object type and
 * id, and an optional string-key id, plus audit dates and contact ids. It implements
 * IChangeAndCreateDate but not IDataObject, so it has no ChangeLogId.
 */
using System;
using System.Data.Linq.Mapping;

using Mindbox.Data.Linq;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_event")]
	public class GlimpseEvent : IChangeAndCreateDate
	{
		/// <summary>
		/// The database assigns Id on insert, and AutoSync reads it back into the object.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? ObjectId { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Name and Alias are required, at most 64 and 32 characters, while Description is
		/// optional.
		/// </summary>
		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// NameStringKeyId is optional and sits alongside the literal Name, which is always
		/// required.
		/// </summary>
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		[Column(Name = "alias", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Alias { get; set; }

		[Column(Name = "description", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		/// <summary>
		/// The dates use UpdateCheck.Never while the contact ids use WhenChanged, so only a changed
		/// contact id is compared against its original value on update.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }
	}
}
