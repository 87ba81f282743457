/*
 * Maps one row of capture_server_synthetic_population, pairing a smallint synthetic population id
 * with an int machine id, a status and two optional URLs. Id is generated by the database and read
 * back on insert, and ChangeLogId returns it widened to long.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "capture_server_synthetic_population")]
    public class CaptureServerSyntheticPopulation : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// smallint maps to short, so ids above 32767 cannot be stored.
        /// </summary>
        [Column(Name = "synthetic_population_id", DbType = "smallint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short SyntheticPopulationId { get; set; }

        [Column(Name = "machine_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int MachineId { get; set; }

        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Both URL columns may be null and hold at most 255 characters.
        /// </summary>
        [Column(Name = "capture_server_url", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string CaptureServerUrl { get; set; }

        [Column(Name = "backup_capture_server_url", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string BackupCaptureServerUrl { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Not marked IsDbGenerated, so the value the caller sets is inserted. AutoSync.OnInsert
        /// then has LINQ to SQL read the stored value back after the insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
