/*
 * Maps the timezone lookup table: a caller-assigned byte key, standard and daylight names and
 * abbreviations, an optional string-key id beside each text, plus the UTC offset and a
 * daylight-saving flag.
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
        /// The only text column here declared nullable, so DaylightName may be null while Name and
        /// both abbreviations may not.
        /// </summary>
        [Column(Name = "daylight_name", DbType = "VARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string DaylightName { get; set; }

        [Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// VARCHAR(4) limits each abbreviation to four characters.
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
        /// REAL maps to float, so fractional offsets fit: 5.5 means five hours thirty minutes ahead
        /// of UTC and -3.5 three and a half hours behind.
        /// </summary>
        [Column(Name = "utc_hour_offset", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public float UtcHourOffset { get; set; }

        /// <summary>
        /// BIT maps to bool and the column is declared non-null, so every row holds true or false.
        /// </summary>
        [Column(Name = "uses_daylight_savings", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public bool UsesDaylightSavings { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
    }
}
