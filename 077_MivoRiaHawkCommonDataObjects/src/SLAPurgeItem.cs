namespace MivoRia.Hawk.Common.DataObjects
{
	using System;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	/// <summary>
	/// An SlaPurgeItem Entity
	/// </summary>
	[Table(Name = "sla_purge_item")]
	public class SLAPurgeItem : IDataObject, IChangeAndCreateDate
	{
		/// <summary>
		/// Backing store for the AssociatedPurgeObjects association; the mapping reads and writes
		/// this field through Storage, so renaming it breaks the association.
		/// </summary>
		private EntitySet<SLAPurgeItemMatch> _associatedSLAPurgeItems;
		/// <summary>
		/// Initializes a new instance of the <see cref="SLAPurgeItem"/> class.
		/// </summary>
		public SLAPurgeItem()
		{
			// Created up front so AssociatedPurgeObjects never returns null and a new item can
			// collect matches before it is first saved.
			this._associatedSLAPurgeItems = new EntitySet<SLAPurgeItemMatch>();
		}

		/// <summary>
		/// Gets the ChangeLogId.
		/// </summary>
		public long ChangeLogId
		{
			// The change log key widens the int Id to long, so it stays 0 until the insert fills
			// Id in through AutoSync.
			get
			{
				// Id is database generated, so before SubmitChanges this is 0 for every new item
				// and cannot tell unsaved items apart.
				return Id;
			}
		}


		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		[Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the DivisionId.
		/// </summary>
		[Column(Name = "division_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int DivisionId { get; set; }

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		[Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Reason.
		/// </summary>
		[Column(Name = "reason", DbType = "nvarchar(1023)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public string Reason { get; set; }

		/// <summary>
		/// Gets or sets the IntervalStart.
		/// </summary>
		[Column(Name = "interval_start", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime IntervalStart { get; set; }

		/// <summary>
		/// Gets or sets the IntervalEnd.
		/// </summary>
		[Column(Name = "interval_end", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime IntervalEnd { get; set; }

		/// <summary>
		/// Gets or sets the SLAPurgeItemBitFlags.
		/// </summary>
		[Column(Name = "sla_purge_item_bit_flags", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte SLAPurgeItemBitFlags { get; set; }

		/// <summary>
		/// Gets or sets the StatusTypeId.
		/// </summary>
		[Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Gets or sets the ChangeDate.
		/// </summary>
		[Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// Gets or sets the ChangeContactId.
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Gets or sets the CreateDate.
		/// </summary>
		[Column(Name = "create_date", IsDbGenerated = true, DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// Gets or sets the CreateContactId.
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// Gets or sets the AssociatedPurgeObjects.
		/// </summary>
		[Association(Storage = "_associatedSLAPurgeItems", ThisKey = "Id", OtherKey = "SLAPurgeItemId")]
		public EntitySet<SLAPurgeItemMatch> AssociatedPurgeObjects
		{
			// Returns the live set, so adding to or removing from it is tracked against this item
			// rather than against a copy.
			get { return this._associatedSLAPurgeItems; }
			// Assign copies the given matches into the existing set instead of replacing it; the
			// set keeps its tracking and a null value is never stored in the field.
			set { this._associatedSLAPurgeItems.Assign(value); }
		}
	}
}
