/*
 * Maps one row of synthetic_monitor_set through LINQ to SQL: a named set with a status, monitor
 * type bit flags, jobs per core, optional set flags and an optional network type, plus change and
 * create audit fields. It declares no association, so its links to packages exist only as
 * SyntheticMonitorPackageSetAssociation rows whose SyntheticMonitorSetId holds this Id.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "synthetic_monitor_set")]
    public class SyntheticMonitorSet : IDataObject
    {
        public long ChangeLogId => Id;
        
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// A required 64-bit flags value, unlike the nullable MonitorTypeBitFlagsOther column on
        /// packages.
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags { get; set; }

        [Column(Name = "jobs_per_core", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte JobsPerCore { get; set; }

        /// <summary>
        /// Nullable, so a null column and a value of 0 stay distinct on the object.
        /// </summary>
        [Column(Name = "monior_set_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MoniorSetBitFlags { get; set; }

        /// <summary>
        /// Nullable here, while SyntheticMonitorPackage maps its SyntheticNetworkTypeId to a
        /// non-nullable byte.
        /// </summary>
        [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? SyntheticNetworkTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
