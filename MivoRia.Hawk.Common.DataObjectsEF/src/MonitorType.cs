/*
 * Maps the monitor_type lookup table. Each row has a byte id, a name and description, an optional
 * string key id for each, and a creation date. The class implements no interface and has no
 * ChangeLogId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("monitor_type")]
    public class MonitorType
    {
        /// <summary>
        /// A byte identity key, giving at most ids 0 to 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Both string key ids are nullable and independent, so a row may have one, both or
        /// neither.
        /// </summary>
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
