/*
 * Maps one row of the "client" table to an object for LINQ to SQL, so a DataContext can query,
 * insert and update clients without hand-written SQL. Each Column attribute ties a property to a
 * column and its SQL type. Its UpdateCheck setting decides whether a changed value also goes into
 * the optimistic-concurrency check on UPDATE (WhenChanged) or never does (Never). Id and
 * CreateDate are filled by the database and copied back after insert. Four EntityRef-backed
 * properties load the related Country and CountryState rows through the foreign-key columns beside
 * them.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// The Table name must match the database table exactly, because LINQ to SQL builds every
    /// SELECT, INSERT and UPDATE for this type from it and from the Column names below.
    /// </summary>
    [Table( Name = "client" )]
    public class Client : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Widens Id to long for the change-log contract, e.g. Id 42 gives 42L; it has no Column
        /// attribute, so it is never read from or written to the table, and before the first insert
        /// it is 0 like Id.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// Because Id is database-generated, LINQ to SQL leaves it out of the INSERT, and
        /// AutoSync.OnInsert reads the new value back during SubmitChanges; until then a new Client
        /// has Id 0.
        /// </summary>
        [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public int Id { get; set; }

        /// <summary>
        /// Being a non-nullable int, an unset PartitionId is stored as 0 rather than NULL.
        /// </summary>
        [Column( Name = "partition_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int PartitionId { get; set; }

        [Column( Name = "real_user_partition_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? RealUserPartitionId { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of conflict detection, so another writer
        /// changing it between load and save does not raise a change conflict.
        /// </summary>
        [Column( Name = "reseller_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? ResellerId { get; set; }

        /// <summary>
        /// The mapping declares this column non-null, yet the string property can still hold null
        /// in memory; saving a Client whose Name is null conflicts with that declaration.
        /// </summary>
        [Column( Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is component-model metadata and assigns nothing; the property starts at 0
        /// only because that is the language default for byte, which happens to match.
        /// </summary>
        [Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( (byte)0 )]
        public byte StatusTypeId { get; set; }

        [Column( Name = "payment_status_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( (byte)0 )]
        public byte PaymentStatusId { get; set; }
        
        /// <summary>
        /// The nullable type lets a client have no trial at all; null maps to NULL instead of a
        /// sentinel date.
        /// </summary>
        [Column( Name = "trial_start_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? TrialStartDate { get; set; }

        [Column( Name = "trial_expiry_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? TrialExpiryDate { get; set; }

        [Column( Name = "timezone_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( (byte)0 )]
        public byte TimeZoneId { get; set; }
        
        [Column( Name = "language_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( (byte)0 )]
        public byte LanguageId { get; set; }

        /// <summary>
        /// BIT maps to bool, so an unset flag is stored as false.
        /// </summary>
        [Column( Name = "is_start_of_week_monday", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public bool IsStartOfWeekMonday { get; set; }

        [Column( Name = "is_mivoria", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public bool IsMivoRia { get; set; }

        /// <summary>
        /// The contact block mirrors the billing block further down: address, city, state name and
        /// id, postal code, country id and phones, each with its own association for state and
        /// country.
        /// </summary>
        [Column( Name = "contact_address", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactAddress { get; set; }

        /// <summary>
        /// Without CanBeNull the mapping keeps its default of nullable, so ContactAddress2 may be
        /// saved as NULL, unlike ContactAddress above.
        /// </summary>
        [Column( Name = "contact_address2", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactAddress2 { get; set; }

        [Column( Name = "contact_city", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactCity { get; set; }

        /// <summary>
        /// The free-text state name and the numeric state id are separate columns and are not kept
        /// in step by this class.
        /// </summary>
        [Column( Name = "contact_country_state", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactCountryStateName { get; set; }

        [Column( Name = "contact_country_state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? ContactCountryStateId { get; set; }

        /// <summary>
        /// EntityRef holds the related CountryState; the Association below writes into this field
        /// directly through its Storage name, bypassing the property setter.
        /// </summary>
        private EntityRef<CountryState> _contactCountryStateRef;
        /// <summary>
        /// With no OtherKey given, ContactCountryStateId is matched against the primary key of
        /// CountryState; when the id is null there is no related row to load.
        /// </summary>
        [Association( ThisKey = "ContactCountryStateId", Storage = "_contactCountryStateRef" )]
        public CountryState ContactCountryState
        {
            // Returns whatever the EntityRef holds; with deferred loading this can trigger a query
            // on first access, otherwise it is null unless the entity was loaded or assigned.
            get { return this._contactCountryStateRef.Entity; }
            // Assigning here changes only the held entity; ContactCountryStateId is a separate
            // member and is not touched by this setter.
            set { this._contactCountryStateRef.Entity = value; }
        }

        [Column( Name = "contact_postal_code", DbType = "VARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactPostalCode { get; set; }

        /// <summary>
        /// SMALLINT maps to short, so country ids range from -32768 to 32767, and the column is
        /// required.
        /// </summary>
        [Column( Name = "contact_country_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public short ContactCountryId { get; set; }

        /// <summary>
        /// Backing store for ContactCountry, written by LINQ to SQL through the Storage name in the
        /// Association below.
        /// </summary>
        private EntityRef<Country> _contactCountryRef;
        /// <summary>
        /// Same pattern as the state association, keyed on ContactCountryId against the primary key
        /// of Country.
        /// </summary>
        [Association( ThisKey = "ContactCountryId", Storage = "_contactCountryRef" )]
        public Country ContactCountry
        {
            get { return this._contactCountryRef.Entity; }
            set { this._contactCountryRef.Entity = value; }
        }

        [Column( Name = "contact_work_phone", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactWorkPhone { get; set; }

        [Column( Name = "contact_fax", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string ContactFax { get; set; }
        
        /// <summary>
        /// Billing columns form a second, independent address; none of them is copied from or
        /// checked against the contact columns here.
        /// </summary>
        [Column( Name = "billing_name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingName { get; set; }

        [Column( Name = "billing_email", DbType = "NVARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingEmail { get; set; }

        [Column( Name = "billing_address", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingAddress { get; set; }

        [Column( Name = "billing_address2", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingAddress2 { get; set; }

        [Column( Name = "billing_city", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingCity { get; set; }

        [Column( Name = "billing_country_state", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingCountryStateName { get; set; }

        [Column( Name = "billing_country_state_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? BillingCountryStateId { get; set; }

        /// <summary>
        /// Backing store for BillingCountryState, keyed through BillingCountryStateId in the
        /// Association below.
        /// </summary>
        private EntityRef<CountryState> _billingCountryStateRef;
        [Association( ThisKey = "BillingCountryStateId", Storage = "_billingCountryStateRef" )]
        public CountryState BillingCountryState
        {
            get { return this._billingCountryStateRef.Entity; }
            set { this._billingCountryStateRef.Entity = value; }
        }
        

        [Column( Name = "billing_postal_code", DbType = "VARCHAR(16)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingPostalCode { get; set; }

        [Column( Name = "billing_country_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public short BillingCountryId { get; set; }

        private EntityRef<Country> _billingCountryRef;
        /// <summary>
        /// The attribute still applies to BillingCountry despite the blank line, since C# attaches
        /// attributes to the next declared member.
        /// </summary>
        [Association( ThisKey = "BillingCountryId", Storage = "_billingCountryRef" )]

        public Country BillingCountry
        {
            get { return this._billingCountryRef.Entity; }
            set { this._billingCountryRef.Entity = value; }
        }
        
        [Column( Name = "billing_work_phone", DbType = "VARCHAR(32)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingWorkPhone { get; set; }

        [Column( Name = "billing_fax", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string BillingFax { get; set; }
        
        /// <summary>
        /// An INT holds 32 independent bits; each set bit is one test type to display, and an unset
        /// value of 0 means none.
        /// </summary>
        [Column( Name = "test_type_display_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int DisplayTestTypeBitFlags { get; set; }
       
        /// <summary>
        /// Nullable, so null means no search filter has been saved, which differs from 0, a filter
        /// with no bits set.
        /// </summary>
        [Column( Name = "test_type_search_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? DisplayTestTypeSearchBitFlags { get; set; }
        
        [Column( Name = "test_frequency_display_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? DisplayFrequencyBitFlags { get; set; }

        /// <summary>
        /// TINYINT maps to byte, limiting the value to 0 through 255.
        /// </summary>
        [Column( Name = "round_robin_amount", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? RoundRobinAmount { get; set; }

        /// <summary>
        /// Null leaves the rate unset in the row rather than storing 0.
        /// </summary>
        [Column( Name = "real_user_sample_rate", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? RealUserSampleRate { get; set; }

        /// <summary>
        /// The max_* limits from here to MaxIndexes are nullable, so null means no value stored;
        /// their widths differ, e.g. MaxDashboards is TINYINT (0 to 255) while MaxWidgets is
        /// SMALLINT (up to 32767).
        /// </summary>
        [Column( Name = "max_reports", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? MaxReports { get; set; }

        [Column( Name = "max_report_templates", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? MaxReportTemplates { get; set; }

        [Column( Name = "max_tracepoints", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? MaxTracepoints { get; set; }

        [Column( Name = "max_indicators", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? MaxIndicators { get; set; }

        [Column( Name = "max_widgets", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public short? MaxWidgets { get; set; }
        
        [Column( Name = "max_dashboards", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public byte? MaxDashboards { get; set; }

        [Column( Name = "max_symphony_dashboards", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public short? MaxSymphonyDashboards { get; set; }

        [Column( Name = "max_earthview_dashboards", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public short? MaxEarthviewDashboards { get; set; }

        [Column( Name = "max_stackmap_dashboards", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public short? MaxStackmapDashboards { get; set; }

        [Column( Name = "max_indexes", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( false )]
        public int? MaxIndexes { get; set; }

        /// <summary>
        /// From here the limits are non-nullable ints, so an unset limit is saved as 0, not NULL.
        /// </summary>
        [Column( Name = "max_products", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]        
        public int MaxProducts { get; set; }
        
        [Column( Name = "max_heartbeat_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxHeartbeatTests { get; set; }

        [Column( Name = "max_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxTests { get; set; }
        
        [Column( Name = "max_active_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        
        public int MaxActiveTests { get; set; }

        [Column( Name = "max_active_ie7_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveIETests { get; set; }

        [Column( Name = "max_active_chrome_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveChromeTests { get; set; }

        [Column( Name = "max_active_mobile_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveMobileTests { get; set; }

        [Column( Name = "max_active_emulated_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveEmulatedTests { get; set; }

        [Column( Name = "max_active_emulated_plus_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveEmulatedPlusTests { get; set; }        

        [Column( Name = "max_active_mobile_playback_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveMobilePlaybackTests { get; set; }

        [Column( Name = "max_active_streaming_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveStreamingTests { get; set; }

        [Column( Name = "max_active_bgp_tests", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxActiveBgpTests { get; set; }

        [Column(Name = "max_favorite_charts", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxFavoriteCharts { get; set; }

        [Column( Name="max_allowed_api_endpoints", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxAllowedApiEndpoints { get; set; }

        [Column( Name="max_allowed_apm_endpoints", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxAllowedApmEndpoints { get; set; }

        [Column( Name="max_allowed_apm_applications", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MaxAllowedApmApplications { get; set; }

        /// <summary>
        /// TINYINT caps this per-division count at 255; a larger value cannot be held by the byte
        /// property.
        /// </summary>
        [Column( Name="max_allowed_pull_api_consumers_per_division", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte MaxAllowedPullAPIConsumersPerDivision { get; set; }

        [Column( Name = "test_size_price_threshold", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public short TestSizePriceThreshold { get; set; }
        
        /// <summary>
        /// Each BIGINT holds 64 flag bits as a signed long, so a value with bit 63 set reads back
        /// negative; test a bit with a mask such as (SettingsBitFlags &amp; (1L &lt;&lt; 5)) != 0.
        /// </summary>
        [Column( Name = "settings_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SettingsBitFlags { get; set; }

        [Column( Name = "settings_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SettingsBitFlags2 { get; set; }

        [Column( Name = "settings_bit_flags_3", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SettingsBitFlags3 { get; set; }
        
        /// <summary>
        /// Nullable, so null means no search flags are stored, which differs from 0, all bits
        /// clear.
        /// </summary>
        [Column( Name = "settings_search_bit_flags", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public long? SettingsSearchBitFlags { get; set; }
        
        [Column( Name = "min_filmstrip_frequency", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public short? MinFilmstripFrequency { get; set; }
        
        [Column( Name = "default_data_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? DefaultDataTypeId { get; set; }
        
        /// <summary>
        /// REAL maps to a single-precision float, about seven significant digits.
        /// </summary>
        [Column( Name = "default_data_type_modifier", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public float? DefaultDataTypeModifier { get; set; }

        [Column( Name = "account_activity_last_email_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? AccountActivityLastEmailDate { get; set; }

        [Column( Name = "pull_api_limit_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int PullApiLimitId { get; set; }

        /// <summary>
        /// The three capture settings are nullable bytes, so each may be left NULL independently of
        /// the others.
        /// </summary>
        [Column( Name = "capture_http_settings", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? CaptureHttpSettings { get; set; }

        [Column( Name = "capture_response_settings", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? CaptureResponseSettings { get; set; }

        [Column( Name  ="capture_screenshot_settings", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? CaptureScreenshotSettings { get; set; }

        /// <summary>
        /// The three logo strings are NVARCHAR(128) and nullable; no length check happens in this
        /// class.
        /// </summary>
        [Column(Name="logo_img_url", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged )]
        public string LogoImageUrl { get; set; }

        [Column(Name="logo_url", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged )]
        public string LogoUrl { get; set; }

        [Column(Name="logo_tooltip", DbType="NVARCHAR(128)", UpdateCheck=UpdateCheck.WhenChanged )]
        public string LogoTooltip { get; set; }

        /// <summary>
        /// ChangeDate is neither database-generated nor nullable, so an unset value of
        /// DateTime.MinValue (year 1) would be sent, which lies below the year-1753 lower bound of
        /// SQL Server DATETIME; it needs a real value before saving.
        /// </summary>
        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// The change and create contact ids are nullable plain numbers; no association is declared
        /// for them here.
        /// </summary>
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Database-generated and synced on insert, so any value set before the first SubmitChanges
        /// is not sent, and the stored timestamp replaces it afterwards.
        /// </summary>
        [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime CreateDate { get; set; }

        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Only the parent id is mapped; there is no association, so the parent Client must be
        /// loaded separately.
        /// </summary>
        [Column( Name = "parent_client_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? ParentClientId { get; set; }

        /// <summary>
        /// Columns marked UpdateCheck.Never, such as this and the two customer ids below, can be
        /// changed elsewhere without causing a conflict when this object is saved.
        /// </summary>
        [Column( Name = "session_timeout", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never )]
        public int? SessionTimeout { get; set; }

        [Column( Name = "chargify_customer_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never )]
        public int? ChargifyCustomerId { get; set; }

        [Column( Name = "braintree_customer_id", DbType = "NVARCHAR(32)", CanBeNull = true, UpdateCheck = UpdateCheck.Never )]
        public string BraintreeCustomerId { get; set; }

        [Column( Name = "pull_api_v2_limit_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int PullApiV2LimitId { get; set; }

        [Column( Name = "max_allowed_service_level_objectives", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxAllowedServiceLevelObjectives { get; set; }

        [Column( Name = "max_allowed_tests_per_service_level_objective", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int MaxAllowedTestsPerServiceLevelObjective { get; set; }

        /// <summary>
        /// The attribute does not set the property: a new Client() starts with TracingListPrice 0,
        /// not 145, so code creating rows sets it if 145 is wanted.
        /// </summary>
        [Column( Name = "tracing_list_price", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( 145 )]
        public int TracingListPrice { get; set; }

        [Column( Name = "tracing_synthetic_trace_price", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( 0 )]
        public int TracingSyntheticPrice { get; set; }

        [Column( Name = "tracing_metric_price", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( 0 )]
        public int TracingMetricPrice { get; set; }

        [Column( Name = "max_bgp_private_peers", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        [DefaultValue( 0 )]
        public int MaxBGPPrivatePeers { get; set; }

        /// <summary>
        /// The three price columns are nullable SMALLINT, so each is null or a short from -32768 to
        /// 32767.
        /// </summary>
        [Column( Name = "price_per_iw_service", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public short? PricePerInternetWeatherService { get; set; }
        
        [Column( Name = "price_per_iw_isp", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public short? PricePerInternetWeatherIsp { get; set; }
        
        [Column( Name = "price_per_iw_bgp", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public short? PricePerInternetWeatherBgp { get; set; }

        /// <summary>
        /// Non-nullable REAL, so an unset multiplier is stored as 0.
        /// </summary>
        [Column( Name = "heartbeat_point_multiplier", DbType = "REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public float HeartbeatTestPointMultiplier { get; set; }

        [Column( Name = "max_session_length", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? MaxSessionLength { get; set; }

        [Column( Name = "client_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte ClientTypeId { get; set; }

        /// <summary>
        /// CompanyName is nullable and limited to 64 characters by its column type.
        /// </summary>
        [Column( Name = "company_name", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public string CompanyName { get; set; }

        /// <summary>
        /// NVARCHAR(36) fits a hyphenated GUID string (32 hex digits plus 4 hyphens); the value is
        /// kept as text with no format check here.
        /// </summary>
        [Column( Name = "company_uuid", DbType = "NVARCHAR(36)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public string CompanyUUID { get; set; }

        /// <summary>
        /// SMALLINT and required, so the expiry is 0 to 32767 days when non-negative, and 0 if
        /// never set.
        /// </summary>
        [Column( Name = "consumer_token_expiry_days", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public short ConsumerTokenExpiryDays { get; set; }
    }
}
