/*
 * Maps a file_reference row that holds a file's bytes in a FILESTREAM column along with its name,
 * type, reference name, checksum and status. The row is attached to an object through a required
 * object type and an optional object id. The int key doubles as the change-log id, widened to
 * long.
 */
using System;
using System.Data.Linq.Mapping;
using Mindbox.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "file_reference")]
	public class FileReference : IDataObject
	{
		#region Interface IDataObject members

		public long ChangeLogId
		{
			// Returns 0 until an inserted row's database-assigned Id has been synced back.
			get { return this.Id; }
		}
		#endregion

		[Column(Name = "id", DbType = "INT", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, IsPrimaryKey = true)]
		public int Id { get; set; }

		/// <summary>
		/// The database fills this GUID because the column is marked IsDbGenerated, and no explicit
		/// AutoSync setting is given.
		/// </summary>
		[Column(Name = "u_id", DbType = "UNIQUEIDENTIFIER", IsDbGenerated = true, UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public Guid StreamId { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId { get; set; }

		/// <summary>
		/// ObjectId may be null, so a file need not point at an object, while ObjectTypeId is
		/// always required.
		/// </summary>
		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? ObjectId { get; set; }

		[Column(Name = "file_name", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string FileName { get; set; }

		[Column(Name = "file_type", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string FileType { get; set; }

		[Column(Name = "ref_name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public string RefName { get; set; }

		[Column(Name = "description", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		/// <summary>
		/// FILESTREAM in the DbType is the SQL Server storage attribute for this column. With
		/// WhenChanged, a changed array adds its original value to the update's WHERE clause, as
		/// the other WhenChanged columns do.
		/// </summary>
		[Column(Name = "file_data", DbType = "VARBINARY(MAX) FILESTREAM", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte[] FileData { get; set; }

		[Column(Name = "checksum", DbType = "VARBINARY(MAX)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public byte[] Checksum { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// ChangeDate and CreateDate use UpdateCheck.Never, so they never take part in conflict
		/// detection, unlike the contact ids next to them.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }
	}// class
}// namespace
