/*
 * Maps one row of the authentication table: an alias, a division, a status and type, an object
 * type and id, and a username, password and key stored as raw byte arrays in varbinary columns. Id
 * is assigned by the database and read back on insert, and ChangeLogId exposes it as a long.
 * CreateDate here is neither database generated nor auto-synced, so the caller supplies both
 * dates.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "authentication")]
    public class Authentication : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// The int column cannot hold null, so if this property is never set, 0 is written, as for
        /// every non-nullable value type in this class.
        /// </summary>
        [Column(Name = "division_id", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "object_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "bigint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "authentication_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte AuthenticationTypeId { get; set; }

        [Column(Name = "authentication_alias", DbType = "nvarchar(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string AuthenticationAlias { get; set; }

        /// <summary>
        /// Stored as bytes rather than text. The column holds at most 2064 bytes and may be null,
        /// while the password column below may not be null.
        /// </summary>
        [Column(Name = "authentication_username", DbType = "varbinary(2064)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationUsername { get; set; }

        [Column(Name = "authentication_password", DbType = "varbinary(2064)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationPassword { get; set; }

        /// <summary>
        /// Limited to 64 bytes, much shorter than the username and password columns, and nullable.
        /// </summary>
        [Column(Name = "authentication_key", DbType = "varbinary(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationKey { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
