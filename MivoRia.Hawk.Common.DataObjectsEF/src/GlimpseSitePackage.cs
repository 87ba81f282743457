/*
 * Maps glimpse_site_package, a package definition. It holds a pricing model and overage terms,
 * page view caps per day, per year and per month, storage retention days, counts of allowed page
 * groups, dataviews, variations and other features, sampling rates, bit flags and monitoring
 * frequencies. Required limits are plain value types and optional ones are nullable. It implements
 * IDataObject, with ChangeLogId returning the int key as a long.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#nullable disable

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_site_package")]
    public partial class GlimpseSitePackage : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Read-only, so Entity Framework does not map it; Id 15 gives 15L.
        /// </summary>
        public long ChangeLogId { get { return Id; } }
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("glimpse_site_type_id")]
        public byte GlimpseSiteTypeId { get; set; }

        [Column("glimpse_pricing_model_id")]
        public byte GlimpsePricingModelId { get; set; }

        [Column("overage_pricing_multiplier")]
        public float? OveragePricingMultiplier { get; set; }

        /// <summary>
        /// A byte holds 0 to 255, so nothing in this type keeps the percentage at or below 100.
        /// </summary>
        [Column("overage_buffer_percentage")]
        public byte? OverageBufferPercentage { get; set; }

        [Column("standard_pricing_rate")]
        public float? StandardPricingRate { get; set; }

        /// <summary>
        /// Unlike the nullable per-day limit on GlimpseSite, this one is required, so every package
        /// carries a value, which is 0 if never assigned.
        /// </summary>
        [Column("max_page_views_per_day")]
        public int MaxPageViewsPerDay { get; set; }

        /// <summary>
        /// The yearly cap and the twelve monthly caps are separate nullable long columns, one per
        /// calendar month. A month's limit is read from the matching property, and none is derived
        /// from another.
        /// </summary>
        [Column("max_page_views_year")]
        public long? MaxPageViewsYear { get; set; }

        [Column("max_page_views_month_jan")]
        public long? MaxPageViewsMonthJan { get; set; }

        [Column("max_page_views_month_feb")]
        public long? MaxPageViewsMonthFeb { get; set; }

        [Column("max_page_views_month_mar")]
        public long? MaxPageViewsMonthMar { get; set; }

        [Column("max_page_views_month_apr")]
        public long? MaxPageViewsMonthApr { get; set; }

        [Column("max_page_views_month_may")]
        public long? MaxPageViewsMonthMay { get; set; }

        [Column("max_page_views_month_jun")]
        public long? MaxPageViewsMonthJun { get; set; }

        [Column("max_page_views_month_jul")]
        public long? MaxPageViewsMonthJul { get; set; }

        [Column("max_page_views_month_aug")]
        public long? MaxPageViewsMonthAug { get; set; }

        [Column("max_page_views_month_sep")]
        public long? MaxPageViewsMonthSep { get; set; }

        [Column("max_page_views_month_oct")]
        public long? MaxPageViewsMonthOct { get; set; }

        [Column("max_page_views_month_nov")]
        public long? MaxPageViewsMonthNov { get; set; }

        [Column("max_page_views_month_dec")]
        public long? MaxPageViewsMonthDec { get; set; }

        /// <summary>
        /// Retention days are shorts, so at most 32767.
        /// </summary>
        [Column("max_data_storage_days")]
        public short MaxDataStorageDays { get; set; }

        [Column("max_raw_storage_days")]
        public short MaxRawStorageDays { get; set; }

        /// <summary>
        /// The feature counts are bytes, so 255 is the highest allowed. Assigning an int such as
        /// 300 needs an explicit cast, which in an unchecked context wraps to 44.
        /// </summary>
        [Column("max_page_groups")]
        public byte MaxPageGroups { get; set; }

        [Column("max_dataviews")]
        public byte MaxDataviews { get; set; }

        [Column("max_variations")]
        public byte MaxVariations { get; set; }

        [Column("max_tracepoints")]
        [DefaultValue(false)]
        public byte MaxTracepoints { get; set; }

        [Column("max_indicators")]
        [DefaultValue(false)]
        public byte MaxIndicators { get; set; }

        [Column("max_real_user_zones")]
        public byte MaxRealUserZones { get; set; }

        /// <summary>
        /// DefaultValueAttribute is metadata only and does not initialize the property, so a new
        /// instance holds 0f, not 0.5f, until it is assigned.
        /// </summary>
        [Column("waterfall_sample_rate")]
        [DefaultValue(0.5f)]
        public float WaterfallSampleRate { get; set; }

        [Column("max_metrics")]
        public byte? MaxMetrics { get; set; }

        [Column("max_dimensions")]
        public byte? MaxDimensions { get; set; }

        /// <summary>
        /// Package flags take 32 bits, while the endpoint monitor type flags below use a nullable
        /// long with 64 bits.
        /// </summary>
        [Column("glimpse_site_package_bit_flags")]
        public int GlimpseSitePackageBitFlags { get; set; }

        [Column("endpoint_monitor_type_bit_flags")]
        public long? EndpointMonitorTypeBitFlags { get; set; }

        /// <summary>
        /// Each monitoring frequency is a nullable int and can be left unset on its own.
        /// </summary>
        [Column("freq_sec_diagnostics")]
        public int? FreqSecDiagnostics { get; set; }

        [Column("freq_sec_monitor_ping")]
        public int? FreqSecMonitorPing { get; set; }

        [Column("freq_sec_monitor_single_object")]
        public int? FreqSecMonitorSingleObject { get; set; }

        [Column("freq_sec_monitor_trace_route")]
        public int? FreqSecMonitorTraceRoute { get; set; }

        /// <summary>
        /// As with WaterfallSampleRate, the attribute does not set the starting value, which stays
        /// 0f.
        /// </summary>
        [Column("session_replay_sample_rate")]
        [DefaultValue(0.5f)]
        public float SessionReplaySampleRate { get; set; }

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
