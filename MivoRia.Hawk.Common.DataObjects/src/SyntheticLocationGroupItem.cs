/*
 * Maps one synthetic_location_group_item row for LINQ to SQL, with each row tied to a single group
 * by SyntheticLocationGroupId. Its member is named by the ObjectId and ObjectTypeId pair. The row
 * carries no navigation property back to its group.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "synthetic_location_group_item")]
	public class SyntheticLocationGroupItem : IChangeAndCreateDate
	{
		#region Properties

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		/// <summary>
		/// Not nullable, so every item must have a group id before insert; the group's item set is
		/// matched on this column.
		/// </summary>
		[Column(Name = "synthetic_location_group_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 SyntheticLocationGroupId { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }

		/// <summary>
		/// Set by the database and synced back only on insert.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
				
		/// <summary>
		/// Read together with ObjectTypeId, since the id alone does not say which kind of object it
		/// names.
		/// </summary>
		[Column(Name = "object_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 ObjectId { get; set; }

		[Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte ObjectTypeId { get; set; }

		#endregion
	}
}
