/*
 * Maps notification_group_contact, one row linking a notification group id to a contact id. It has
 * only creation audit fields and implements ICreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("notification_group_contact")]
    public class NotificationGroupContact : ICreateDate
    {
        /// <summary>
        /// The database fills this key on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both link ids are non-nullable ints, so every row must reference a group and a contact.
        /// </summary>
        [Column("notification_group_id")]
        public int NotificationGroupId { get; set; }

        [Column("contact_id")]
        public int ContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
