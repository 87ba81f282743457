/*
 * Maps a contact_test_access_restriction row to an object through LINQ to SQL column attributes,
 * with a database-generated BIGINT key and create and change audit columns.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "contact_test_access_restriction")]
    public class ContactTestAccessRestriction : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Change logging is keyed on the primary key, so this is 0 until the row has been inserted
        /// and synced.
        /// </summary>
        public Int64 ChangeLogId { get { return Id; } }

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int64 Id { get; set; }

        [Column(Name = "contact_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ContactId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }

        /// <summary>
        /// Unlike the other data columns, this may be null.
        /// </summary>
        [Column(Name = "denormalized_restricted_ids", DbType = "NVARCHAR(MAX)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String DenormalizedRestrictedIds { get; set; }

        /// <summary>
        /// UpdateCheck.Never leaves the audit columns out of concurrency checks on update.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? ChangeContactId { get; set; }

        /// <summary>
        /// The database supplies this value, and it is read back into the object after insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }
    }
}
