/*
 * Maps contact_group_item rows, each pairing one ContactGroupId with one ContactId and a creation
 * stamp. It implements only ICreateDate, with no change columns or ChangeLogId, and it declares no
 * uniqueness on the pair, so this class does not block duplicates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("contact_group_item")]
    public class ContactGroupItem : ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("contact_group_id")]
        public int ContactGroupId { get; set; }

        [Column("contact_id")]
        public int ContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
