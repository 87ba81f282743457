/*
 * Maps a row of the report_time_interval lookup table: a byte id, a name and a description, each
 * with an optional string key id, and a create date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("report_time_interval")]
    public class ReportTimeInterval 
    {
        /// <summary>
        /// A byte key, so the table can hold only the ids 0 through 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
}
