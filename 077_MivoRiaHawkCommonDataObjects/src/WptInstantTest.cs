/*
 * Maps a row of wpt_instant_test to a LINQ to SQL entity holding only a status, an owning division
 * and creation audit data. Id and CreateDate are generated by the database and reread after
 * insert.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "wpt_instant_test")]
    public class WptInstantTest : Interfaces.DataObjects.IDataObject, Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// Id widened to long so it can serve as the change-log key.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true,
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "status_type_id", CanBeNull = false, DbType = "TINYINT",
        UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME",
        IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false,
        UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Nullable and excluded from conflict checks.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT",
        UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// A required division that joins the concurrency check only when it has changed.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false,
        UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }
    }
}
