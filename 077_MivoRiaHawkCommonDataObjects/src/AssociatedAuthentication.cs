using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// This object represents the properties and methods of a Associated Authentication.
    /// </summary>
    [Table(Name = "associated_authentication")]
    public class AssociatedAuthentication : IDataObject, ICreateDate
    {
        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Id.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// The change log id is the row id widened to long.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Object Type Id.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Object Id.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Authentication Id.
        /// </summary>
        [Column(Name = "authentication_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int AuthenticationId { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Create Date.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// This object represents the properties and methods of a Associated Authentication Create Contact Id.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
