/*
 * Maps notification_group_email, one row pairing a notification group id with an email string. It
 * implements ICreateDate and carries only creation audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("notification_group_email")]
    public class NotificationGroupEmail : ICreateDate
    {
        /// <summary>
        /// The database assigns this key on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("notification_group_id")]
        public int NotificationGroupId { get; set; }

        /// <summary>
        /// A plain string column. This class applies no format check to it.
        /// </summary>
        [Column("email")]
        public string Email { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
