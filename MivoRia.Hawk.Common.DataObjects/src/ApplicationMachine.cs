/*
 * Maps application_machine rows for LINQ to SQL through IChangeAndCreateDate. Each row pairs an
 * application type id with a machine id and adds a status. The Column attributes fully define the
 * mapping, and nothing in this class checks that the referenced ids exist.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;

    using System.Data.Linq.Mapping;

    using Interfaces.DataObjects;

    [Table(Name = "application_machine")]
    public class ApplicationMachine : IChangeAndCreateDate
    {
        #region IChangeAndCreateDate Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "application_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ApplicationTypeId { get; set; }
        [Column(Name = "machine_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int MachineId { get; set; }
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Mapped to CHAR(1) and nullable, so the value is a single character, or null when none is
        /// stored.
        /// </summary>
        [Column(Name = "root_directory_drive_letter", DbType = "CHAR(1)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public char? RootDirectoryDriveLetter { get; set; }
        /// <summary>
        /// Several bit flags share one nullable SMALLINT. Combine or test them with bitwise
        /// operators; null means nothing was stored, which is not the same as 0.
        /// </summary>
        [Column(Name = "partition_type_bit_flags", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PartitionTypeBitFlags { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Both contact columns use UpdateCheck.Never, so they are left out of the optimistic
        /// concurrency check on update.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
