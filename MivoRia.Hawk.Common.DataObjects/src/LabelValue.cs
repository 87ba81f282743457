/*
 * Maps one label_value row for LINQ to SQL: a named value under a label key, with change and
 * create audit columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "label_value")]
	public class LabelValue : IDataObject
	{
		#region IDataObject Members
		/// <summary>
		/// Returns the int key widened to long.
		/// </summary>
		public long ChangeLogId { get { return Id; } }
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		/// <summary>
		/// The property name differs from its column: LINQ queries use LabelKeyId, while the
		/// generated SQL reads and writes label_id. No association is mapped, so the LabelKey row
		/// must be fetched separately.
		/// </summary>
		[Column(Name = "label_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int LabelKeyId { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
		#endregion
	}
}
