/*
 * Maps notification_group_contact_group, one row linking a notification group id to a contact
 * group id. It records only creation audit data through ICreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("notification_group_contact_group")]
    public class NotificationGroupContactGroup : ICreateDate
    {
        /// <summary>
        /// Generated by the database on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both ids are required ints, so an unset value saves as 0 rather than null.
        /// </summary>
        [Column("notification_group_id")]
        public int NotificationGroupId { get; set; }

        [Column("contact_group_id")]
        public int ContactGroupId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        
    }
}
