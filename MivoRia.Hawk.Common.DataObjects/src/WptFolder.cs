/*
 * Maps a row of wpt_test_folder for LINQ to SQL, holding schedule settings for a folder: a version
 * string, a repetition count, a day-interval granularity, a time zone, a start time, an optional
 * end time and a status. The key and create date are generated on insert and synced back; the
 * change date is written as set. ChangeLogId widens the int key for IDataObject.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_test_folder")]
    public class WptFolder : IDataObject, IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Returns Id as a long; 0 until the generated key is synced after insert.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Version, folder id, repetitions, granularity and both times use UpdateCheck.Never, so of
        /// the settings only the time zone and status take part in conflict detection.
        /// </summary>
        [Column(Name = "version", DbType = "VARCHAR(64)", CanBeNull = true,
            UpdateCheck = UpdateCheck.Never)]
        public string Version { get; set; }

        [Column(Name = "folder_id", DbType = "INT", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public int FolderId { get; set; }

        /// <summary>
        /// TINYINT maps to byte, so repetitions range from 0 to 255.
        /// </summary>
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
        public System.DateTime StartTime { get; set; }

        /// <summary>
        /// Nullable end time, so a row may have no end time.
        /// </summary>
        [Column(Name = "end_time", DbType = "DATETIME", CanBeNull = true,
            UpdateCheck = UpdateCheck.Never)]
        public System.DateTime? EndTime { get; set; }

        [Column(Name = "status_type_id", CanBeNull = false,
            DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false,
            UpdateCheck = UpdateCheck.Never)]
        public System.DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT",
           UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
