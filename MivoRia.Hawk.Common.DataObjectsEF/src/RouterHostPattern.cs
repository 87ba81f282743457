/*
 * Maps a router_host_pattern row: a text pattern with an order number, a case-insensitivity
 * switch, a status code and audit columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("router_host_pattern")]
    public class RouterHostPattern
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// A plain int with no uniqueness or range attribute, so this class rejects neither
        /// duplicate nor negative order numbers.
        /// </summary>
        [Column("order_number")]
        public int OrderNumber { get; set; }

        [Column("is_case_insensitive")]
        public bool IsCaseInsensitive { get; set; }

        [Column("pattern")]
        public string Pattern { get; set; }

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
