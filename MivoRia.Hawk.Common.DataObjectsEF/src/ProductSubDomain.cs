/*
 * Maps product_sub_domain rows, each linking one sub-domain string to a product id with a status
 * and audit columns. The class implements IChangeAndCreateDate but not IDataObject, so it has no
 * ChangeLogId.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Table("product_sub_domain")]
    public class ProductSubDomain : IChangeAndCreateDate
    {
        /// <summary>
        /// The 64-bit identity key is wider than the int product ids stored beside it, so the
        /// number of sub-domain rows is not limited to the int range.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("product_id")]
        public int ProductId { get; set; }

        [Column("sub_domain")]
        public string SubDomain { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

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
