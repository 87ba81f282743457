/*
 * Maps one row of the category table for LINQ to SQL, so a DataContext can query, insert and
 * update categories through these properties. Columns marked UpdateCheck.WhenChanged join the
 * optimistic concurrency check only when modified, while the change and create audit columns are
 * marked Never and are never compared.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "category")]
	public class Category : IDataObject, IChangeAndCreateDate
	{
		#region IDataObject Members

		/// <summary>
		/// Widens the int key to long, so the change log id of a category is simply its Id.
		/// </summary>
		public long ChangeLogId => Id;

		#endregion

		/// <summary>
		/// Assigned by the database; AutoSync.OnInsert copies the new key back into the object
		/// after SubmitChanges inserts it.
		/// </summary>
		[Column(Name = "id", DbType="INT", IsPrimaryKey = true, IsDbGenerated = true
			,AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = false)]
		public int DivisionId { get; set; }

		[Column(Name = "name", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = false)]
		public string Name { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, 
			CanBeNull = false)]
		public byte StatusTypeId { get; set; }

		// IChangeAndCreateDate implementation

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never,
			CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true
			, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never
			, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}
