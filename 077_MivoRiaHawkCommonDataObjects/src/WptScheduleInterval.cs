/*
 * Maps a row of wpt_schedule_interval to a LINQ to SQL entity pairing an interval index with a
 * folder id, plus creation audit columns. Id and CreateDate are generated by the database.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_schedule_interval")]
    public class WptScheduleInterval : Interfaces.DataObjects.IDataObject, Interfaces.DataObjects.ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true,
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Has AutoSync.OnInsert without IsDbGenerated, so the index set in code is inserted and
        /// then reread, and any change the database makes during insert appears on the object. No
        /// UpdateCheck is given, so this column always joins the conflict check.
        /// </summary>
        [Column(Name = "interval_index", DbType = "SMALLINT", CanBeNull = false,
        AutoSync = AutoSync.OnInsert)]
        public short IntervalIndex { get; set; }

        [Column(Name = "folder_id", DbType = "INT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public int FolderId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME",
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false,
        UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT",
        UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
