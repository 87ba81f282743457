/*
 * Maps the associated_application_parameter table for LINQ to SQL. Each row binds an application
 * parameter id to an object type, an optional object id and optional partition flags, and carries
 * its own parameter value, a reason and a status. Only the id is generated by the database and
 * read back after insert. The two contact ids take part in concurrency checks when changed, but
 * the two dates never do.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Associated Application Parameter.
    /// </summary>
    [Table(Name = "associated_application_parameter")]
    public class AssociatedApplicationParameter : IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// The database assigns this key on insert, and AutoSync copies it back into the object.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "application_parameter_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ApplicationParameterId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        [Column(Name = "partition_type_bit_flags", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PartitionTypeBitFlags { get; set; }

        [Column(Name = "parameter_value", DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string ParameterValue { get; set; }

        /// <summary>
        /// CanBeNull is false, so a null Reason is not accepted for this column.
        /// </summary>
        [Column(Name = "reason", DbType = "NVARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Reason { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Unlike ApplicationParameter, this date is not database-generated, so the caller must set
        /// it before insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// UpdateCheck.WhenChanged here means that a changed creator id is compared against the
        /// stored row on update.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
