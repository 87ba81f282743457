/*
 * Maps one row of contact_test_expiration_status for LINQ to SQL. Each row pairs a contact and a
 * test with an email address and a nullable expiration status. The database assigns Id on insert
 * and the value is copied back to the object, and ChangeLogId exposes that same Id widened to
 * long.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "contact_test_expiration_status")] 
	public class ContactTestExpirationStatus : IDataObject
	{
 		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

 		[Column(Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int ContactId { get; set; }

 		[Column(Name = "test_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public long TestId { get; set; }

		/// <summary>
		/// Not mapped to any column. It reads Id, so it stays 0 until an insert has synced back the
		/// generated key.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

 		[Column(Name = "email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Email { get; set; }

 		[Column(Name = "expiration_status_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ExpirationStatusTypeId { get; set; }

 		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

	}
}
