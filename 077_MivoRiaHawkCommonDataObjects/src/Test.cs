/*
 * Maps one row of the test table to an object for LINQ to SQL. Each property with a Column
 * attribute binds to one column of the stated SQL type, and each EntityRef field holds a related
 * row that an association property exposes. Foreign-key columns such as DivisionId are separate
 * from their association properties: the setters here write only the entity and never the key, so
 * a caller that changes one must keep the other in step. Request data and bulk URLs sit in other
 * tables and point back to this test through their TestId column, which is matched against Id. Id
 * and CreateDate come from the database on insert and are copied back afterwards, so both hold
 * their defaults until the row has been submitted.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Only members with a Column or Association attribute are read from or written to this table;
    /// the others live only in memory.
    /// </summary>
    [Table(Name = ("test"))]
    public class Test : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// LINQ to SQL finds these fields through the Storage strings in the Association
        /// attributes, so renaming a field means changing the matching Storage string as well.
        /// </summary>
        private EntityRef<Division> _divisionRef;
        private EntityRef<Product> _productRef;
        private EntityRef<AlertGroup> _alertGroupRef;
        /// <summary>
        /// Two references to the same Schedule type, kept apart by their keys:
        /// MaintenanceScheduleId for this one and TestScheduleId for the next.
        /// </summary>
        private EntityRef<Schedule> _maintenanceScheduleRef;
        private EntityRef<Schedule> _testScheduleRef;
        private EntityRef<ApdexThreshold> _apdexThresholdRef;
        private EntityRef<ApdexThreshold> _apdexAvailabilityThresholdRef;
        private EntityRef<TestRequestData> _testRequestDataRef;
        private EntityRef<RegexAssociation> _regexAssociationRef;
        private EntityRef<TestBulkUrls> _testBulkUrlsRef;

        /// <summary>
        /// Mirrors Id, so it reads 0 until the row has been inserted and the generated key copied
        /// back.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        #region Ctors
        /// <summary>
        /// Each EntityRef starts empty, the same state the fields would have without these
        /// assignments; Version starts at 1 for a new object.
        /// </summary>
        public Test()
        {
            _divisionRef =  default(EntityRef<Division>);
            _alertGroupRef = default(EntityRef<AlertGroup>);
            _productRef = default(EntityRef<Product>);
            _maintenanceScheduleRef = default(EntityRef<Schedule>);
            _testScheduleRef = default(EntityRef<Schedule>);
            _apdexThresholdRef = default(EntityRef<ApdexThreshold>);
            _testRequestDataRef = default(EntityRef<TestRequestData>);
            _regexAssociationRef = default(EntityRef<RegexAssociation>);
            _apdexAvailabilityThresholdRef = default(EntityRef<ApdexThreshold>);
            _testBulkUrlsRef  = default(EntityRef<TestBulkUrls>); 
            Version = 1;
        }
        /// <summary>
        /// Sets only Id and does not run the parameterless constructor, so Version stays 0 unless
        /// the caller sets it.
        /// </summary>
        public Test(long id)
        {
            Id = id;
        }
        #endregion

        /// <summary>
        /// Because of IsDbGenerated, this value is left out of the INSERT, and AutoSync.OnInsert
        /// copies the generated BIGINT back here after SubmitChanges. Any value set before insert
        /// is not sent.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, Name = ("id"), DbType = "BIGINT", AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// UpdateCheck.WhenChanged puts this column's original value into the
        /// optimistic-concurrency check of an UPDATE only when the property was changed. Every
        /// WhenChanged column below works the same way.
        /// </summary>
        [Column(Name = ("division_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = false)]
        public int DivisionId { get; set; }

        /// <summary>
        /// Resolves to the Division whose key equals DivisionId. Assigning a Division stores it in
        /// _divisionRef only and leaves DivisionId as it was. The same holds for the other keyed
        /// associations below.
        /// </summary>
        [Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
        public Division Division
        {
            get { return _divisionRef.Entity; }
            set { _divisionRef.Entity = value; }
        }

        [Column(Name = ("product_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = false)]
        public int ProductId { get; set; }

        [Association(Storage = "_productRef", ThisKey = "ProductId")]
        public Product Product
        {
            get { return _productRef.Entity; }
            set { _productRef.Entity = value; }
        }

        /// <summary>
        /// Nullable and with no association in this class, so a folder is referenced here by key
        /// alone.
        /// </summary>
        [Column(Name = ("test_folder_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? TestFolderId { get; set; }

        /// <summary>
        /// TINYINT maps to byte, so the range is 0 to 255. The parameterless constructor sets it to
        /// 1.
        /// </summary>
        [Column(Name = ("version"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte Version { get; set; }

        [Column(Name = ("name"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(128)", CanBeNull = false)]
        public string Name { get; set; }

        [Column(Name = ("description"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)")]
        public string Description { get; set; }

        [Column(Name = ("test_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte TestTypeId { get; set; }

        [Column(Name = ("test_type_display_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT",CanBeNull = false)]
        public byte DisplayTestTypeId { get; set; }

        /// <summary>
        /// BIGINT gives 64 bit positions that are tested with masks; for example,
        /// (MonitorTypeBitFlags &amp; (1L &lt;&lt; 3)) != 0 checks bit 3. Unlike TestBitFlags and
        /// TestLevelBitFlags below, this one cannot be null.
        /// </summary>
        [Column(Name = ("monitor_type_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "BIGINT", CanBeNull = false)]
        public long MonitorTypeBitFlags { get; set; }
        
        [Column(Name = ("test_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "BIGINT", CanBeNull = true)]
        public long? TestBitFlags { get; set; }
        
        [Column(Name = ("test_level_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "BIGINT", CanBeNull = true)]
        public long? TestLevelBitFlags { get; set; }

        [Column(Name = ("status_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// SQL Server DATETIME cannot store DateTime.MinValue, so leaving this non-null column at
        /// its default makes the insert fail. EndTime below may be null instead.
        /// </summary>
        [Column(Name = ("start_time"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "DATETIME", CanBeNull = false)]
        public DateTime StartTime { get; set; }

        [Column(Name = ("end_time"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "DATETIME")]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Holds at most 2048 characters and may be null, unlike Name, which is required.
        /// </summary>
        [Column(Name = ("url"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string Url { get; set; }

        [Column(Name = ("real_user_url"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(512)")]
        public string RealUserUrl { get; set; }

        [Column(Name = ("http_method_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte HttpMethodTypeId { get; set; }

        [Column(Name = ("request_post_data_format_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? RequestPostDataFormatTypeId { get; set; }

        [Column(Name = ("additional_configuration_data"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)")]
        public string AdditionalConfigurationData { get; set; }

        [Column(Name = ("authentication_method_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column(Name = ("authentication_username"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(128)")]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// Raw bytes of at most 64 each, stored as given together with the key column below.
        /// Nothing in this class converts them.
        /// </summary>
        [Column(Name = ("authentication_password"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARBINARY(64)")]
        public byte[] AuthenticationPassword { get; set; }

        [Column(Name = ("authentication_password_key"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARBINARY(64)")]
        public byte[] AuthenticationPasswordKey { get; set; }

        [Column(Name = ("run_minute_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "BIGINT")]
        public long? RunMinuteBitFlags { get; set; }

        [Column(Name = ("test_schedule_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? TestScheduleId { get; set; }

        [Column(Name = ("application_version_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? ApplicationVersionTypeId { get; set; }

        [Column(Name = ("application_version_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = true)]
        public int? ApplicationVersionId { get; set; }

        /// <summary>
        /// Resolves to the Schedule whose key equals TestScheduleId. A null TestScheduleId matches
        /// no row, so the property then reads null.
        /// </summary>
        [Association(Storage = "_testScheduleRef", ThisKey = "TestScheduleId")]
        public Schedule TestSchedule
        {
            get { return _testScheduleRef.Entity; }
            set { _testScheduleRef.Entity = value; }
        }

        /// <summary>
        /// Names no ThisKey or OtherKey, and no column of this class holds a key for it. The
        /// availability threshold and the regex association below are declared the same way, each
        /// with its own storage field even though the two thresholds share a type.
        /// </summary>
        [Association(Storage = "_apdexThresholdRef")]
        public ApdexThreshold ApdexThreshold
        {
            get { return _apdexThresholdRef.Entity; }
            set { _apdexThresholdRef.Entity = value; }
        }

        [Association(Storage = "_apdexAvailabilityThresholdRef")]
        public ApdexThreshold ApdexAvailabilityThreshold
        {
            get { return _apdexAvailabilityThresholdRef.Entity; }
            set { _apdexAvailabilityThresholdRef.Entity = value; }
        }

        [Association(Storage = "_regexAssociationRef")]
        public RegexAssociation RegexAssociation
        {
            get { return _regexAssociationRef.Entity; }
            set { _regexAssociationRef.Entity = value; }
        }

        /// <summary>
        /// Keyed in the reverse direction: ThisKey is Id and OtherKey is TestId, so the related row
        /// carries this test's Id in its own TestId column. It can only be matched once Id holds
        /// its generated value.
        /// </summary>
        [Association(Storage = "_testRequestDataRef", ThisKey = "Id", OtherKey = "TestId")]
        public TestRequestData TestRequestData
        {
            get { return _testRequestDataRef.Entity; }
            set { _testRequestDataRef.Entity = value; }
        }

        /// <summary>
        /// Same reverse keying as TestRequestData; TestBulkUrls.TestId is a BIGINT so that it
        /// matches this long Id.
        /// </summary>
        [Association(Storage = "_testBulkUrlsRef", ThisKey = "Id", OtherKey = "TestId")]
        public TestBulkUrls TestBulkUrls
        {
            get { return _testBulkUrlsRef.Entity; }
            set { _testBulkUrlsRef.Entity = value; }
        }

        /// <summary>
        /// Has no mapping attribute, so queries never fill it and submits never save it.
        /// </summary>
        public TestMiniHar TestMinHar { get; set; }

        [Column(Name = ("maintenance_schedule_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? MaintenanceScheduleId { get; set; }

        /// <summary>
        /// Resolves through MaintenanceScheduleId into its own storage field, separate from
        /// TestSchedule even though both hold a Schedule.
        /// </summary>
        [Association(Storage = "_maintenanceScheduleRef", ThisKey = "MaintenanceScheduleId")]
        public Schedule MaintenanceSchedule
        {
            get { return _maintenanceScheduleRef.Entity; }
            set { _maintenanceScheduleRef.Entity = value; }
        }

        [Column(Name = ("alert_group_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? AlertGroupId { get; set; }

        /// <summary>
        /// Resolves to the AlertGroup whose key equals AlertGroupId; a null AlertGroupId gives a
        /// null AlertGroup.
        /// </summary>
        [Association(Storage = "_alertGroupRef", ThisKey = "AlertGroupId")]
        public AlertGroup AlertGroup
        {
            get { return _alertGroupRef.Entity; }
            set { _alertGroupRef.Entity = value; }
        }

        /// <summary>
        /// These five settings are non-null TINYINT columns, so a new object sends 0 for each
        /// unless a value is set first.
        /// </summary>
        [Column(Name = ("utilize_advanced_setting_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte UtilizeAdvancedSettingTypeId { get; set; }

        [Column(Name = ("utilize_request_setting_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte UtilizeRequestSettingTypeId { get; set; }

        [Column(Name = ("utilize_schedule_setting_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte UtilizeScheduleSettingTypeId { get; set; }

        [Column(Name = ("utilize_alert_setting_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte UtilizeAlertSettingTypeId { get; set; }

        [Column(Name = ("utilize_custom_test_data_setting_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte UtilizeCustomTestDataSettingTypeId { get; set; }

        /// <summary>
        /// Nullable byte, so the range is 0 to 255 or null.
        /// </summary>
        [Column(Name = ("round_robin_amount"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT")]
        public byte? RoundRobinAmount { get; set; }

        [Column(Name = ("round_robin_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT")]
        public byte? RoundRobinTypeId { get; set; }

        [Column(Name = ("ack_contact_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? AcknowledgeContactId { get; set; }

        [Column(Name = ("file_reference_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = true)]
        public int? FileReferenceId { get; set; }

        [Column(Name = ("ftp_test_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? FtpTestBitFlags { get; set; }

        [Column(Name = ("ftp_test_upload_file_size"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? FtpTestUploadFileSize { get; set; }

        /// <summary>
        /// SMALLINT maps to short, with a largest value of 32767.
        /// </summary>
        [Column(Name = ("capture_snapshot_film_strip_freq"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? CaptureSnapshotFilmStripFreq { get; set; }

        
        [Column(Name = ("expiration_contact_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? ExpirationContactId { get; set; }

        [Column(Name = ("expiration_contact_group_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? ExpirationContactGroupId { get; set; }

        [Column(Name = ("expiration_status_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT")]
        public byte? ExpirationStatusTypeId { get; set; }

        [Column(Name = ("ping_override"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)", CanBeNull = true)]
        public string PingOverride { get; set; }

        [Column(Name = ("cross_level_test_bit_flags"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? CrossLevelTestBitFlags { get; set; }

        [Column(Name = ("dns_query_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT")]
        public int? DnsQueryTypeId { get; set; }

        /// <summary>
        /// Nullable; null and a past time are distinct values to the database.
        /// </summary>
        [Column(Name = ("pause_expiration"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "DATETIME")]
        public DateTime? PauseExpiration { get; set; }

        [Column(Name = ("emulated_plus_user_agent_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT", CanBeNull = true)]
        public short? EmulatedPlusUserAgentTypeId { get; set; }

        [Column(Name = ("width"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? Width { get; set; }

        [Column(Name = ("height"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? Height { get; set; }

        /// <summary>
        /// Unlike most *Id columns here it is a non-null byte, so 0 is sent when it is not set.
        /// </summary>
        [Column(Name = ("http_settings_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte HttpSettingsId { get; set; }

        [Column(Name = ("synthetic_network_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT")]
        public byte? SyntheticNetworkTypeId { get; set; }

        [Column(Name = ("ping_buffer_size"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? PingBufferSize { get; set; }

        [Column(Name = ("ping_attempts"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? PingAttempts { get; set; }

        [Column(Name = ("wait_for_no_request_override"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? WaitForNoRequestOverride { get; set; }

        [Column(Name = ("max_step_runtime_sec_override"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT")]
        public short? MaxStepRuntimeSecOverride { get; set; }

        [Column(Name = ("api_push_template_alerts_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = true)]
        public int? ApiPushTemplateAlertsId { get; set; }

        /// <summary>
        /// Has no mapping attribute and reads and writes ApiPushTemplateAlertsId, so setting either
        /// property changes the same stored column.
        /// </summary>
        public int? ApiPushTemplateRealTimeId
        { 
            get { return ApiPushTemplateAlertsId;}
            set { ApiPushTemplateAlertsId = value; }
        }

        [Column(Name = ("api_post_url_real_time_format_type_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? ApiPostUrlRealTimeFormatTypeId { get; set; }

        /// <summary>
        /// Non-null byte, so 0 is stored unless a count is set.
        /// </summary>
        [Column(Name = ("api_post_url_real_time_num_of_attempts_before_alert"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = false)]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }

        /// <summary>
        /// Declared VARCHAR, not NVARCHAR like the other text columns, so characters outside the
        /// column's code page may not survive a round trip.
        /// </summary>
        [Column(Name = ("api_post_url_real_time"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARCHAR(1024)", CanBeNull = true)]
        public string ApiPostUrlRealTime { get; set; }

        [Column(Name = ("bandwidth_throttle_settings_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = true)]
        public int? BandwidthThrottleSettingsId { get; set; }

        [Column(Name = ("subscribe_topic"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)", CanBeNull = true)]
        public string SubscribeTopic { get; set; }

        [Column(Name = ("publish_topic"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(255)", CanBeNull = true)]
        public string PublishTopic { get; set; }

        [Column(Name = ("publish_message"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string PublishMessage { get; set; }

        /// <summary>
        /// Raw bytes of at most 255 each, nullable, compared byte for byte by the database.
        /// </summary>
        [Column(Name = ("certificate_thumbprint"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARBINARY(255)", CanBeNull = true)]
        public byte[] CertificateThumbprint { get; set; }

        [Column(Name = ("public_key_thumbprint"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "VARBINARY(255)", CanBeNull = true)]
        public byte[] PublicKeyThumbprint { get; set; }

        [Column(Name = ("certificate_name"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "NVARCHAR(64)", CanBeNull = true)]
        public string CertificateName { get; set; }

        [Column(Name = ("test_template_id"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "INT", CanBeNull = true)]
        public int? TestTemplateId { get; set; }

        [Column(Name = ("dscp_value"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? DscpValue { get; set; }

        [Column(Name = ("ecn_value"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? EcnValue { get; set; }

        [Column(Name = ("last_hop_probe_count"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? LastHopProbeCount { get; set; }

        [Column(Name = ("pings_per_hop"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? PingsPerHop { get; set; }

        [Column(Name = ("threshold_for_continuous_failing_hops"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "TINYINT", CanBeNull = true)]
        public byte? ThresholdForContinuousFailingHops { get; set; }

        /// <summary>
        /// SMALLINT caps this at 32767 milliseconds, about 32.7 seconds.
        /// </summary>
        [Column(Name = ("continuous_frequency_msec"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "SMALLINT", CanBeNull = true)]
        public short? ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// Not generated by the database, so the caller must set it, and the DATETIME range limit
        /// noted at StartTime applies.
        /// </summary>
        [Column(Name = ("change_date"), UpdateCheck = UpdateCheck.WhenChanged, DbType = "DATETIME", CanBeNull = false)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the concurrency check of every UPDATE.
        /// </summary>
        [Column(Name = ("change_contact_id"), UpdateCheck = UpdateCheck.Never, DbType = "INT")]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Generated by the database: it is left out of the INSERT and copied back afterwards
        /// through AutoSync.OnInsert, and it is never part of the concurrency check.
        /// </summary>
        [Column(Name = ("create_date"), UpdateCheck = UpdateCheck.Never, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, DbType = "DATETIME", CanBeNull = false)]
        public DateTime CreateDate { get; set; }

        [Column(Name = ("create_contact_id"), UpdateCheck = UpdateCheck.Never, DbType = "INT")]
        public int? CreateContactId { get; set; }
    }
}
