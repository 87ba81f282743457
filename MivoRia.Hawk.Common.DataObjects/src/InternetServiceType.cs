/*
 * Maps the internet_service_type table: a one-byte database-generated Id, a name, a description, a
 * required category id and an IsCustom flag. ChangeLogId widens Id to long.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "internet_service_type" )]
	public class InternetServiceType : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		public long ChangeLogId { get { return Id; } }
		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public byte Id { get; set; }

		[Column( Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name { get; set; }

		[Column( Name = "description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Description { get; set; }

		/// <summary>
		/// UpdateCheck.Never keeps the category id out of the concurrency check on updates,
		/// although a changed value is still written.
		/// </summary>
		[Column( Name = "internet_service_category_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public byte InternetServiceCategoryId { get; set; }

		/// <summary>
		/// SQL BIT maps to bool; the column is required, so a new object saves false unless the
		/// caller sets it.
		/// </summary>
		[Column( Name = "is_custom", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public bool IsCustom { get; set; }

		[Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }
		/// <summary>
		/// These three properties have no Column attribute, so they exist only in memory and
		/// nothing from them reaches the table.
		/// </summary>
		public DateTime ChangeDate { get; set; }
		public int? ChangeContactId { get; set; }
		public int? CreateContactId { get; set; }
	}
}
