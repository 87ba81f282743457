/*
 * Maps one row of associated_alert_group for LINQ to SQL, linking an alert group to an optional
 * object, an optional object type and an optional set of monitor type flags. The database assigns
 * Id on insert and writes it back, and ChangeLogId reads that same Id, so it only has meaning once
 * the insert has been submitted.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_alert_group")]
    public class AssociatedAlertGroup : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region IDataObject

        /// <summary>
        /// Widens the int Id to long, which returns 0 until Id is set or synced back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        #endregion

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "alert_group_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AlertGroupId { get; set; }

        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        /// <summary>
        /// The flag set is nullable, so NULL and 0 are stored differently and code that reads it
        /// must handle both.
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? MonitorTypeBitFlags { get; set; }

        /// <summary>
        /// The change and create columns use UpdateCheck.Never, so they stay out of the concurrency
        /// check, and two saves that differ only here do not conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
