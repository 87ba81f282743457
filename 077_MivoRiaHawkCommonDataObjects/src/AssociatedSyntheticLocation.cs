/*
 * Maps associated_synthetic_location rows for LINQ to SQL and exposes the referenced
 * SyntheticLocation through a lazily loaded EntityRef keyed by SyntheticLocationId. Only creation
 * data is kept: CreateDate comes from the database and CreateContactId from the caller.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_synthetic_location")]
	public class AssociatedSyntheticLocation : IDataObject, ICreateDate
	{
		/// <summary>
		/// Backing store named in the Association attribute; the DataContext fills it when the
		/// related entity is first read.
		/// </summary>
		private EntityRef<SyntheticLocation> _syntheticLocationRef;
		public long ChangeLogId => Id;

		[Column(Name = "id", IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT", AutoSync = AutoSync.OnInsert)]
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
		public long ObjectId
		{
			get; set;
		}

		/// <summary>
		/// smallint key held as short, so only -32768 to 32767 fit; it is the ThisKey of the
		/// association below.
		/// </summary>
		[Column(Name = "synthetic_location_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public short SyntheticLocationId
		{
			get; set;
		}

		/// <summary>
		/// With no OtherKey given, SyntheticLocationId is matched against the primary key of
		/// SyntheticLocation.
		/// </summary>
		[Association(Storage = "_syntheticLocationRef", ThisKey = "SyntheticLocationId")]
		public SyntheticLocation SyntheticLocation
		{
			get { return _syntheticLocationRef.Entity; }
			set { _syntheticLocationRef.Entity = value; }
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
		/// Starts with an empty reference, so nothing is attached until the DataContext loads it or
		/// a value is assigned.
		/// </summary>
		public AssociatedSyntheticLocation()
		{
			_syntheticLocationRef = default(EntityRef<SyntheticLocation>);
		}
	}
}
