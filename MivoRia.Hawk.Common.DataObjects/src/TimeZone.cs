/*
 * Maps rows of the timezone table through LINQ to SQL: standard and daylight names and
 * abbreviations, each with an optional INT string key id, plus a UTC offset and a daylight-savings
 * flag.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "timezone")]
    public class TimeZone
    {
        [Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// DaylightName is the only text column allowed to be NULL, and both abbreviations below
        /// stay required even on rows where UsesDaylightSavings is false.
        /// </summary>
        [Column(Name = "daylight_name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DaylightName { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }
        
        /// <summary>
        /// The VARCHAR(4) column type limits each abbreviation to four characters.
        /// </summary>
        [Column(Name = "standard_abbreviation", DbType = "VARCHAR(4)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string StandardAbbreviation { get; set; }

        [Column(Name = "standard_abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? StandardAbbreviationStringKeyId { get; set; }

        [Column(Name = "daylight_abbreviation", DbType = "VARCHAR(4)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DaylightAbbreviation { get; set; }

        [Column(Name = "daylight_abbreviation_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DaylightAbbreviationStringKeyId { get; set; }
        
        /// <summary>
        /// REAL maps to a single-precision float, so fractional offsets such as 5.5 or -3.5 survive
        /// the round trip exactly.
        /// </summary>
        [Column(Name = "utc_hour_offset", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float UtcHourOffset { get; set; }
        
        [Column(Name = "uses_daylight_savings", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool UsesDaylightSavings { get; set; }

        /// <summary>
        /// The database sets this on insert and LINQ to SQL copies it back afterwards.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
    }
}
