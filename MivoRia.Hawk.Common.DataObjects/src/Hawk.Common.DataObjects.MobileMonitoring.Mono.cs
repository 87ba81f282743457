/*
 * Maps three database tables to classes for LINQ to SQL, which reads the Table and Column
 * attributes to build queries, inserts and updates. AssociatedModel and Model implement
 * IDataObject and IChangeAndCreateDate and expose their key as ChangeLogId, widened to long.
 * GlimpseProviderProduct implements neither interface. Columns marked UpdateCheck.Never, such as
 * the change and create audit fields, are left out of the optimistic concurrency check on update
 * and delete. WhenChanged columns join that check only when the object has modified them.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_model")]
    public class AssociatedModel : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Derived from Id, so it reads 0 until an insert has been submitted and AutoSync.OnInsert
        /// has copied the database-generated key back into Id.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "int", IsDbGenerated = true, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Stored as smallint, the same type as Model.Id, so values are limited to -32,768 through
        /// 32,767.
        /// </summary>
        [Column(Name = "model_id", DbType = "smallint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ModelId { get; set; }

        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "bigint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// IsDbGenerated keeps this column out of the INSERT, so a value set on the object
        /// beforehand is not sent; the database fills it, and AutoSync.OnInsert reads it back after
        /// submit.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }

    [Table(Name = "glimpse_provider_product")]
    public class GlimpseProviderProduct
    {
        [Column(Name = "id", DbType = "INT", IsDbGenerated = true, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "provider_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ProviderId { get; set; }

        [Column(Name = "provider_type_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ProviderTypeId { get; set; }

        /// <summary>
        /// No CanBeNull is given for Name or DenormalizedHosts, so LINQ to SQL treats both string
        /// columns as nullable.
        /// </summary>
        [Column(Name = "name", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "denormalized_hosts", DbType = "VARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedHosts { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }

    [Table(Name = "model")]
    public class Model : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// The short key widens to long without loss, so Id 12 gives ChangeLogId 12.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [Column(Name = "id", DbType = "smallint", IsDbGenerated = true,
            IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
        public short Id { get; set; }

        [Column(Name = "name", DbType = "nvarchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "is_internal", DbType = "bit", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsInternal { get; set; }

        /// <summary>
        /// Mapped as non-Unicode varchar, so the specification text is held as single-byte
        /// characters up to 8000 of them.
        /// </summary>
        [Column(Name = "specification", DbType = "varchar(8000)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Specification { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Unlike AssociatedModel.CreateDate this is not marked IsDbGenerated, so the object's own
        /// value is written on insert; AutoSync.OnInsert then refreshes the property from the
        /// stored row.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
