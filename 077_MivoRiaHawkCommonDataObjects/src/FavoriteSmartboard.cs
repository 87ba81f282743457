/*
 * Maps one favorite_smartboard row, which pairs a contact id with a smartboard id, onto LINQ to
 * SQL together with audit dates and contact ids, and exposes its key as the change-log id.
 */
using System;
using System.Data.Linq.Mapping;

using Mindbox.Data.Linq;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "favorite_smartboard")]
	public class FavoriteSmartboard : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// The database assigns Id on insert and AutoSync copies it back, so a new object reads 0
		/// until SubmitChanges completes.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, IsPrimaryKey = true)]
		public int Id { get; set; }

		/// <summary>
		/// Every non-key column is marked UpdateCheck.Never, so an update matches the row by Id
		/// alone and overwrites concurrent edits.
		/// </summary>
		[Column(Name = "contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ContactId { get; set; }

		[Column(Name = "smartboard_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? SmartboardId { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// CreateDate is left out of the INSERT and read back afterward, so any value set before
		/// the insert is replaced by the stored one.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// Widens the int key to long for the change log, and returns 0 before an inserted row's Id
		/// has been synced.
		/// </summary>
		public long ChangeLogId { get { return this.Id; } }
	}
}
