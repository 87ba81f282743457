/*
 * Maps a push_notifications_user row that records a device token registered for a user, with the
 * device's operating system type code, a status code, and registration, change and create
 * timestamps; it implements none of the audit interfaces the neighbouring entities use.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("push_notifications_user")]
    public class PushNotificationsUser
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }

        [Column("device_token")]
        public string DeviceToken { get; set; }

        [Column("registration_date")]
        public DateTime RegistrationDate { get; set; }

        [Column("operating_system_type_id")]
        public byte OperatingSystemTypeId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

    }
}
