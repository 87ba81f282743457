/*
 * Maps rows of synthetic_monitor_package_set_association through LINQ to SQL, each pairing one
 * SyntheticMonitorSet id with one SyntheticMonitorPackage id, with change and create audit fields.
 * No association attributes are declared, so both ids are plain int columns that calling code must
 * join itself.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "synthetic_monitor_package_set_association")]
    public class SyntheticMonitorPackageSetAssociation : IDataObject
    {
        /// <summary>
        /// Not mapped; returns the database-generated int id widened to long.
        /// </summary>
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "synthetic_monitor_set_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int SyntheticMonitorSetId { get; set; }

        [Column(Name = "synthetic_monitor_package_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int SyntheticMonitorPackageId { get; set; }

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
