/*
 * Maps notification_group: a subject, an int of notification-level bit flags and change/create
 * audit fields. It also has a Recipients list that has no Column attribute. ChangeLogId is derived
 * from the int Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("notification_group")]
    public class NotificationGroup : IDataObject, IChangeAndCreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// A non-nullable int, so 0 means no level bit is set and up to 32 bits are available.
        /// </summary>
        [Column("notification_level_bit_flags")]
        public int NotificationLevelBitFlags { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Has no initializer, so a newly built group has Recipients as null. Code that adds to it
        /// must assign a list first.
        /// </summary>
        public IList<Recipient> Recipients { get; set; }

        /// <summary>
        /// Returns Id as long, so 17 gives 17. It is not mapped because it has no setter.
        /// </summary>
        public long ChangeLogId 
        { 
            get
            {
                return this.Id;
            }            
        }
    }
}
