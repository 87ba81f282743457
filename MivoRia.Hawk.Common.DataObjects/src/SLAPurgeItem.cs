/*
 * Maps a named sla_purge_item for a division, which holds a time interval with a reason, flags and
 * a status, plus the sla_purge_item_match rows that point back to it through SLAPurgeItemId. The
 * constructor creates the EntitySet that holds those matches, the mapper fills that set when the
 * item is loaded, and the setter copies a given set into the same instance. Id and CreateDate come
 * from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "sla_purge_item")]
    public class SLAPurgeItem : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public SLAPurgeItem()
        {
            // Creating the set here means AssociatedPurgeObjects is never null, even on an
            // instance built in code before anything is loaded.
            _associatedSLAPurgeItems = new EntitySet<SLAPurgeItemMatch>();
        }

        #region IDataObject

        public long ChangeLogId { get { return Id; } }

        #endregion

        #region Entity Columns

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "division_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "reason", DbType = "nvarchar(1023)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Reason { get; set; }

        /// <summary>
        /// Both interval bounds are required, but nothing here checks that IntervalStart comes
        /// before IntervalEnd.
        /// </summary>
        [Column(Name = "interval_start", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime IntervalStart { get; set; }

        [Column(Name = "interval_end", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime IntervalEnd { get; set; }

        [Column(Name = "sla_purge_item_bit_flags", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte SLAPurgeItemBitFlags { get; set; }

        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", IsDbGenerated = true, DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion

        #region Associations

        /// <summary>
        /// The Association's Storage names this field by string, so renaming it breaks the loading
        /// of the matches.
        /// </summary>
        private EntitySet<SLAPurgeItemMatch> _associatedSLAPurgeItems;

        [Association(Storage = "_associatedSLAPurgeItems", ThisKey = "Id", OtherKey = "SLAPurgeItemId")]
        public EntitySet<SLAPurgeItemMatch> AssociatedPurgeObjects
        {
            get { return _associatedSLAPurgeItems; }
            // Assign replaces the contents of the existing set instead of swapping the field, so
            // the instance the mapper tracks stays the same.
            set { _associatedSLAPurgeItems.Assign(value); }
        }
        #endregion
    }
}
