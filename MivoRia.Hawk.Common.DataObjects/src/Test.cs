/*
 * Maps one row of the test table to a LINQ to SQL entity. A test's scalar settings are
 * column-mapped auto-properties, and its single related rows sit behind private EntityRef fields:
 * division, product, two schedules, alert group, two Apdex thresholds, regex association, request
 * data and bulk URLs. A DataContext builds and saves the object by reading and writing those
 * properties, and fills each association on first access through the field its Storage string
 * names. Most columns join the optimistic-concurrency check only when their value has changed,
 * while the create and change-contact audit columns never do. A few members carry no mapping and
 * are either derived from mapped ones or never persisted.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// L2S data access
    /// </summary>
    [Table(Name = "test")]
    public class Test : IDataObject, ICanHaveAlertGroup, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Each EntityRef holds one associated entity that LINQ to SQL loads on the first read of
        /// the matching property. The Association attribute on that property refers to the field
        /// here by its Storage string, so renaming a field without changing that string breaks the
        /// mapping.
        /// </summary>
        private EntityRef<Division> _divisionRef;
        private EntityRef<Product> _productRef;
        private EntityRef<AlertGroup> _alertGroupRef;
        /// <summary>
        /// Two fields share the Schedule type and are told apart only by their Storage names and
        /// keys: this one follows MaintenanceScheduleId, the next one follows TestScheduleId.
        /// </summary>
        private EntityRef<Schedule> _maintenanceScheduleRef;
        private EntityRef<Schedule> _testScheduleRef;
        /// <summary>
        /// Both Apdex fields share a type; one backs ApdexThreshold, the other
        /// ApdexAvailabilityThreshold.
        /// </summary>
        private EntityRef<ApdexThreshold> _apdexThresholdRef;
        private EntityRef<ApdexThreshold> _apdexAvailabilityThresholdRef;
        private EntityRef<TestRequestData> _testRequestDataRef;
        private EntityRef<RegexAssociation> _regexAssociationRef;
        private EntityRef<TestBulkUrls> _testBulkUrlsRef;

        //constructors
        public Test()
        {
            // EntityRef is a struct, so each default is an empty reference with no entity assigned
            // or loaded yet.
            _divisionRef = default(EntityRef<Division>);
            _alertGroupRef = default(EntityRef<AlertGroup>);
            _productRef = default(EntityRef<Product>);
            _maintenanceScheduleRef = default(EntityRef<Schedule>);
            _testScheduleRef = default(EntityRef<Schedule>);
            _apdexThresholdRef = default(EntityRef<ApdexThreshold>);
            _testRequestDataRef = default(EntityRef<TestRequestData>);
            _regexAssociationRef = default(EntityRef<RegexAssociation>);
            _apdexAvailabilityThresholdRef = default(EntityRef<ApdexThreshold>);
            _testBulkUrlsRef = default(EntityRef<TestBulkUrls>);
            // New tests start at version 1; the column is TINYINT, so the byte holds 0 to 255.
            Version = 1;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so Version stays 0 here; the EntityRef
        /// fields still start empty because struct fields default that way.
        /// </summary>
        public Test(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Read-only and unmapped: it returns the same value as Id, so it is 0 until an insert has
        /// filled Id.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        /// <summary>
        /// The database assigns the key: LINQ to SQL leaves this column out of the INSERT and,
        /// because of AutoSync.OnInsert, reads the new value back into Id after SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// UpdateCheck.WhenChanged puts this column into the UPDATE's WHERE clause with its
        /// original value only when it was modified. A concurrent edit of the same column then
        /// makes the update match no row, and SubmitChanges raises a ChangeConflictException. The
        /// same holds for every WhenChanged column below.
        /// </summary>
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        /// <summary>
        /// ThisKey ties the association to DivisionId; with no OtherKey given, the Division side's
        /// primary key is used.
        /// </summary>
        [Association(Storage = "_divisionRef", ThisKey = "DivisionId")]
        public Division Division
        {
            get { return _divisionRef.Entity; }
            // Only swaps the entity inside the EntityRef; nothing in this class copies the new
            // entity's key into DivisionId. The Product, schedule and alert-group setters below
            // work the same way.
            set { _divisionRef.Entity = value; }
        }

        [Column(Name = "product_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int ProductId { get; set; }

        [Association(Storage = "_productRef", ThisKey = "ProductId")]
        public Product Product
        {
            get { return _productRef.Entity; }
            set { _productRef.Entity = value; }
        }

        [Column(Name = "test_folder_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestFolderId { get; set; }

        [Column(Name = "version", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Version { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "test_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TestTypeId { get; set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DisplayTestTypeId { get; set; }

        /// <summary>
        /// Stored as BIGINT, so the long gives 64 flag bits. This column is required, while the two
        /// bit-flag columns after it are nullable and can be absent rather than zero.
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags { get; set; }

        [Column(Name = "test_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? TestBitFlags { get; set; }

        [Column(Name = "test_level_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? TestLevelBitFlags { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Required DATETIME: a DateTime left at its default of year 1 is below the SQL DATETIME
        /// minimum of 1753, so it must be set before insert.
        /// </summary>
        [Column(Name = "start_time", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Null means no end time; nothing in this class checks that it falls after StartTime.
        /// </summary>
        [Column(Name = "end_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Length limits such as 2048 come only from DbType; the property itself accepts a string
        /// of any length.
        /// </summary>
        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }

        [Column(Name = "real_user_url", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RealUserUrl { get; set; }

        [Column(Name = "http_method_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte HttpMethodTypeId { get; set; }

        [Column(Name = "request_post_data_format_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? RequestPostDataFormatTypeId { get; set; }

        [Column(Name = "additional_configuration_data", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AdditionalConfigurationData { get; set; }

        [Column(Name = "authentication_method_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AuthenticationMethodTypeId { get; set; }

        [Column(Name = "authentication_username", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AuthenticationUserName { get; set; }

        /// <summary>
        /// Password and key are both nullable byte arrays, each declared as up to 64 bytes.
        /// </summary>
        [Column(Name = "authentication_password", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationPassword { get; set; }

        [Column(Name = "authentication_password_key", DbType = "VARBINARY(64)", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] AuthenticationPasswordKey { get; set; }

        [Column(Name = "run_minute_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? RunMinuteBitFlags { get; set; }

        [Column(Name = "test_schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestScheduleId { get; set; }

        [Column(Name = "application_version_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ApplicationVersionTypeId { get; set; }

        [Column(Name = "application_version_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApplicationVersionId { get; set; }

        /// <summary>
        /// Resolved through TestScheduleId; when that id is null there is no row to load and the
        /// property reads null.
        /// </summary>
        [Association(Storage = "_testScheduleRef", ThisKey = "TestScheduleId")]
        public Schedule TestSchedule
        {
            get { return _testScheduleRef.Entity; }
            set { _testScheduleRef.Entity = value; }
        }

        /// <summary>
        /// Neither ThisKey nor OtherKey is given, so LINQ to SQL joins on the primary keys of both
        /// types: this test's Id against ApdexThreshold's key. ApdexAvailabilityThreshold and
        /// RegexAssociation below are declared the same way.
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
        /// Here the keys are explicit: the other table's TestId must equal this test's Id, and the
        /// EntityRef exposes a single matching row.
        /// </summary>
        [Association(Storage = "_testRequestDataRef", ThisKey = "Id", OtherKey = "TestId")]
        public TestRequestData TestRequestData
        {
            get { return _testRequestDataRef.Entity; }
            set { _testRequestDataRef.Entity = value; }
        }

        /// <summary>
        /// Same pairing as TestRequestData: the row whose TestId equals this test's Id.
        /// </summary>
        [Association(Storage = "_testBulkUrlsRef", ThisKey = "Id", OtherKey = "TestId")]
        public TestBulkUrls TestBulkUrls
        {
            get { return _testBulkUrlsRef.Entity; }
            set { _testBulkUrlsRef.Entity = value; }
        }

        /// <summary>
        /// Has no Column or Association attribute, so LINQ to SQL neither loads nor saves it; it
        /// stays null unless other code sets it.
        /// </summary>
        public TestMiniHar TestMinHar { get; set; }

        [Column(Name = "maintenance_schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MaintenanceScheduleId { get; set; }

        /// <summary>
        /// Second Schedule association, kept apart from TestSchedule by its own Storage field and
        /// key.
        /// </summary>
        [Association(Storage = "_maintenanceScheduleRef", ThisKey = "MaintenanceScheduleId")]
        public Schedule MaintenanceSchedule
        {
            get { return _maintenanceScheduleRef.Entity; }
            set { _maintenanceScheduleRef.Entity = value; }
        }

        /// <summary>
        /// Nullable, so a test can have no alert group; the AlertGroup property then reads null.
        /// </summary>
        [Column(Name = "alert_group_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AlertGroupId { get; set; }

        [Association(Storage = "_alertGroupRef", ThisKey = "AlertGroupId")]
        public AlertGroup AlertGroup
        {
            get { return _alertGroupRef.Entity; }
            set { _alertGroupRef.Entity = value; }
        }

        /// <summary>
        /// Each of the five required byte settings from here on is 0 on a new object, and 0 is what
        /// gets inserted unless it is set.
        /// </summary>
        [Column(Name = "utilize_advanced_setting_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte UtilizeAdvancedSettingTypeId { get; set; }

        [Column(Name = "utilize_request_setting_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte UtilizeRequestSettingTypeId { get; set; }

        [Column(Name = "utilize_schedule_setting_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte UtilizeScheduleSettingTypeId { get; set; }

        [Column(Name = "utilize_alert_setting_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte UtilizeAlertSettingTypeId { get; set; }

        [Column(Name = "utilize_custom_test_data_setting_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte UtilizeCustomTestDataSettingTypeId { get; set; }

        /// <summary>
        /// Both round-robin columns are nullable; the amount is a byte, so at most 255.
        /// </summary>
        [Column(Name = "round_robin_amount", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? RoundRobinAmount { get; set; }

        [Column(Name = "round_robin_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? RoundRobinTypeId { get; set; }

        [Column(Name = "ack_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AcknowledgeContactId { get; set; }

        [Column(Name = "file_reference_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public int? FileReferenceId { get; set; }

        [Column(Name = "ftp_test_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FtpTestBitFlags { get; set; }

        [Column(Name = "ftp_test_upload_file_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FtpTestUploadFileSize { get; set; }

        /// <summary>
        /// SMALLINT maps to short, which limits values to -32768 through 32767; the same holds for
        /// the other short columns below.
        /// </summary>
        [Column(Name = "capture_snapshot_film_strip_freq", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? CaptureSnapshotFilmStripFreq { get; set; }

        [Column(Name = "expiration_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ExpirationContactId { get; set; }

        [Column(Name = "expiration_contact_group_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ExpirationContactGroupId { get; set; }

        [Column(Name = "expiration_status_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ExpirationStatusTypeId { get; set; }

        [Column(Name = "ping_override", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string PingOverride { get; set; }

        [Column(Name = "cross_level_test_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CrossLevelTestBitFlags { get; set; }

        [Column(Name = "dns_query_type_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DnsQueryTypeId { get; set; }

        [Column(Name = "pause_expiration", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? PauseExpiration { get; set; }

        [Column(Name = "emulated_plus_user_agent_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? EmulatedPlusUserAgentTypeId { get; set; }

        [Column(Name = "width", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Width { get; set; }

        [Column(Name = "height", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? Height { get; set; }

        [Column(Name = "http_settings_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte HttpSettingsId { get; set; }

        [Column(Name = "synthetic_network_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? SyntheticNetworkTypeId { get; set; }

        [Column(Name = "ping_buffer_size", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PingBufferSize { get; set; }

        [Column(Name = "ping_attempts", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? PingAttempts { get; set; }

        [Column(Name = "wait_for_no_request_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? WaitForNoRequestOverride { get; set; }

        [Column(Name = "max_step_runtime_sec_override", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxStepRuntimeSecOverride { get; set; }

        [Column(Name = "api_push_template_alerts_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ApiPushTemplateAlertsId { get; set; }

        /// <summary>
        /// Unmapped alias for ApiPushTemplateAlertsId: reading or writing either name touches the
        /// same api_push_template_alerts_id column, so the two can never hold different values.
        /// </summary>
        public int? ApiPushTemplateRealTimeId
        {
            get { return ApiPushTemplateAlertsId; }
            set { ApiPushTemplateAlertsId = value; }
        }

        [Column(Name = "api_post_url_real_time_format_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ApiPostUrlRealTimeFormatTypeId { get; set; }

        /// <summary>
        /// Required byte, so a new object inserts 0 attempts unless this is set.
        /// </summary>
        [Column(Name = "api_post_url_real_time_num_of_attempts_before_alert", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert { get; set; }

        [Column(Name = "api_post_url_real_time", DbType = "VARCHAR(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string ApiPostUrlRealTime { get; set; }

        [Column(Name = "bandwidth_throttle_settings_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? BandwidthThrottleSettingsId { get; set; }

        [Column(Name = "subscribe_topic", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string SubscribeTopic { get; set; }

        [Column(Name = "publish_topic", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string PublishTopic { get; set; }

        [Column(Name = "publish_message", DbType = "NVARCHAR(2048)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string PublishMessage { get; set; }

        [Column(Name = "certificate_thumbprint", DbType = "VARBINARY(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] CertificateThumbprint { get; set; }

        [Column(Name = "public_key_thumbprint", DbType = "VARBINARY(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte[] PublicKeyThumbprint { get; set; }

        [Column(Name = "certificate_name", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string CertificateName { get; set; }

        [Column(Name = "test_template_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestTemplateId { get; set; }

        [Column(Name = "dscp_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DscpValue { get; set; }

        [Column(Name = "ecn_value", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? EcnValue { get; set; }

        [Column(Name = "last_hop_probe_count", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? LastHopProbeCount { get; set; }

        [Column(Name = "pings_per_hop", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? PingsPerHop { get; set; }

        [Column(Name = "threshold_for_continuous_failing_hops", CanBeNull = true, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ThresholdForContinuousFailingHops { get; set; }

        /// <summary>
        /// Milliseconds held in a short: the largest value, 32767, is about 32.8 seconds.
        /// </summary>
        [Column(Name = "continuous_frequency_msec", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public short? ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// Required and included in the update check when changed, unlike the audit columns after
        /// it. Like StartTime, it needs a real date before insert, and this class never sets it.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the concurrency WHERE clause, so concurrent
        /// changes to it never cause a conflict.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Filled by the database on insert and read back through AutoSync.OnInsert; being
        /// DbGenerated, it is left out of the INSERT, so a value set beforehand is not written.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
