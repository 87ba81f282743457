/*
 * Maps rows of the data_view_dimension table for LINQ to SQL, each row tying a dimension code and
 * optional associated id, key, flag values and filter text to one DataView. The parent DataView is
 * reached lazily through an EntityRef keyed by DataViewId, while audit columns record who created
 * and last changed the row. ChangeLogId exposes the 64-bit primary key for change logging, and the
 * database assigns both Id and CreateDate on insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	[Table( Name = "data_view_dimension" )]
	public class DataViewDimension : IChangeAndCreateDate, ICreateDate, IDataObject
	{
		/// <summary>
		/// Backing store named by the Association attribute on DataView; LINQ to SQL fills it when
		/// the related DataView is first read.
		/// </summary>
		private EntityRef<DataView> _dataViewRef;

    public long ChangeLogId
    {
      get
      {
        return Id;
      }
    }

		public DataViewDimension()
		{
			this._dataViewRef = default( EntityRef<DataView> );
		}

		#region Fields
		/// <summary>
		/// The database generates this key, and AutoSync.OnInsert copies the new value back into
		/// the object after SubmitChanges inserts the row.
		/// </summary>
		[Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public long Id {
			get;
			set;
		}

		[Column(Name = "data_view_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int DataViewId {
			get;
			set;
		}

		[Association( Storage = "_dataViewRef", ThisKey = "DataViewId" )]
		public DataView DataView {
			get {
				return this._dataViewRef.Entity;
			}
			set {
				this._dataViewRef.Entity = value;
			}
		}

		[Column(Name = "dimension_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short DimensionId {
			get;
			set;
		}

		[Column(Name = "associated_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? AssociatedId {
			get;
			set;
		}

		[Column(Name = "associated_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string AssociatedKey {
			get;
			set;
		}

		[Column(Name = "dimension_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? DimensionFlags {
			get;
			set;
		}

		[Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? RegexFlags {
			get;
			set;
		}

		[Column(Name = "replacement_filter_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ReplacementFilterFlags {
			get;
			set;
		}

		[Column(Name = "denormalized_filter", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string DenormalizedFilter {
			get;
			set;
		}

		#region IChangeAndCreateDate Members
		/// <summary>
		/// UpdateCheck.Never keeps the audit columns out of the optimistic concurrency comparison,
		/// so an update is not rejected only because these values differ in the database.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate {
			get;
			set;
		}

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId {
			get;
			set;
		}

		/// <summary>
		/// Filled by the database on insert and read back into this property afterwards.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public DateTime CreateDate {
			get;
			set;
		}

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId {
			get;
			set;
		}
		#endregion

		#endregion Fields
	}
}
