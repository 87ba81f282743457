/*
 * Maps favorite_smartboard rows, pairing a contact id with a smartboard id. Every column uses
 * UpdateCheck.Never, so updates and deletes through LINQ to SQL match the row by its primary key
 * alone.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "favorite_smartboard")]
	public class FavoriteSmartboard : IDataObject, IChangeAndCreateDate
	{
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		[Column(Name = "contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? ContactId { get; set; }

		[Column(Name = "smartboard_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? SmartboardId { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Because of IsDbGenerated, the value set here is left out of the insert, and
		/// AutoSync.OnInsert then reads back the value the database stored.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }

		/// <summary>
		/// Not mapped to a column; it widens Id to long, so Id 42 gives 42, and the conversion can
		/// never overflow.
		/// </summary>
		public long ChangeLogId { get { return Id; } }
	}
}
