/*
 * Maps a browser_type lookup row for LINQ to SQL: a byte id, a name and an optional string key id,
 * with a creation date and no change-tracking interfaces.
 */
using System;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjects = MivoRia.Hawk.Common.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "browser_type")]
    public class BrowserType
    {
        /// <summary>
        /// Id is not generated, so each row's value must be supplied before insert.
        /// </summary>
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// The database fills CreateDate on insert, and AutoSync.OnInsert copies it back into the
        /// object.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
