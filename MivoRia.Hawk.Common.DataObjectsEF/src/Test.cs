/*
 * Maps one row of the test table to an Entity Framework entity through data-annotation attributes.
 * [Table] names the table, each [Column] binds a property to a column, and [Key] with
 * DatabaseGenerated Identity makes Id the primary key that the database supplies on insert. The
 * only members that are not stored columns are the getter-only ChangeLogId and ObjectId, which
 * both return Id, and two constructors that differ in how they set Version. Nullable property
 * types mark columns that may hold NULL, while non-nullable value types always carry a value and
 * default to zero when unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// [Table] overrides the convention of naming the table after the class, so renaming the class
    /// leaves the mapping to test unchanged.
    /// </summary>
    [Table("test")]
    public class Test : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate, ICreateDate, IDataObjectWithId
    {
        /// <summary>
        /// Has no setter, so EF conventions do not map it to a column, and it always reads back
        /// whatever Id holds. For example, it is 0 on a new Test() before saving fills in the
        /// identity.
        /// </summary>
        public long ChangeLogId => this.Id;




        /// <summary>
        /// Identity marks the value as produced by the database, so after an insert EF reads the
        /// generated number back into Id. A CLR default of 0 is what tells EF that the key has not
        /// been set yet.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("id"), Key]
        public long Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("product_id")]
        public int ProductId { get; set; }

        /// <summary>
        /// Nullable, so a test can exist with no folder value. Its int type matches TestFolder.Id,
        /// but no navigation property or foreign-key attribute links the two in this mapping.
        /// </summary>
        [Column("test_folder_id")]
        public int? TestFolderId { get; set; }

        /// <summary>
        /// A single byte, so the range is 0 to 255. The parameterless constructor starts it at 1,
        /// while Test(long id) leaves it at 0.
        /// </summary>
        [Column("version")]
        public byte Version { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// TestTypeId and DisplayTestTypeId are separate columns, and nothing in this class keeps
        /// their values in step.
        /// </summary>
        [Column("test_type_id")]
        public byte TestTypeId { get; set; }

        [Column("test_type_display_id")]
        public byte DisplayTestTypeId { get; set; }

        /// <summary>
        /// The bit-flag columns are stored as whole integers, with 64 bit positions in a long and
        /// 32 in an int. This class never sets or tests individual bits, so what each bit means
        /// depends on the code that builds these numbers.
        /// </summary>
        [Column("monitor_type_bit_flags")]
        public long MonitorTypeBitFlags { get; set; }

        [Column("test_bit_flags")]
        public long? TestBitFlags { get; set; }

        [Column("test_level_bit_flags")]
        public long? TestLevelBitFlags { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Non-nullable, so StartTime always has a value, which is DateTime.MinValue if never
        /// assigned. EndTime, by contrast, may be NULL.
        /// </summary>
        [Column("start_time")]
        public DateTime StartTime { get; set; }

        [Column("end_time")]
        public DateTime? EndTime { get; set; }

        [Column("url")]
        public string Url { get; set; }

        [Column("real_user_url")]
        public string RealUserUrl { get; set; }

        [Column("http_method_type_id")]
        public byte HttpMethodTypeId { get; set; }

        [Column("request_post_data_format_type_id")]
        public byte? RequestPostDataFormatTypeId { get; set; }

        [Column("additional_configuration_data")]
        public string AdditionalConfigurationData { get; set; }

        [Column("authentication_method_type_id")]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column("authentication_username")]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// The password and its companion key field are byte arrays mapped to binary columns. This
        /// class stores whatever bytes it is given and does no conversion on read or write.
        /// </summary>
        [Column("authentication_password")]
        public byte[] AuthenticationPassword { get; set; }

        [Column("authentication_password_key")]
        public byte[] AuthenticationPasswordKey { get; set; }

        [Column("run_minute_bit_flags")]
        public long? RunMinuteBitFlags { get; set; }

        [Column("test_schedule_id")]
        public int? TestScheduleId { get; set; }

        [Column("application_version_type_id")]
        public byte? ApplicationVersionTypeId { get; set; }

        [Column("application_version_id")]
        public int? ApplicationVersionId { get; set; }

        [Column("maintenance_schedule_id")]
        public int? MaintenanceScheduleId { get; set; }

        [Column("alert_group_id")]
        public int? AlertGroupId { get; set; }

        /// <summary>
        /// The five Utilize...SettingTypeId columns are non-nullable bytes, so each always holds a
        /// value and starts at 0 on a new instance.
        /// </summary>
        [Column("utilize_advanced_setting_type_id")]
        public byte UtilizeAdvancedSettingTypeId { get; set; }

        [Column("utilize_request_setting_type_id")]
        public byte UtilizeRequestSettingTypeId { get; set; }

        [Column("utilize_schedule_setting_type_id")]
        public byte UtilizeScheduleSettingTypeId { get; set; }

        [Column("utilize_alert_setting_type_id")]
        public byte UtilizeAlertSettingTypeId { get; set; }

        [Column("utilize_custom_test_data_setting_type_id")]
        public byte UtilizeCustomTestDataSettingTypeId { get; set; }

        [Column("round_robin_amount")]
        public byte? RoundRobinAmount { get; set; }

        [Column("round_robin_type_id")]
        public byte? RoundRobinTypeId { get; set; }

        [Column("ack_contact_id")]
        public int? AcknowledgeContactId { get; set; }

        [Column("file_reference_id")]
        public int? FileReferenceId { get; set; }

        [Column("ftp_test_bit_flags")]
        public int? FtpTestBitFlags { get; set; }

        [Column("ftp_test_upload_file_size")]
        public int? FtpTestUploadFileSize { get; set; }

        [Column("capture_snapshot_film_strip_freq")]
        public short? CaptureSnapshotFilmStripFreq { get; set; }

        [Column("expiration_contact_id")]
        public int? ExpirationContactId { get; set; }

        [Column("expiration_contact_group_id")]
        public int? ExpirationContactGroupId { get; set; }

        [Column("expiration_status_id")]
        public byte? ExpirationStatusTypeId { get; set; }

        [Column("ping_override")]
        public string PingOverride { get; set; }

        [Column("cross_level_test_bit_flags")]
        public int? CrossLevelTestBitFlags { get; set; }

        [Column("dns_query_type_id")]
        public int? DnsQueryTypeId { get; set; }

        [Column("pause_expiration")]
        public DateTime? PauseExpiration { get; set; }

        [Column("emulated_plus_user_agent_type_id")]
        public short? EmulatedPlusUserAgentTypeId { get; set; }

        [Column("width")]
        public short? Width { get; set; }

        [Column("height")]
        public short? Height { get; set; }

        /// <summary>
        /// Unlike most other ...Id references here, this one is a non-nullable byte, so it is
        /// written as 0 if code never sets it.
        /// </summary>
        [Column("http_settings_id")]
        public byte HttpSettingsId { get; set; }

        [Column("synthetic_network_type_id")]
        public byte? SyntheticNetworkTypeId { get; set; }

        [Column("ping_buffer_size")]
        public short? PingBufferSize { get; set; }

        [Column("ping_attempts")]
        public short? PingAttempts { get; set; }

        [Column("wait_for_no_request_override")]
        public short? WaitForNoRequestOverride { get; set; }

        [Column("max_step_runtime_sec_override")]
        public short? MaxStepRuntimeSecOverride { get; set; }


        /// <summary>
        /// Associated the record in the api_push_template TABLE
        /// </summary>
        [Column("api_push_template_alerts_id")]
        public int? ApiPushTemplateRealTimeId { get; set; }

        /// <summary>
        /// Associates the ID in the api_post_url_real_time_format_type TABLE on what is this address post url
        /// </summary>
        [Column("api_post_url_real_time_format_type_id")]
        public byte? ApiPostUrlRealTimeFormatTypeId { get; set; }


        /// <summary>
        /// Amount of attempts the test should hit the post url address before Alering.
        /// </summary>
        [Column("api_post_url_real_time_num_of_attempts_before_alert")]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }



        /// <summary>
        /// API post url that will retrieve the real-time alert data in case Real-time is enable.
        /// </summary>
        [Column("api_post_url_real_time")]
        public string ApiPostUrlRealTime { get; set; }

        [Column("bandwidth_throttle_settings_id")]
        public int? BandwidthThrottleSettingsId { get; set; }

        [Column("subscribe_topic")]
        public string SubscribeTopic { get; set; }

        [Column("publish_topic")]
        public string PublishTopic { get; set; }

        [Column("publish_message")]
        public string PublishMessage { get; set; }

        [Column("certificate_thumbprint")]
        public byte[] CertificateThumbprint { get; set; }

        [Column("public_key_thumbprint")]
        public byte[] PublicKeyThumbprint { get; set; }

        [Column("certificate_name")]
        public string CertificateName { get; set; }

        [Column("test_template_id")]
        public int? TestTemplateId { get; set; }

        /// <summary>
        /// DnsQueryAttempts and the other byte? columns top out at 255, while short? columns such
        /// as DnsQueryTimeout and ContinuousFrequencyMSec top out at 32,767. The class checks
        /// neither range.
        /// </summary>
        [Column("dns_query_attempts")]
        public byte? DnsQueryAttempts { get; set; }

        [Column("dns_query_timeout")]
        public short? DnsQueryTimeout { get; set; }

        [Column("dscp_value")]
        public byte? DscpValue { get; set; }

        [Column("ecn_value")]
        public byte? EcnValue { get; set; }

        [Column("last_hop_probe_count")]
        public byte? LastHopProbeCount { get; set; }

        [Column("pings_per_hop")]
        public byte? PingsPerHop { get; set; }

        [Column("threshold_for_continuous_failing_hops")]
        public byte? ThresholdForContinuousFailingHops { get; set; }

        [Column("continuous_frequency_msec")]
        public short? ContinuousFrequencyMSec { get; set; }

        [Column("playback_time")]
        public byte? PlaybackTime { get; set; }

        [Column("data_webhook_push_api_endpoint_id")]
        public int? DataWebhookPushApiEndpointId { get; set; }

        /// <summary>
        /// ChangeDate and CreateDate are non-nullable, so an instance that never had them assigned
        /// holds DateTime.MinValue. Nothing in this class stamps them.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// ObjectId and ChangeLogId both return Id, so the two always report the same number.
        /// </summary>
        public long ObjectId => Id;

        /// <summary>
        /// Starts Version at 1 instead of the byte default of 0, and leaves Id at 0 for the
        /// database to fill in.
        /// </summary>
        public Test()
        {
            Version = 1;
        }

        /// <summary>
        /// Sets only Id, so every other property keeps its type default, including Version, which
        /// stays 0 here unlike with the parameterless constructor.
        /// </summary>
        public Test(long id)
        {
            Id = id;
        }
    }
}
