using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Maps one row of file_reference. Only members marked with Column are read or written by LINQ
    /// to SQL; ChangeLogId has no mapping and is never persisted.
    /// </summary>
    [Table(Name = "file_reference")]
    public class FileReference : IDataObject
    {
        /// <summary>
        /// Derived from Id, widened from Int32 to Int64 so every record type can expose one
        /// change-log key type; for example Id 42 gives 42. It is 0 until the insert has been
        /// submitted and Id synced back.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return Id; }
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The internal identifier for the file.
        /// </summary>
        [Column(Name = "id",
                DbType = "INT", 
                IsPrimaryKey = true,
                IsDbGenerated = true,
                AutoSync = AutoSync.OnInsert)]
        public Int32 Id
        {
            // The database assigns this value. AutoSync.OnInsert reads it back into the object
            // after SubmitChanges, so a value set before the insert is not sent.
            get; set;
        }

        /// <summary>
        /// The database also generates this value, and the insert does not send it. The value set
        /// in code before an insert therefore has no effect on the stored row.
        /// </summary>
        [Column(Name = "u_id",
                DbType = "UNIQUEIDENTIFIER",
                IsDbGenerated = true,
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Guid StreamId
        {
            get; set;
        }
                
        /// <summary>
        /// As listed in the Database reference document:
        /// The identifier of an object type as identified in the object_type lookup table.
        /// </summary>
        [Column(Name = "object_type_id", 
                DbType = "TINYINT", 
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte ObjectTypeId
        {
            // TINYINT holds 0 to 255, which matches the range of Byte exactly, so no conversion
            // can overflow.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The identifier of the object in the appropriate Object table. This may be null in the
        /// cases where the file does not need to be associated with a particular object table. In
        /// Hawk SOA, the value will never be null.
        /// </summary>
        [Column(Name = "object_id",
                DbType = "BIGINT",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? ObjectId
        {
            // Nullable in the mapping, so a file may exist with no owning object row.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The file name (or short description) of the file.
        /// </summary>
        [Column(Name = "file_name",
                DbType = "NVARCHAR(255)",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String FileName
        {
            // Stored as NVARCHAR(255). A longer name is not trimmed by this class and fails at the
            // database on submit.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The content type of the file, as identified by the lookup table file_data_type.
        /// </summary>
        [Column(Name = "file_type",
                DbType = "VARCHAR(32)",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public string FileType
        {
            get; set;
        }

        /// <summary>
        /// SOA Note: used for determining the path to write out to disk.
        /// </summary>
        [Column(Name = "ref_name",
                DbType = "NVARCHAR(128)",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String RefName
        {
            // NOT NULL and limited to 128 characters; both are enforced only by the database when
            // changes are submitted.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The description or notes explaining the purpose of the object.
        /// </summary>
        [Column(Name = "description",
                DbType = "NVARCHAR(512)",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public String Description
        {
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The binary content of the file.
        /// </summary>
        /// <remarks>
        /// ### NOTE! Take care when updating this column. Because it is a BLOB
        ///       it will blow up the log size. This problem is exacerbated by
        ///       the RS1_RCV_FILEREF service.
        /// </remarks>
        [Column(Name = "file_data",
                DbType = "VARBINARY(MAX) FILESTREAM",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte[] FileData
        {
            // NOT NULL, so an empty array is the only way to store a file with no content.
            // WhenChanged includes this column in the update conflict check only when it was
            // modified, so a blob is not compared on every update.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The Secure Hash Algorithm (Version 1) checksum of the binary data.
        /// </summary>
        [Column(Name = "checksum",
                DbType = "VARBINARY(MAX)",
                CanBeNull = true,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte[] Checksum
        {
            // Nullable, so a row may be stored with no checksum. Nothing in this class computes or
            // compares it against FileData.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The identifier of the last known status for the object as identified in the status_type
        /// lookup table.
        /// </summary>
        [Column(Name = "status_type_id",
                DbType = "TINYINT",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Byte StatusTypeId
        {
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The date and time of the last modification of the record.
        /// </summary>
        [Column(Name = "change_date",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            // UpdateCheck.Never leaves this column out of the optimistic-concurrency WHERE clause.
            // A timestamp written by another process therefore does not cause a
            // ChangeConflictException.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The identifier of a person making the last modification to the object, if tracked.
        /// </summary>
        [Column(Name = "change_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId
        {
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The date and time the record was created.
        /// </summary>
        [Column(Name = "create_date",
                DbType = "DATETIME",
                CanBeNull = false,
                UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            // Not generated by the database in this mapping, so the caller must set it before
            // insert. The default DateTime.MinValue is outside the DATETIME range and is rejected.
            get; set;
        }

        /// <summary>
        /// As listed in the Database reference document:
        /// The identifier of a person creating the object, if tracked.
        /// </summary>
        [Column(Name = "create_contact_id",
                DbType = "INT",
                UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId
        {
            get; set;
        }
    }
}
