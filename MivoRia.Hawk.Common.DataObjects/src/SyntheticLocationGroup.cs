/*
 * Maps one synthetic_location_group row for LINQ to SQL, linking it to an optional Division
 * through DivisionId and to its item rows, which refer back through
 * SyntheticLocationGroupItem.SyntheticLocationGroupId. Editable columns are checked for optimistic
 * concurrency only when changed, while the audit columns are never checked.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "synthetic_location_group")]	
	public class SyntheticLocationGroup : IDataObject, IChangeAndCreateDate
	{
		#region IDataObject

		/// <summary>
		/// Widens the database-assigned Id to Int64, so it stays zero until the row has been
		/// inserted and synced back.
		/// </summary>
		public Int64 ChangeLogId { get { return this.Id; } }

		#endregion

		#region Properties

		/// <summary>
		/// After SubmitChanges inserts the row, the database-assigned key is read back into Id.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }

		/// <summary>
		/// Being nullable lets a group exist without a division; the Division association matches
		/// this value against Division's primary key.
		/// </summary>
		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? DivisionId { get; set; }

		EntityRef<Division> _divisionRef = default(EntityRef<Division>);
		[Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
		public Division Division
		{
			get { return _divisionRef.Entity; }
			set { _divisionRef.Entity = value; }
		}

		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }

		[Column(Name = "description", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Description { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }

		/// <summary>
		/// Carries no Column attribute, so LINQ to SQL neither loads nor saves it; callers must
		/// fill it themselves.
		/// </summary>
		public Int32 NodeCount { get; set; }

		[Column(Name = "synthetic_network_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte SyntheticNetworkTypeId { get; set; }

		/// <summary>
		/// Created up front so the getter never returns null; the setter calls Assign to copy the
		/// given items into this same tracked set instead of replacing it.
		/// </summary>
		EntitySet<SyntheticLocationGroupItem> _syntheticLocationGroupItem = new EntitySet<SyntheticLocationGroupItem>();
		[Association(Storage = "_syntheticLocationGroupItem", OtherKey = "SyntheticLocationGroupId")]
		public EntitySet<SyntheticLocationGroupItem> SyntheticLocationGroupItem
		{
			get { return _syntheticLocationGroupItem; }
			set { _syntheticLocationGroupItem.Assign(value); }
		}

		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)] 
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)] 
		public Int32? ChangeContactId { get; set; }
		
		/// <summary>
		/// Filled by the database and read back on insert, so any value set before insert is not
		/// the one kept.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)] 
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }

		#endregion
	}
}
