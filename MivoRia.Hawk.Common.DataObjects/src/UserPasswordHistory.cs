/*
 * Maps one row of user_password_history, which pairs a user id with a stored password string and
 * its creation time. It implements none of the project's data object or audit interfaces and has
 * no change columns, so rows are only inserted and read.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "user_password_history")]
    public class UserPasswordHistory
    {
        [Column(Name = "id", DbType = ("INT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        [Column(Name = "user_id", DbType = ("INT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int UserId { get; set; }
        /// <summary>
        /// Non-null and limited to 128 characters in the column.
        /// </summary>
        [Column(Name = "password", DbType = ("VARCHAR(128)"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Password { get; set; }
        /// <summary>
        /// Set by the database on insert and read back through AutoSync.OnInsert.
        /// </summary>
        [Column(Name = "create_date", DbType = ("DATETIME"), CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
