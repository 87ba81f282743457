/*
 * LINQ to SQL entity for one row of application_version. Id is not generated by the database, so
 * the caller must set it before insert. The version-type column is nullable in the table but is
 * exposed as a plain byte, through a private mapped property that shares one nullable field with
 * the public one. ChangeLogId widens the int key to long.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "application_version")]
	public class ApplicationVersion : IDataObject
	{
		public ApplicationVersion() { }

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = false)]
		public int Id { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ObjectId { get; set; }

		[Column(Name = "application_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16 ApplicationTypeId { get; set; }

		[Column(Name = "version", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Version { get; set; }

		/// <summary>
		/// The column allows null; it is loaded through a nullable member and the property reads a
		/// null as the default byte value.
		/// </summary>
		public byte ApplicationVersionType
		{
			get { return _applicationVersionType.GetValueOrDefault(); }
			set { _applicationVersionType = value; }
		}

		/// <summary>
		/// Starts at 0, so a new object inserts 0 rather than null unless a caller assigns a value.
		/// </summary>
		private byte? _applicationVersionType = 0;

		/// <summary>
		/// Private so callers only see the byte form, while LINQ to SQL can still read and write a
		/// database null here.
		/// </summary>
		[Column(Name = "application_version_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		private byte? ApplicationVersionTypeValue
		{
			get { return _applicationVersionType; }
			set { _applicationVersionType = value; }
		}

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// The server fills this on insert and AutoSync copies it back; UpdateCheck.Never keeps it
		/// out of the concurrency check on update.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		public long ChangeLogId { get { return Id; } }
	}

}//end namespace
