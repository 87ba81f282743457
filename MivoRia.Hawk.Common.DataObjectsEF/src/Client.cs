/*
 * Maps the client table, with one wide row per client holding partition ids, status and payment
 * codes, locale settings, separate contact and billing addresses, display and settings bit fields,
 * a long list of per-client limits, capture settings, logo fields and external customer ids.
 * Entity Framework binds each property to its column by the Column name, so where a property is
 * renamed (ContactCountryStateName, DisplayTestTypeBitFlags, MaxActiveIETests, LogoImageUrl and
 * others), LINQ uses the property and SQL uses the column. Value-type columns are required, and
 * nullable ones read back as null when the database holds NULL.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("client")]
    public class Client : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Unmapped, since it has no setter; it returns Id as a long.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }

        /// <summary>
        /// The database generates Id on insert and Entity Framework writes it back after
        /// SaveChanges, so before that a new client reads 0, and so does ChangeLogId.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// PartitionId is required, while RealUserPartitionId may be null.
        /// </summary>
        [Column("partition_id")]
        public int PartitionId { get; set; }

        [Column("real_user_partition_id")]
        public int? RealUserPartitionId { get; set; }

        [Column("reseller_id")]
        public int? ResellerId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is component-model metadata and does not initialise the property; a new
        /// Client starts with 0 here only because that is the CLR default for byte.
        /// </summary>
        [Column("status_type_id")]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("payment_status_id")]
        [DefaultValue((byte)0)]
        public byte PaymentStatusId { get; set; }

        /// <summary>
        /// A nullable DateTime, unlike CreateDate and ChangeDate, which hold DateTime.MinValue when
        /// never set.
        /// </summary>
        [Column("trial_start_date")]
        public DateTime? TrialStartDate { get; set; }

        [Column("timezone_id")]
        [DefaultValue((byte)0)]
        public byte TimeZoneId { get; set; }

        [Column("language_id")]
        [DefaultValue((byte)0)]
        public byte LanguageId { get; set; }

        [Column("is_start_of_week_monday")]
        [DefaultValue(false)]
        public bool IsStartOfWeekMonday { get; set; }

        [Column("contact_address")]
        public string ContactAddress { get; set; }
        
        [Column("contact_address2")]
        public string ContactAddress2 { get; set; }

        [Column("contact_city")]
        public string ContactCity { get; set; }

        /// <summary>
        /// Each address keeps both a free-text state name and a nullable state id, and nothing here
        /// keeps the two consistent.
        /// </summary>
        [Column("contact_country_state")]
        public string ContactCountryStateName { get; set; }

        [Column("contact_country_state_id")]
        public int? ContactCountryStateId { get; set; }

        [Column("contact_postal_code")]
        public string ContactPostalCode { get; set; }

        /// <summary>
        /// Country ids are non-nullable shorts for both addresses, so an unset value saves as 0.
        /// </summary>
        [Column("contact_country_id")]
        public short ContactCountryId { get; set; }

        [Column("contact_work_phone")]
        public string ContactWorkPhone { get; set; }

        [Column("contact_fax")]
        public string ContactFax { get; set; }

        [Column("billing_name")]
        public string BillingName { get; set; }

        [Column("billing_email")]
        public string BillingEmail { get; set; }

        [Column("billing_address")]
        public string BillingAddress { get; set; }

        [Column("billing_address2")]
        public string BillingAddress2 { get; set; }

        [Column("billing_city")]
        public string BillingCity { get; set; }

        [Column("billing_country_state")]
        public string BillingCountryStateName { get; set; }

        [Column("billing_country_state_id")]
        public int? BillingCountryStateId { get; set; }

        [Column("billing_postal_code")]
        public string BillingPostalCode { get; set; }

        [Column("billing_country_id")]
        public short BillingCountryId { get; set; }

        [Column("billing_work_phone")]
        public string BillingWorkPhone { get; set; }

        [Column("billing_fax")]
        public string BillingFax { get; set; }

        /// <summary>
        /// A required 32-bit int, while the search and frequency flag columns below are nullable
        /// ints.
        /// </summary>
        [Column("test_type_display_flags")]
        public int DisplayTestTypeBitFlags { get; set; }
        
        [Column("test_type_search_flags")]
        public int? DisplayTestTypeSearchBitFlags { get; set; }

        [Column("test_frequency_display_flags")]
        public int? DisplayFrequencyBitFlags { get; set; }

        /// <summary>
        /// A nullable byte, so 0 to 255 or null.
        /// </summary>
        [Column("round_robin_amount")]
        public byte? RoundRobinAmount { get; set; }

        [Column("real_user_sample_rate")]
        [DefaultValue(false)]
        public int? RealUserSampleRate { get; set; }

        [Column("max_reports")]
        [DefaultValue(false)]
        public int? MaxReports { get; set; }

        [Column("max_report_templates")]
        [DefaultValue(false)]
        public int? MaxReportTemplates { get; set; }

        [Column("max_tracepoints")]
        [DefaultValue(false)]
        public int? MaxTracepoints { get; set; }

        [Column("max_indicators")]
        [DefaultValue(false)]
        public int? MaxIndicators { get; set; }

        /// <summary>
        /// The limit types vary: MaxWidgets is a short, up to 32,767, and MaxDashboards is a byte,
        /// up to 255, so larger limits cannot be stored.
        /// </summary>
        [Column("max_widgets")]
        [DefaultValue(false)]
        public short? MaxWidgets { get; set; }

        [Column("max_dashboards")]
        [DefaultValue(false)]
        public byte? MaxDashboards { get; set; }

        [Column("max_indexes")]
        [DefaultValue(false)]
        public int? MaxIndexes { get; set; }

        /// <summary>
        /// From here the limits are non-nullable ints, so they always hold a number, which is 0
        /// when never set.
        /// </summary>
        [Column("max_products")]
        public int MaxProducts { get; set; }

        [Column("max_tests")]
        public int MaxTests { get; set; }

        [Column("max_active_tests")]
        public int MaxActiveTests { get; set; }

        [Column("max_active_ie7_tests")]
        public int MaxActiveIETests { get; set; }

        [Column("max_active_chrome_tests")]
        public int MaxActiveChromeTests { get; set; }

        [Column("max_active_mobile_tests")]
        public int MaxActiveMobileTests { get; set; }

        [Column("max_active_emulated_tests")]
        public int MaxActiveEmulatedTests { get; set; }

        [Column("max_active_emulated_plus_tests")]
        public int MaxActiveEmulatedPlusTests { get; set; }

        [Column("max_active_mobile_playback_tests")]
        public int MaxActiveMobilePlaybackTests { get; set; }

        [Column("max_active_streaming_tests")]
        public int MaxActiveStreamingTests { get; set; }

        [Column("max_active_bgp_tests")]
        public int MaxActiveBgpTests { get; set; }

        [Column("max_favorite_charts")]
        public int MaxFavoriteCharts { get; set; }

        [Column("max_allowed_api_endpoints")]
        public int MaxAllowedApiEndpoints { get; set; }

        [Column("max_allowed_apm_endpoints")]
        public int MaxAllowedApmEndpoints { get; set; }

        [Column("max_allowed_apm_applications")]
        public int MaxAllowedApmApplications { get; set; }

        /// <summary>
        /// A byte, so at most 255 per division.
        /// </summary>
        [Column("max_allowed_pull_api_consumers_per_division")]
        public byte MaxAllowedPullAPIConsumersPerDivision { get; set; }

        [Column("test_size_price_threshold")]
        public short TestSizePriceThreshold { get; set; }

        /// <summary>
        /// Three 64-bit settings columns give 192 bits together, and a nullable long follows for
        /// search settings.
        /// </summary>
        [Column("settings_bit_flags")]
        public long SettingsBitFlags { get; set; }

        [Column("settings_bit_flags_2")]
        public long SettingsBitFlags2 { get; set; }

        [Column("settings_bit_flags_3")]
        public long SettingsBitFlags3 { get; set; }

        [Column("settings_search_bit_flags")]
        public long? SettingsSearchBitFlags { get; set; }

        /// <summary>
        /// A short?, so up to 32,767 or null.
        /// </summary>
        [Column("min_filmstrip_frequency")]
        public short? MinFilmstripFrequency { get; set; }

        [Column("default_data_type_id")]
        public byte? DefaultDataTypeId { get; set; }

        /// <summary>
        /// Stored as a single-precision float, which keeps about seven significant digits.
        /// </summary>
        [Column("default_data_type_modifier")]
        public float? DefaultDataTypeModifier { get; set; }

        [Column("account_activity_last_email_date")]
        public DateTime? AccountActivityLastEmailDate { get; set; }

        [Column("pull_api_limit_id")]
        public int PullApiLimitId { get; set; }

        /// <summary>
        /// Each capture setting is a nullable byte, so 0 to 255 or null.
        /// </summary>
        [Column("capture_http_settings")]
        public byte? CaptureHttpSettings { get; set; }

        [Column("capture_response_settings")]
        public byte? CaptureResponseSettings { get; set; }

        [Column("capture_screenshot_settings")]
        public byte? CaptureScreenshotSettings { get; set; }

        [Column("logo_img_url")]
        public string LogoImageUrl { get; set; }

        [Column("logo_url")]
        public string LogoUrl { get; set; }

        [Column("logo_tooltip")]
        public string LogoTooltip { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Nullable, so a client need not have one.
        /// </summary>
        [Column("parent_client_id")]
        public int? ParentClientId { get; set; }

        [Column("session_timeout")]
        public int? SessionTimeout { get; set; }

        /// <summary>
        /// The two external customer ids differ in type: one is an int?, the other a string.
        /// </summary>
        [Column("chargify_customer_id")]
        public int? ChargifyCustomerId { get; set; }

        [Column("braintree_customer_id")]
        public string BraintreeCustomerId { get; set; }

        /// <summary>
        /// Non-nullable like PullApiLimitId, so both limit ids are set on every saved row, 0 if
        /// never assigned.
        /// </summary>
        [Column("pull_api_v2_limit_id")]
        public int PullApiV2LimitId { get; set; }

        /// <summary>
        /// The service-level-objective limits are plain ints with no upper check here.
        /// </summary>
        [Column("max_allowed_service_level_objectives")]
        public int MaxAllowedServiceLevelObjectives { get; set; }

        [Column("max_allowed_tests_per_service_level_objective")]
        public int MaxAllowedTestsPerServiceLevelObjective { get; set; }
    }
}
