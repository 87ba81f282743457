/*
 * Maps one row of the glimpse_site_blacklist_entry table to an object through LINQ to SQL
 * attribute mapping, so a DataContext can query, insert and update these rows. An entry holds a
 * regex pattern with optional flags, a blacklist type and a status, can point to an optional
 * object by type and id, and carries change and create audit fields.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "glimpse_site_blacklist_entry")]
    public class GlimpseSiteBlacklistEntry
    {
        /// <summary>
        /// The database generates the id, and AutoSync.OnInsert makes LINQ to SQL read it back into
        /// this property after SubmitChanges inserts the row, so a new entry reads 0 until then.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "glimpse_site_blacklist_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteBlacklistTypeId { get; set; }

        [Column(Name = "regex_pattern", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexPattern { get; set; }

        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// The two date columns use UpdateCheck.Never, so they are left out of the optimistic
        /// concurrency check, while the other columns join it only when their value has changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
