/*
 * Maps the operating_system_type lookup table: a byte id, a name, an optional string key id and a
 * creation date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("operating_system_type")]
    public class OperatingSystemType
    {
        /// <summary>
        /// A byte identity key, so ids run from 0 to 255. Machine.OSTypeId uses the same width.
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
