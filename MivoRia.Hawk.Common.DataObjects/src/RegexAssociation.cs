/*
 * Maps one row of regex_association, attaching an optional pattern and flags to an object given by
 * type id and object id. Id and CreateDate come from the database and are read back on insert, and
 * ChangeLogId returns Id as long. ChangeDate has no generation setting, so the caller must set it.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "regex_association")]
    public class RegexAssociation : IDataObject
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        /// <summary>
        /// Required bit; nothing in the mapping ties it to the nullable flags and pattern below.
        /// </summary>
        [Column(Name = "is_regex", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsRegex { get; set; }

        [Column(Name = "regex_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// Holds up to 1024 Unicode characters.
        /// </summary>
        [Column(Name = "regex_pattern", DbType = "NVARCHAR(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string RegexPattern { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }
    }
}
