/*
 * Maps glimpse_provider_type, a named type row whose properties all have private setters. Outside
 * this partial class, instances can only be read as Entity Framework loaded them.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_provider_type")]
    public partial class GlimpseProviderType
    {
        /// <summary>
        /// The private setters also block object initializers, so outside code cannot build new
        /// rows of this type.
        /// </summary>
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; private set; }

        [Column("name")]
        public string Name { get; private set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; private set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; private set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; private set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; private set; }
    }
}
