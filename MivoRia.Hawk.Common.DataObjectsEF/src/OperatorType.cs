/*
 * Maps the operator_type lookup table: a byte id, a name and description with optional string key
 * ids, an Operator string and a creation date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("operator_type")]
    public class OperatorType
    {
        /// <summary>
        /// Generated by the database and limited by byte to 255.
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

        /// <summary>
        /// A plain string column. This class does not constrain its content.
        /// </summary>
        [Column("operator")]
        public string Operator { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
