/*
 * Maps one row of the associated_application_parameter table for LINQ to SQL: each property with a
 * Column attribute is bound to a column, and a DataContext fills the object on query and writes it
 * back on submit. The database assigns the key on insert. Most other columns join the optimistic
 * concurrency check only after they are modified, while the two date columns never do.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_application_parameter")]
    public class AssociatedApplicationParameter : IChangeAndCreateDate
    {
        /// <summary>
        /// The database generates this value, and AutoSync.OnInsert copies the new key into Id once
        /// an insert is submitted, so a new object keeps its default until then.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "application_parameter_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 ApplicationParameterId { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId { get; set; }

        /// <summary>
        /// Nullable, unlike ObjectTypeId, so a null here is stored as SQL NULL.
        /// </summary>
        [Column(Name = "object_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ObjectId { get; set; }

        [Column(Name = "partition_type_bit_flags", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? PartitionTypeBitFlags { get; set; }

        [Column(Name = "parameter_value", DbType = "NVARCHAR(2048)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String ParameterValue { get; set; }

        [Column(Name = "reason", DbType = "NVARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Reason { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps the date out of the concurrency comparison, so an update still
        /// matches a row whose change date was altered elsewhere.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
    }
}
