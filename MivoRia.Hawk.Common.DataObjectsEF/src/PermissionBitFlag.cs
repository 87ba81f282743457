/*
 * Maps permission_bit_flag rows to plain properties through data-annotation attributes, with no
 * logic of its own; warning 108, about members hiding inherited ones, is silenced for the file.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    

    /// <summary>
    /// Lookup table keyed by a byte identity, holding the names and descriptions of permission
    /// flags.
    /// </summary>
    [Table("permission_bit_flag")]
    public class PermissionBitFlag
    {
        /// <summary>
        /// The database assigns this on insert, so a new unsaved instance keeps its default of 0.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a flag can be stored without a string key reference.
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
