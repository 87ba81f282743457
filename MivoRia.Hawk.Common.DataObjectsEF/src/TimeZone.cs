/*
 * Maps the timezone table as a byte-keyed lookup holding names, standard and daylight
 * abbreviations with optional string-key ids, a UTC hour offset and a daylight-savings flag.
 * System also declares a TimeZone type, so code that imports both System and this namespace must
 * qualify the name to avoid an ambiguity error.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("timezone")]
    public class TimeZone
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("daylight_name")]
        public string DaylightName { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("standard_abbreviation")]
        public string StandardAbbreviation { get; set; }

        [Column("standard_abbreviation_string_key_id")]
        public int? StandardAbbreviationStringKeyId { get; set; }

        [Column("daylight_abbreviation")]
        public string DaylightAbbreviation { get; set; }

        [Column("daylight_abbreviation_string_key_id")]
        public int? DaylightAbbreviationStringKeyId { get; set; }

        /// <summary>
        /// A float lets the offset hold fractions of an hour, such as 5.5 or -3.5, which a
        /// whole-number type could not.
        /// </summary>
        [Column("utc_hour_offset")]
        public float UtcHourOffset { get; set; }

        [Column("uses_daylight_savings")]
        public bool UsesDaylightSavings { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
}
