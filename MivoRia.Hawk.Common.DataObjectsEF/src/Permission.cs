/*
 * Maps permission rows. The class implements IDataObject but not IChangeAndCreateDate and keeps
 * only a create date, with no change-tracking columns.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Table("permission")]
    public class Permission : IDataObject
    {
        /// <summary>
        /// Returns the int Id widened to long, so id 42 gives 42L. Widening from int to long cannot
        /// overflow.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// ObjectTypeId is nullable, unlike StatusTypeId, so a permission row may have no object
        /// type.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// This is a nullable int of bit flags. Null is distinct from 0, the value with every flag
        /// cleared.
        /// </summary>
        [Column("permission_bit_flag_potentials")]
        public int? PermissionBitFlagPotentials { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
