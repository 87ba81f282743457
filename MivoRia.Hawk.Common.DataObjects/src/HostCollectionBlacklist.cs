/*
 * Maps each row of host_collection_blacklist for LINQ to SQL: a name, a regular-expression pattern
 * with optional flags, a substitute name, and create and change audit columns. There are no
 * associations and no behaviour of its own.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "host_collection_blacklist")]
    public class HostCollectionBlacklist
    {
        #region Properties

        /// <summary>
        /// IsDbGenerated leaves id out of the INSERT, and AutoSync.OnInsert reads the generated
        /// value back into Id.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int32 Id { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String Name { get; set; }

        [Column(Name = "regex_pattern", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String RegexPattern { get; set; }

        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? RegexFlags { get; set; }

        [Column(Name = "substitute_name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public String SubstituteName { get; set; }

        /// <summary>
        /// Both dates use UpdateCheck.Never and never join the concurrency WHERE clause, while the
        /// other columns are compared only when their values have changed.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }

        #endregion
    }
}
