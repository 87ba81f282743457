/*
 * Maps a capture_server_synthetic_population row for LINQ to SQL, linking a population id to a
 * machine id with a status and up to two capture server URLs. Id is database-generated and synced
 * back on insert, and ChangeLogId exposes it as a long.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "capture_server_synthetic_population")]
    public class CaptureServerSyntheticPopulation : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Has no Column attribute, so this read-only value is not persisted.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// The SMALLINT and INT ids map to Int16 and Int32, and both are required.
        /// </summary>
        [Column(Name = "synthetic_population_id", DbType = "smallint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16 SyntheticPopulationId { get; set; }

        [Column(Name = "machine_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 MachineId { get; set; }

        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Both URL columns are optional varchar(255), so either can be null; the class does not
        /// check their format.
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
        /// AutoSync.OnInsert without IsDbGenerated: the value on the object is inserted, and the
        /// stored value is then read back into it.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
