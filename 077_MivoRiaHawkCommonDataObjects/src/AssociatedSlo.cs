/*
 * Maps associated_slo rows for LINQ to SQL, linking an SLO id and a status type to an object given
 * by type id and object id. It implements none of the data-object interfaces and has no
 * ChangeLogId, and only Id is generated by the database, so both dates must be filled in by the
 * caller.
 */
using System;

using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_slo")]
	public class AssociatedSlo
	{
		/// <summary>
		/// bigint key held as long; AutoSync.OnInsert writes the generated value back after insert.
		/// </summary>
		[Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public long Id
		{
			get; set;
		}

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId
		{
			get; set;
		}

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public Int64 ObjectId
		{
			get; set;
		}

		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte StatusTypeId
		{
			get; set;
		}

		[Column(Name = "slo_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int SloId
		{
			get; set;
		}

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime ChangeDate
		{
			get; set;
		}

		/// <summary>
		/// Contact ids here use WhenChanged, so an edited value joins the update's conflict check.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId
		{
			get; set;
		}

		/// <summary>
		/// Not marked as database-generated, so the property value is inserted as-is and must be
		/// set first.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime CreateDate
		{
			get; set;
		}

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId
		{
			get; set;
		}
	}
}
