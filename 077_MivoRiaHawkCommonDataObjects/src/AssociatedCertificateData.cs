/*
 * Maps each row of the associated_certificate_data table to an object through LINQ to SQL
 * attributes. Each row links a certificate data record to an object type, with an optional object
 * id and an optional division id. The database generates Id and CreateDate, and both are read back
 * after insert. ChangeLogId returns the int key widened to long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System.Data.Linq.Mapping;
    using System;

    [Table(Name = "associated_certificate_data")]
    public class AssociatedCertificateData : IDataObject, ICreateDate
    {
        /// <inheritdoc />
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true,
            AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Nullable, so a row can leave ObjectId and DivisionId empty and carry only the type and
        /// the certificate data id.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? ObjectId { get; set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? DivisionId { get; set; }

        [Column(Name = "certificate_data_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 CertificateDataId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert,
            UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Kept out of concurrency checks, so changing it never causes an update conflict.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
    }
}
