/*
 * Maps the network_speed lookup table: a byte id, a name, an optional name string key id and a
 * creation date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("network_speed")]
    public class NetworkSpeed
    {
        /// <summary>
        /// Generated by the database and limited by byte to 0 to 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
