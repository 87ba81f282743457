/*
 * Maps notification_phone_number: a phone number string with a status type id and change/create
 * audit fields. It implements IChangeAndCreateDate and has no ChangeLogId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("notification_phone_number")]
    public class NotificationPhoneNumber : IChangeAndCreateDate
    {
        /// <summary>
        /// A byte identity key, so the table can hold ids only up to 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("phone_number")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Non-nullable, so a new instance carries status 0 until assigned.
        /// </summary>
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
