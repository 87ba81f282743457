/*
 * Maps product rows and exposes them through four data-object interfaces, one of which covers
 * alert groups. The columns hold settings for real-user sampling, authentication, scheduling,
 * round robin and the synthetic network type. These are stored as byte type ids, nullable values
 * and bit-flag fields. ChangeLogId and ObjectId both return Id widened to long, so a single key
 * serves both accessors.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("product")]
    public class Product : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate, IDataObjectWithId
    {
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("is_default_for_object")]
        public bool IsDefaultForObject { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("real_user_enabled")]
        public bool RealUserEnabled { get; set; }

        /// <summary>
        /// Both sample rates are nullable shorts, limited to -32,768 through 32,767 when set, and
        /// null is distinct from 0.
        /// </summary>
        [Column("real_user_sample_rate")]
        public short? RealUserSampleRate { get; set; }

        [Column("real_user_waterfall_sample_rate")]
        public short? RealUserWaterfallSampleRate { get; set; }

        /// <summary>
        /// JS error tracking is a nullable bool with three states (true, false and unset), whereas
        /// RealUserEnabled is always true or false.
        /// </summary>
        [Column("real_user_track_jserrors")]
        public bool? RealUserTrackJSErrors { get; set; }

        [Column("real_user_jserrors_per_post")]
        public short? RealUserJSErrorsPerPost { get; set; }

        [Column("cookie_domain")]
        public string CookieDomain { get; set; }

        [Column("authentication_method_type_id")]
        public byte AuthenticationMethodTypeId { get; set; }

        [Column("authentication_username")]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// The password and its key are separate binary columns mapped as byte arrays. The entity
        /// holds them as assigned and does no conversion itself.
        /// </summary>
        [Column("authentication_password")]
        public byte[] AuthenticationPassword { get; set; }

        [Column("authentication_password_key")]
        public byte[] AuthenticationPasswordKey { get; set; }

        /// <summary>
        /// This is stored as a long so that up to 64 flag bits fit. For example, a value of 1L
        /// &lt;&lt; 15 equals 32,768 and sets only bit 15.
        /// </summary>
        [Column("run_minute_bit_flags")]
        public long RunMinuteBitFlags { get; set; }

        [Column("test_schedule_id")]
        public int? TestScheduleId { get; set; }

        [Column("maintenance_schedule_id")]
        public int? MaintenanceScheduleId { get; set; }

        /// <summary>
        /// AlertGroupId is nullable, so a product row may have no alert group.
        /// </summary>
        [Column("alert_group_id")]
        public int? AlertGroupId { get; set; }

        /// <summary>
        /// Round robin amount and type are both nullable bytes, each ranging from 0 to 255 when
        /// set.
        /// </summary>
        [Column("round_robin_amount")]
        public byte? RoundRobinAmount { get; set; }

        [Column("round_robin_type_id")]
        public byte? RoundRobinTypeId { get; set; }

        /// <summary>
        /// Cross-level flags are a nullable int with up to 32 bits, whereas SettingsBitFlags below
        /// is a required long with 64.
        /// </summary>
        [Column("cross_level_test_bit_flags")]
        public int? CrossLevelTestBitFlags { get; set; }

        [Column("synthetic_network_type_id")]
        public byte SyntheticNetworkTypeId { get; set; }

        [Column("settings_bit_flags")]
        public long SettingsBitFlags { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        [Column("data_webhook_push_api_endpoint_id")]
        public int? DataWebhookPushApiEndpointId { get; set; }

        /// <summary>
        /// ObjectId mirrors Id as a long, the same value ChangeLogId returns, so a product with Id
        /// 7 reports 7 through either accessor.
        /// </summary>
        public long ObjectId => Id;
    }
}
