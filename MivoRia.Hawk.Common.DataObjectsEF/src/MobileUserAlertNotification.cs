/*
 * Maps mobile_user_alert_notification rows. Each row ties a user id to one alert occurrence: its
 * window and processing timestamps, the object concerned as a type id plus id, the alert group
 * item, the monitor type and notification level, and an optional acknowledgement time. The class
 * implements IChangeAndCreateDate but not IDataObject and has no ChangeLogId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("mobile_user_alert_notification")]
    public class MobileUserAlertNotification : IChangeAndCreateDate
    {
        /// <summary>
        /// Uses a long key, unlike most tables here, so ids can exceed int's limit of
        /// 2,147,483,647.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }

        [Column("alert_window_timestamp")]
        public DateTime AlertWindowTimestamp { get; set; }

        [Column("alert_processing_timestamp")]
        public DateTime AlertProcessingTimestamp { get; set; }

        /// <summary>
        /// ObjectTypeId and ObjectId together name the object. Here both are required, whereas
        /// LocationFacility keeps the same pair nullable with an int object id.
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        [Column("object_id")]
        public long ObjectId { get; set; }

        [Column("alert_group_item_id")]
        public int AlertGroupItemId { get; set; }

        [Column("monitor_type_id")]
        public byte MonitorTypeId { get; set; }

        [Column("notification_level_id")]
        public byte NotificationLevelId { get; set; }

        /// <summary>
        /// This is the only nullable timestamp, so a row can exist without it. The other three
        /// DateTime fields default to DateTime.MinValue when unset.
        /// </summary>
        [Column("acknowledged_timestamp")]
        public DateTime? AcknowledgedTimestamp { get; set; }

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
