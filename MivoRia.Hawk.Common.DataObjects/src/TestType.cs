/*
 * Maps rows of test_type through LINQ to SQL: a caller-assigned TINYINT key, a required name, an
 * optional description and an optional INT string key id for each text.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_type")]
    public class TestType
    {
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        [Column(Name = "description", DbType = "VARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The database generates this on insert and LINQ to SQL copies it back; it is never
        /// compared in concurrency checks and is left out of updates.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
