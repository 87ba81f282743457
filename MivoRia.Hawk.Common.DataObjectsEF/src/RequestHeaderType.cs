/*
 * Maps a request_header_type lookup row with a byte id, a name and a description, their optional
 * string key ids, and a create date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("request_header_type")]
    public class RequestHeaderType
    {
        /// <summary>
        /// The database picks the value on insert, and the byte type keeps it within 0 to 255.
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
