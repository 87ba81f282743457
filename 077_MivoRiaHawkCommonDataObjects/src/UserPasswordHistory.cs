/*
 * Maps user_password_history rows, each storing a password value for a user id, with a key and
 * creation date that the database fills and LINQ to SQL reads back after insert.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "user_password_history")]
    public class UserPasswordHistory
    {
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "user_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public int UserId { get; set; }

        /// <summary>
        /// Limited to 128 characters and declared non-null; when modified, WhenChanged adds its
        /// original value to the update conflict check.
        /// </summary>
        [Column(Name = "password", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public string Password { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
    }
}
