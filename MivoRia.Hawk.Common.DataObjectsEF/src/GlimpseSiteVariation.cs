/*
 * Maps glimpse_site_variation, a named variation of a site stored with its division, a token and a
 * byte index, plus status and audit fields. Nullable reference warnings are disabled for the file.
 */
using System;

#nullable disable

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_site_variation")]
    public partial class GlimpseSiteVariation : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// No setter, so it is not mapped; Id 3 returns 3L.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("site_id")]
        public int SiteId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("token")]
        public string Token { get; set; }

        /// <summary>
        /// A byte, so the index ranges from 0 to 255.
        /// </summary>
        [Column("variation_index")]
        public byte VariationIndex { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
