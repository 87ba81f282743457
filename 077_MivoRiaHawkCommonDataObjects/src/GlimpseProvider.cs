/*
 * Maps a glimpse_provider row that holds a provider name with audit dates and contact ids, and
 * uses its key as the change-log id.
 */
using System;
using System.Data.Linq.Mapping;

using Mindbox.Data.Linq;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_provider")]
	public class GlimpseProvider : IDataObject, IChangeAndCreateDate
	{
		#region Interface IDataObject members

		public long ChangeLogId
		{
			// Returns 0 until an inserted row's Id is synced back.
			get { return this.Id; }
		}
		#endregion

		[Column(Name = "id", DbType = "INT", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, IsPrimaryKey = true)]
		public int Id { get; set; }

		/// <summary>
		/// Name is the only column checked WhenChanged; all audit columns use Never.
		/// </summary>
		[Column(Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// CreateDate is not database-generated, so the value set in code is inserted, and then
		/// AutoSync reads the stored value back into the object.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}// class
}// namespace
