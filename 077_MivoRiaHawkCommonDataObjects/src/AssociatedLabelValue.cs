/*
 * Maps each row of associated_label_value, attaching a label value to an object of a given type.
 * The class also carries change and creation columns but implements only IDataObject, not the date
 * interfaces used by the sibling classes. The database generates Id and CreateDate on insert.
 * ChangeLogId returns the key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_label_value")]
    public class AssociatedLabelValue : IDataObject
    {
        /// <inheritdoc />
        public long ChangeLogId => Id;

        #region Public Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "label_value_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 LabelValueId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId { get; set; }

        /// <summary>
        /// Unlike the other audit columns, ChangeDate uses WhenChanged. An update that sets a new
        /// date therefore compares the previously loaded date with the stored row and fails on a
        /// mismatch.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// CanBeNull is stated explicitly here. It agrees with the nullable int, so a change can be
        /// recorded without a contact.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
