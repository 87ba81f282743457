/*
 * Maps glimpse_site_page_group, a named page group within a site and division. It matches paths by
 * a regex pattern with optional flags and carries a token, a group index and an order number, plus
 * status and audit fields. The int key is exposed through ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_site_page_group")]
    public partial class GlimpseSitePageGroup : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// An unmapped getter that returns Id widened to long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        /// <summary>
        /// The row stores DivisionId directly as well as SiteId, and nothing in this type checks
        /// that the two agree.
        /// </summary>
        [Column("site_id")]
        public int SiteId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("token")]
        public string Token { get; set; }

        /// <summary>
        /// PageGroupIndex and OrderNumber are separate bytes, each from 0 to 255, and nothing here
        /// ties one to the other.
        /// </summary>
        [Column("page_group_index")]
        public byte PageGroupIndex { get; set; }

        [Column("path_regex_pattern")]
        public string PathRegexPattern { get; set; }

        [Column("path_regex_flags")]
        public Nullable<int> PathRegexFlags { get; set; }

        [Column("order_number")]
        public byte OrderNumber { get; set; }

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
