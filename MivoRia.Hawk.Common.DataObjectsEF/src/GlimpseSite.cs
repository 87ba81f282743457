/*
 * Maps glimpse_site, the configuration of a site within a division. It holds a host regex pattern
 * and flags, site type, sampling rate, page view and user limits, package, alert group and filter
 * view links, sonar settings and endpoint monitoring settings, plus audit fields. Optional
 * settings are nullable columns. Required ones are plain value types that start at zero on a new
 * instance. ChangeLogId exposes the key for change logging.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Table("glimpse_site")]
    public partial class GlimpseSite : IDataObject, IChangeAndCreateDate, ICreateDate, ICanHaveAlertGroup
    {
        /// <summary>
        /// No setter, so Entity Framework leaves it unmapped; Id 7 is returned as 7L.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("host_regex_pattern")]
        public string HostRegexPattern { get; set; }

        /// <summary>
        /// The property name leaves out the bit of its column glimpse_site_bit_flags, so raw SQL
        /// and LINQ refer to it differently. As an int it holds 32 flag bits.
        /// </summary>
        [Column("glimpse_site_bit_flags")]
        public int GlimpseSiteFlags { get; set; }

        [Column("host_regex_flags")]
        public Nullable<int> HostRegexFlags { get; set; }

        [Column("glimpse_site_package_id")]
        public Nullable<int> GlimpseSitePackageId { get; set; }

        [Column("glimpse_site_type_id")]
        public byte GlimpseSiteTypeId { get; set; }

        /// <summary>
        /// A non-nullable float, so a new instance holds 0 until it is set; no range check happens
        /// in this type.
        /// </summary>
        [Column("sample_rate")]
        public float SampleRate { get; set; }

        [Column("cleaned_cdn")]
        public Nullable<System.DateTime> CleanedCdn { get; set; }

        [Column("alert_group_id")]
        public Nullable<int> AlertGroupId { get; set; }

        [Column("filter_data_view_id")]
        public Nullable<int> FilterDataViewId { get; set; }

        [Column("custom_truncate_urls_regex_pattern")]
        public string CustomTruncateUrlsRegexPattern { get; set; }

        [Column("max_page_views_per_day")]
        public Nullable<int> MaxPageViewsPerDay { get; set; }

        /// <summary>
        /// The per-session limits are shorts capped at 32767, while the per-day limits use int.
        /// </summary>
        [Column("max_page_views_per_session")]
        public Nullable<short> MaxPageViewsPerSession { get; set; }

        [Column("max_waterfall_page_views_per_session")]
        public Nullable<short> MaxWaterfallPageViewsPerSession { get; set; }

        [Column("max_sampled_page_views_per_day")]
        public Nullable<int> MaxSampledPageViewsPerDay { get; set; }

        [Column("secret")]
        public string Secret { get; set; }

        [Column("sonar_group_id")]
        public Nullable<int> SonarGroupId { get; set; }

        [Column("max_users")]
        public Nullable<int> MaxUsers { get; set; }

        [Column("sonar_default_app_id")]
        public Nullable<int> SonarDefaultAppId { get; set; }

        [Column("host")]
        public string Host { get; set; }

        /// <summary>
        /// Every endpoint setting is nullable, so each one can be left unset independently of the
        /// others.
        /// </summary>
        [Column("endpoint_monitor_type_id")]
        public Nullable<byte> EndpointMonitorTypeId { get; set; }

        [Column("endpoint_freq_sec")]
        public Nullable<int> EndpointFreqSec { get; set; }

        [Column("endpoint_start_time")]
        public Nullable<DateTime> EndpointStartTime { get; set; }

        [Column("endpoint_end_time")]
        public Nullable<DateTime> EndpointEndTime { get; set; }

        [Column("endpoint_targeted_object_type_id")]
        public Nullable<byte> EndpointTargetedObjectTypeId { get; set; }

        [Column("endpoint_test_type_display_id")]
        public Nullable<byte> EndpointTestTypeDisplayId { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }

        /// <summary>
        /// Declared after the audit fields. Property order does not affect mapping, because each
        /// column is named explicitly.
        /// </summary>
        [Column("endpoint_desktop_app_id")]
        public byte? EndpointDesktopAppId { get; set; }
    }
}
