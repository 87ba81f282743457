/*
 * Maps each row of associated_glimpse_license, recording a quantity of a package assigned to an
 * object of a given type. Id and CreateDate are generated by the database and read back on insert.
 * ChangeDate and both contact ids come from the object and are kept out of concurrency checks.
 * ChangeLogId exposes the int key as a long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_glimpse_license")]
    public class AssociatedGlimpseLicense : IDataObject, IChangeAndCreateDate
    {
        /// <inheritdoc />
        public long ChangeLogId => Id;

        #region Public Properties
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 ObjectId { get; set; }

        [Column(Name = "package_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 PackageId { get; set; }

        /// <summary>
        /// TINYINT and byte both hold 0 to 255, so a larger quantity cannot be stored in this
        /// column.
        /// </summary>
        [Column(Name = "quantity", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Quantity { get; set; }

        /// <summary>
        /// Not database generated, so the caller supplies it on insert and on every update. A
        /// change to it never triggers a conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
        #endregion
    }
}
