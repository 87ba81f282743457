/*
 * Maps associated_synthetic_location_group rows for LINQ to SQL and exposes the referenced
 * SyntheticLocationGroup through a lazily loaded EntityRef keyed by SyntheticLocationGroupId.
 * Creation data only: CreateDate is generated by the database and synced back on insert,
 * CreateContactId comes from the caller.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_synthetic_location_group")]
	public class AssociatedSyntheticLocationGroup : IDataObject, ICreateDate
	{
		/// <summary>
		/// Storage target of the Association attribute; LINQ to SQL loads the group into it on
		/// first access.
		/// </summary>
		private EntityRef<SyntheticLocationGroup> _syntheticLocationGroupRef;

		public long ChangeLogId => Id;

		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id
		{
			get; set;
		}

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId
		{
			get; set;
		}

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public Int64 ObjectId
		{
			get; set;
		}

		/// <summary>
		/// int key, unlike the smallint key on the location table; it is the ThisKey for the
		/// association below.
		/// </summary>
		[Column(Name = "synthetic_location_group_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int SyntheticLocationGroupId
		{
			get; set;
		}

		/// <summary>
		/// No OtherKey is named, so the match is against SyntheticLocationGroup's primary key;
		/// reads and writes go straight through the EntityRef.
		/// </summary>
		[Association(Storage = "_syntheticLocationGroupRef", ThisKey = "SyntheticLocationGroupId")]
		public SyntheticLocationGroup SyntheticLocationGroup
		{
			get { return _syntheticLocationGroupRef.Entity; }
			set { _syntheticLocationGroupRef.Entity = value; }
		}

		[Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
		public DateTime CreateDate
		{
			get; set;
		}

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}

		/// <summary>
		/// Begins with an empty reference so no group is attached before load or assignment.
		/// </summary>
		public AssociatedSyntheticLocationGroup()
		{
			_syntheticLocationGroupRef = default(EntityRef<SyntheticLocationGroup>);
		}
	}
}
