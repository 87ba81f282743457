/*
 * Maps the synthetic_monitor_package table through LINQ to SQL and links each package to its
 * SyntheticLocation rows through a one-to-many association. The constructor creates the EntitySet
 * before the mapping or any caller touches it, and the AssociatedNodes property reads and refills
 * that same set instead of replacing it. Storage-day counts, network type, per-core job count and
 * monitor flags sit beside audit fields, and CountNodes is a plain property outside the mapping.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "synthetic_monitor_package")]
    public class SyntheticMonitorPackage : IDataObject
    {
        /// <summary>
        /// Backing set for AssociatedNodes; LINQ to SQL finds it by the Storage name given as a
        /// string, so renaming the field breaks the association.
        /// </summary>
        private EntitySet<SyntheticLocation> _associatedNodes;

        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// OtherKey names the SyntheticMonitorPackageId member on SyntheticLocation; with no
        /// ThisKey given, LINQ to SQL matches it against this class's primary key, Id.
        /// </summary>
        [System.Data.Linq.Mapping.Association(Storage = "_associatedNodes", OtherKey = "SyntheticMonitorPackageId")]
        public EntitySet<SyntheticLocation> AssociatedNodes
        {
            get { return _associatedNodes; }
            // Assign replaces the set's contents with the given items but keeps this instance,
            // which stays the one LINQ to SQL tracks through the Storage field.
            set { this._associatedNodes.Assign(value); }
        }

        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "jobs_per_core_other", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? JobsPerCoreOther { get; set; }

        [Column(Name = "monitor_type_bit_flags_other", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MonitorTypeBitFlagsOther { get; set; }

        [Column(Name = "storage_days_capture_data", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short StorageDaysCaptureData { get; set; }

        [Column(Name = "storage_days_report_data", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short StorageDaysReportData { get; set; }

        [Column(Name = "storage_days_waterfall_data", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short StorageDaysWaterfallData { get; set; }
        
        [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte SyntheticNetworkTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Has no Column attribute, so LINQ to SQL neither loads nor saves it; it stays null unless
        /// code sets it.
        /// </summary>
        public int? CountNodes { get; set; }

        public SyntheticMonitorPackage()
        {
            // Without this, the getter would return null and the setter would fail on Assign
            // before any load.
            this._associatedNodes = new EntitySet<SyntheticLocation>();
        }
    }
}
