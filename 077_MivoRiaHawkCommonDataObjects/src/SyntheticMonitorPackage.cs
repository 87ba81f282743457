/*
 * Maps two LINQ to SQL entities. One is a row of synthetic_monitor_package. The other is a row of
 * synthetic_monitor_package_set_association, which pairs a monitor set id with a package id. The
 * package class also carries a one-to-many association to SyntheticLocation rows whose
 * SyntheticMonitorPackageId matches its Id, held in an EntitySet that the constructor creates.
 * Database-generated Id values are copied back after insert, and ChangeLogId exposes each Id
 * widened to long. Most mapped columns join optimistic concurrency checks only when changed, while
 * the change and create dates never do.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_monitor_package")]
	public class SyntheticMonitorPackage : IDataObject
	{

	    /// <summary>
	    /// The association writes through this field directly because Storage names it, so LINQ to
	    /// SQL loads nodes here without calling the property setter; it must exist before any load
	    /// or assignment.
	    /// </summary>
	    private EntitySet<SyntheticLocation> _associatedNodes;

	    /// <summary>
	    /// Returns Id widened to long, so Id 42 gives 42L; it has no column mapping, so nothing is
	    /// stored for it.
	    /// </summary>
	    public long ChangeLogId
	    {
	        get { return Id; }
	    }

        /// <summary>
        /// The database fills this key, and AutoSync.OnInsert copies the generated value back into
        /// the property once SubmitChanges inserts the row.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id {get; set;}

        /// <summary>
        /// With no ThisKey given, the primary key Id is matched against
        /// SyntheticLocation.SyntheticMonitorPackageId, giving the location rows that point at this
        /// package.
        /// </summary>
        [Association(Storage = "_associatedNodes", OtherKey = "SyntheticMonitorPackageId")]
        public EntitySet<SyntheticLocation> AssociatedNodes
        {
            get
            {
                return this._associatedNodes;
            }
            set
            {
                // Assign replaces the contents of the existing set instead of swapping the
                // instance, so the field keeps the object LINQ to SQL tracks; without the
                // constructor's set this would throw NullReferenceException.
                this._associatedNodes.Assign(value);
            }
        }

		/// <summary>
		/// With WhenChanged, the original value is added to the update's WHERE clause only if this
		/// property was modified, so an untouched column can't cause a conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? ObjectTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ObjectId
		{
			get;
			set;
		}

		/// <summary>
		/// CanBeNull=false marks the column non-nullable to LINQ to SQL, and NVARCHAR(128) bounds
		/// it to 128 characters in the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="jobs_per_core_other", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte? JobsPerCoreOther { get; set; }

		/// <summary>
		/// BIGINT matches a 64-bit long, so up to 64 flag bits fit; null is stored as NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_bit_flags_other", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? MonitorTypeBitFlagsOther { get; set; }

		/// <summary>
		/// SMALLINT maps to short, so each storage-days value ranges from -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="storage_days_capture_data", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short StorageDaysCaptureData { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="storage_days_report_data", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short StorageDaysReportData { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="storage_days_waterfall_data", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public short StorageDaysWaterfallData { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_network_type_id", DbType="TINYINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public byte SyntheticNetworkTypeId { get; set; }

		/// <summary>
		/// UpdateCheck.Never keeps this date out of concurrency checks, so a differing stored value
		/// does not make an update fail.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

	    /// <summary>
	    /// This property has no Column attribute, so LINQ to SQL neither loads nor saves it, and it
	    /// stays null unless code sets it.
	    /// </summary>
	    public int? CountNodes { get; set; }

        public SyntheticMonitorPackage()
        {
            // Creates the set that both the association and the AssociatedNodes accessors rely on.
            this._associatedNodes = new EntitySet<SyntheticLocation>();
        }
	}

	#region syntheticMonitorPackageSetAssociation

	/// <summary>
	/// Each link row pairs one monitor set id with one package id, and both are non-nullable ints.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="synthetic_monitor_package_set_association")]
	public class SyntheticMonitorPackageSetAssociation : IDataObject
	{
	    public long ChangeLogId
	    {
	        // Same widening as on the package: Id returned as long.
	        get { return Id; }
	    }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id {get; set;}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_monitor_set_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int SyntheticMonitorSetId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_monitor_package_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int SyntheticMonitorPackageId { get; set; }

		/// <summary>
		/// The dates skip concurrency checks, while the contact ids below are checked only when
		/// changed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }

	}

	#endregion
}
