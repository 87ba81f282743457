/*
 * Maps the internet_service_region table, with a one-byte database-generated Id, a name and a
 * description.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "internet_service_region" )]
	public class InternetServiceRegion : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public byte Id { get; set; }

		[Column( Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name { get; set; }

		[Column( Name = "description", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Description { get; set; }

		[Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }
		/// <summary>
		/// The properties from ChangeDate through ChangeLogId have no Column attribute. They live
		/// only in memory and are never read from or written to the table. ChangeLogId widens the
		/// byte Id to long.
		/// </summary>
		public DateTime ChangeDate { get; set; }
		public int? ChangeContactId { get; set; }
		public int? CreateContactId { get; set; }
		public long ChangeLogId { get { return Id; } }
	}
}
