/*
 * Maps a row of wpt_test_folder to a LINQ to SQL entity with schedule-related columns:
 * repetitions, day-interval granularity, time zone, start and optional end time, version and
 * status. It implements both IChangeAndCreateDate and ICreateDate, so callers can use it through
 * either audit contract. Only TimeZoneId and StatusTypeId use UpdateCheck.WhenChanged, and every
 * other updatable column uses Never. Concurrent edits to those other columns are not detected, so
 * the last submit wins.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_test_folder")]
    public class WptFolder : Interfaces.DataObjects.IDataObject, Interfaces.DataObjects.IChangeAndCreateDate, Interfaces.DataObjects.ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }
        
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, 
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "version", DbType = "VARCHAR(64)", CanBeNull = true, 
            UpdateCheck = UpdateCheck.Never)]
        public string Version { get; set; }

        /// <summary>
        /// A required column that is separate from the primary key Id.
        /// </summary>
        [Column(Name = "folder_id", DbType = "INT", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public int FolderId { get; set; }

        [Column(Name = "run_repetitions", DbType = "TINYINT", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public byte RunRepetitions { get; set; }

        [Column(Name = "schedule_day_interval_granularity", DbType = "SMALLINT", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public short ScheduleDayIntervalGranularity { get; set; }

        [Column(Name = "timezone_id", DbType = "TINYINT", CanBeNull = false, 
        UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TimeZoneId { get; set; }

        [Column(Name = "start_time", DbType = "DATETIME", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// EndTime may be null; StartTime is required.
        /// </summary>
        [Column(Name = "end_time", DbType = "DATETIME", CanBeNull = true, 
            UpdateCheck = UpdateCheck.Never)]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// The default of 0 is metadata only, and the byte field starts at 0 in any case.
        /// </summary>
        [Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT",
        UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, 
            UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", 
        UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database supplies this on insert and AutoSync rereads it, so a value set in code is
        /// not sent on insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", 
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, 
        UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", 
        UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
