/*
 * Maps authentication rows for LINQ to SQL, linking a division, an object given by type id and
 * object id, a status and an authentication type to an alias and binary credential columns. Only
 * Id is generated by the database; both dates and both contact ids are inserted from the
 * properties, so CreateDate must be filled in by the caller here.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name = "authentication")]
	public class Authentication : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Unmapped; returns Id widened to long.
		/// </summary>
		public long ChangeLogId => Id;

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = global::System.Data.Linq.Mapping.AutoSync.OnInsert)]
		public int Id
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "division_id", DbType = "int", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public int DivisionId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "object_type_id", DbType = "tinyint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "object_id", DbType = "bigint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public long ObjectId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "status_type_id", DbType = "tinyint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "authentication_type_id", DbType = "tinyint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte AuthenticationTypeId
		{
			get; set;
		}

		/// <summary>
		/// Non-nullable NVARCHAR(128), so a null alias cannot be stored and longer text exceeds the
		/// column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "authentication_alias", DbType = "nvarchar(128)", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public string AuthenticationAlias
		{
			get; set;
		}

		/// <summary>
		/// Held as raw bytes up to 2064 long and nullable; the mapping does no conversion, so
		/// callers supply and read the bytes as stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "authentication_username", DbType = "varbinary(2064)", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = true)]
		public byte[] AuthenticationUsername
		{
			get; set;
		}

		/// <summary>
		/// Same size as the username column but non-nullable, so a row cannot be inserted with a
		/// null array.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "authentication_password", DbType = "varbinary(2064)", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte[] AuthenticationPassword
		{
			get; set;
		}

		/// <summary>
		/// Optional binary value of at most 64 bytes.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "authentication_key", DbType = "varbinary(64)", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = true)]
		public byte[] AuthenticationKey
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "change_date", DbType = "datetime", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = false)]
		public global::System.DateTime ChangeDate
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "change_contact_id", DbType = "int", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = true)]
		public Nullable<int> ChangeContactId
		{
			get; set;
		}

		/// <summary>
		/// Not database-generated here, unlike CreateDate on the other associated tables, so the
		/// caller must set it; the default DateTime lies below the lower bound of SQL datetime.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_date", DbType = "datetime", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = false)]
		public global::System.DateTime CreateDate
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_contact_id", DbType = "int", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = true)]
		public Nullable<int> CreateContactId
		{
			get; set;
		}
	}
}
