/*
 * Maps one row of certificate_data for LINQ to SQL: a named byte array with a type, a flags value
 * and an effective and expiration date, optionally tied to an object by object type id and object
 * id. Id and CreateDate come from the database on insert, and ChangeLogId reuses Id.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "certificate_data")]
	public class CertificateData : IDataObject, IChangeAndCreateDate
	{
		#region IDataObject Members

		public long ChangeLogId => Id;

		#endregion

		[Column(Name = "id", DbType="INT", IsPrimaryKey = true, IsDbGenerated = true
			, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Nullable together with ObjectId, so a certificate row can exist without pointing at any
		/// object.
		/// </summary>
		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = true)]
		public byte? ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = true)]
		public long? ObjectId { get; set; }

		[Column(Name = "certificate_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = false)]
		public byte CertificateTypeId { get; set; }

		/// <summary>
		/// Mapped as one non-nullable VARBINARY(max) column, so the whole byte array is stored and
		/// loaded as a single value.
		/// </summary>
		[Column(Name = "binary_data", DbType = "VARBINARY(max)", UpdateCheck = UpdateCheck.WhenChanged,
			CanBeNull = false)]
		public byte[] BinaryData { get; set; }

		[Column(Name = "name", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged,
			CanBeNull = false)]
		public string Name { get; set; }

		[Column(Name = "certificate_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged,
			CanBeNull = false)]
		public long CertificateFlags { get; set; }

		/// <summary>
		/// Effective and expiration dates use UpdateCheck.Never, so a concurrent change to either
		/// never causes a ChangeConflictException when this row is updated.
		/// </summary>
		[Column(Name = "effective_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never,
			CanBeNull = false)]
		public DateTime EffectiveDate { get; set; }

		[Column(Name = "expiration_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never,
			CanBeNull = false)]
		public DateTime ExpirationDate { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never,
			CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }


		/// <summary>
		/// Filled by the database at insert and read back through AutoSync.OnInsert; a value set
		/// here before the insert is not sent.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true
			, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never
			, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

	}
}
