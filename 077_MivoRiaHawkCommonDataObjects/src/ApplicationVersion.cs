/*
 * Maps one row of the application_version table for LINQ to SQL. Unlike most rows, its id is not
 * generated by the database and must be supplied before insert. The nullable
 * application_version_type_id column is bound to a private member, and a public byte property in
 * front of it turns null into 0. ChangeLogId exposes the integer key as a long.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Application Version.
    /// </summary>
    [Table(Name = "application_version")]
    public class ApplicationVersion : IDataObject
    {
        /// <summary>
        /// IsDbGenerated is false, so the caller must assign a unique Id before inserting.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = false)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ObjectId { get; set; }

        [Column(Name = "application_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short ApplicationTypeId { get; set; }

        [Column(Name = "version", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public String Version { get; set; }

        /// <summary>
        /// The column allows null; it is loaded through a nullable member and the property reads a
        /// null as the default byte value.
        /// </summary>
        public byte ApplicationVersionType
        {
            // A row whose column is null loads the field as null, and this getter then returns 0.
            get { return _applicationVersionType.GetValueOrDefault(); }
            // Once a value is set here, the field is never null, so a later save writes that
            // number and not NULL. For example, setting 0 stores 0.
            set { _applicationVersionType = value; }
        }

        /// <summary>
        /// Starting at 0 means a new object writes 0 unless the type is set.
        /// </summary>
        private byte? _applicationVersionType = 0;

        [Column(Name = "application_version_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        private byte? ApplicationVersionTypeValue
        {
            // This is the member LINQ to SQL reads and writes, so database nulls reach the field
            // unchanged.
            get { return _applicationVersionType; }
            set { _applicationVersionType = value; }
        }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// This is computed and has no column attribute, so it is never stored. It widens the int
        /// key to long.
        /// </summary>
        public long ChangeLogId => Id;
    }
}
