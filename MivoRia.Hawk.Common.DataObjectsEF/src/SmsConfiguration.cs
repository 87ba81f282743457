using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table sms_configuration
    /// </summary>
    [Table("sms_configuration")]
    public class SmsConfiguration : IChangeAndCreateDate
    {
        /// <summary>
        /// 			Primary Key for table sms_configuration
        /// </summary>
        [Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// The key here has no DatabaseGenerated attribute, unlike most tables in this set, so the
        /// caller sets Id on insert.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Stored as a string; no format or length check is applied in this class.
        /// </summary>
        [Column("country_code")]
        public string CountryCode { get; set; }
        /// <summary>
        /// The pattern is stored as plain text; this mapping does not check its syntax.
        /// </summary>
        [Column("to_number_pattern")]
        public string ToNumberPattern { get; set; }
        /// <summary>
        /// Reference id for table notification_phone_number
        /// </summary>
        [Column("notification_phone_number_id1")]
        public byte NotificationPhoneNumberId1 { get; set; }
        /// <summary>
        /// Reference id for table notification_phone_number
        /// </summary>
        [Column("notification_phone_number_id2")]
        public byte? NotificationPhoneNumberId2 { get; set; }
        /// <summary>
        /// Reference id for table notification_phone_number
        /// </summary>
        [Column("notification_phone_number_id3")]
        public byte? NotificationPhoneNumberId3 { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Required by IChangeAndCreateDate and non-nullable.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; it stays DateTime.MinValue unless it is set.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
