/*
 * Maps associated_request_header rows for LINQ to SQL, attaching a header type, an optional header
 * name and value, and an optional host pattern to an object given by type id and object id. The
 * key and CreateDate come back from the database on insert; the caller supplies ChangeDate and the
 * contact ids.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_request_header")]
	public class AssociatedRequestHeader : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Not a mapped column; returns Id widened to long.
		/// </summary>
		public long ChangeLogId => Id;

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id
		{
			get; set;
		}

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId
		{
			get; set;
		}

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public long ObjectId
		{
			get; set;
		}

		[Column(Name = "request_header_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte RequestHeaderTypeId
		{
			get; set;
		}

		/// <summary>
		/// NVARCHAR(32) caps the name at 32 characters; the mapping does not shorten longer
		/// strings, so the database decides what happens to them.
		/// </summary>
		[Column(Name = "header_name", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string HeaderName
		{
			get; set;
		}

		[Column(Name = "request_value", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public String RequestValue
		{
			get; set;
		}

		/// <summary>
		/// Nullable like HeaderName and RequestValue, so an empty association can leave all three
		/// text columns NULL.
		/// </summary>
		[Column(Name = "child_host_pattern", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string ChildHostPattern
		{
			get; set;
		}

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime ChangeDate
		{
			get; set;
		}

		/// <summary>
		/// No CanBeNull is given, so nullability follows the int? type and null is stored as SQL
		/// NULL.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get; set;
		}

		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
		public DateTime CreateDate
		{
			get; set;
		}

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get; set;
		}
	}
}
