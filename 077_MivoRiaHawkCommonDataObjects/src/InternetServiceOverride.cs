using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Mapped to internet_service_override. The pair of ObjectTypeId and ObjectId picks the
    /// overridden row across tables; ObjectId is BIGINT so it can hold the long ids used by tests.
    /// </summary>
    [Table(Name = "internet_service_override")]
    public class InternetServiceOverride : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Uses the generated int Id, so the value is 0 before the insert.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                // Widens the int Id to long for the change log key.
                return Id;
            }
        }

        /// <summary>
        /// [PK] Auto-increment as data object
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// [FK ObjectType] Object type of override as data object
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Object ID of override as data object
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        /// <summary>
        /// [FK OverrideType] Override type as data object
        /// </summary>
        [Column(Name = "override_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte OverrideType { get; set; }
        
        /// <summary>
        /// [FK Status] Status of Internet Service as data object
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The date on which this data object last changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact who last changed this Internet Service Override as data object
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The date on which this data object was created.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// [FK Contact] The contact who created this Internet Service Override as data object.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
