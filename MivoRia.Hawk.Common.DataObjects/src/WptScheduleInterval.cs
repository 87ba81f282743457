/*
 * Maps a row of wpt_schedule_interval for LINQ to SQL, numbering an interval within a folder by a
 * SMALLINT index. The key and create date are generated by the database and synced back on insert.
 * There are no change columns, matching ICreateDate.
 */
#region Imports

using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_schedule_interval")]
    public class WptScheduleInterval : IDataObject, ICreateDate
    {
        #region IDataObject Members

        public long ChangeLogId
        {
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
            IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// With no UpdateCheck set, the index takes the default Always check and is re-read from
        /// the database after insert.
        /// </summary>
        [Column(Name = "interval_index", DbType = "SMALLINT", CanBeNull = false,
            AutoSync = AutoSync.OnInsert)]
        public short IntervalIndex { get; set; }

        [Column(Name = "folder_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int FolderId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
            UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
