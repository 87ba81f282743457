/*
 * Maps glimpse_provider_product, a named product linked to a provider and a provider type, with a
 * denormalized host list and audit fields. It implements none of the data object interfaces.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_provider_product")]
    public partial class GlimpseProviderProduct
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// ProviderId and ProviderTypeId are plain required ints with no navigation properties, so
        /// related rows have to be loaded with separate queries.
        /// </summary>
        [Column("provider_id")]
        public int ProviderId { get; set; }

        [Column("provider_type_id")]
        public int ProviderTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// All hosts are held as a single string rather than in a related table.
        /// </summary>
        [Column("denormalized_hosts")]
        public string DenormalizedHosts { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }
    }
}
