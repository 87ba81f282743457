/*
 * Maps one row of the certificate_data table for LINQ to SQL. A row holds a certificate's bytes
 * with its name, type, flags and validity dates, and can be tied to another object by type and id.
 * The database assigns Id and CreateDate on insert, and both are read back afterwards. ChangeLogId
 * exposes Id widened to long for IDataObject.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "certificate_data" )]
    public class CertificateData : IDataObject , IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Has no Column attribute, so it is not mapped to the table; an Id of 42 yields 42L.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
        /// <summary>
        /// Because the database generates it, Id is left out of the INSERT and filled in from the
        /// new row once SubmitChanges finishes.
        /// </summary>
        [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public int Id { get; set; }
        [Column( Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? ObjectTypeId { get; set; }
        [Column( Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public long? ObjectId { get; set; }
        [Column( Name = "certificate_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte CertificateTypeId { get; set; }
        [Column( Name = "binary_data", DbType = "VARBINARY(max)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte[] BinaryData { get; set; }
        [Column( Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string Name { get; set; }
        [Column( Name = "certificate_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long CertificateFlags { get; set; }
        /// <summary>
        /// UpdateCheck.Never keeps both dates out of the optimistic-concurrency check, so a
        /// concurrent edit to them alone raises no conflict.
        /// </summary>
        [Column( Name = "effective_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime EffectiveDate { get; set; }
	    [Column( Name = "expiration_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ExpirationDate { get; set; }

        #endregion

        #region IChangeAndCreateDate Members

        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// A value set before insert is not written, because the database fills the column and
        /// AutoSync copies it back into the property.
        /// </summary>
        [Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
