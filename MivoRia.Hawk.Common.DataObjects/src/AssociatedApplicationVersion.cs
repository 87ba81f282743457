/*
 * Maps one row of associated_application_version through LINQ to SQL attributes. The database
 * assigns Id and CreateDate on insert, and AutoSync.OnInsert has the DataContext read both back,
 * so callers leave them unset. ChangeLogId returns Id widened to long, so Id 42 becomes 42L. The
 * six data columns, from object_type_id to application_configuration_type_id, take part in the
 * optimistic concurrency check only when their values have changed.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "associated_application_version")]
    public class AssociatedApplicationVersion : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Both this and ObjectId may be null; the tinyint column holds 0 to 255, the same range as
        /// byte.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "bigint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        [Column(Name = "application_type_id", DbType = "smallint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ApplicationTypeId { get; set; }

        [Column(Name = "application_version", DbType = "varchar(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ApplicationVersion { get; set; }

        [Column(Name = "application_build_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApplicationBuildTypeId { get; set; }

        [Column(Name = "application_configuration_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApplicationConfigurationTypeId { get; set; }

        /// <summary>
        /// The four audit columns use UpdateCheck.Never, so changing only these never makes an
        /// update fail its concurrency check. ChangeDate is not generated, so it must be set before
        /// submit.
        /// </summary>
        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
