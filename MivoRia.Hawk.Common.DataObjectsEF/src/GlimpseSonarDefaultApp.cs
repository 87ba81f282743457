/*
 * Maps glimpse_sonar_default_app, a row of site-like settings: host pattern and flags, site type,
 * page view and user limits, sample rate, bit flags, a truncation pattern, provider, host and
 * desktop app id, with status and audit fields. Most of these columns share a name and CLR type
 * with GlimpseSite, so their values assign across without conversion.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_sonar_default_app")]
    public partial class GlimpseSonarDefaultApp : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject, MivoRia.Hawk.Common.Interfaces.DataObjects.IChangeAndCreateDate, MivoRia.Hawk.Common.Interfaces.DataObjects.ICreateDate
    {
        /// <summary>
        /// Read-only and unmapped; it returns Id as a long.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("host_regex_pattern")]
        public string HostRegexPattern { get; set; }

        [Column("host_regex_flags")]
        public Nullable<int> HostRegexFlags { get; set; }

        [Column("glimpse_site_type_id")]
        public byte GlimpseSiteTypeId { get; set; }
        [Column("max_page_views_per_day")]
        public Nullable<int> MaxPageViewsPerDay { get; set; }

        [Column("max_page_views_per_session")]
        public Nullable<short> MaxPageViewsPerSession { get; set; }

        [Column("max_waterfall_page_views_per_session")]
        public Nullable<short> MaxWaterfallPageViewsPerSession { get; set; }

        /// <summary>
        /// Non-nullable, so it is 0 on a new instance until set.
        /// </summary>
        [Column("sample_rate")]
        public float SampleRate { get; set; }
        [Column("cleaned_cdn")]
        public Nullable<System.DateTime> CleanedCdn { get; set; }
        /// <summary>
        /// This maps the same column name as GlimpseSite's flags, but the property there is called
        /// GlimpseSiteFlags, so copying code must pair the two by hand.
        /// </summary>
        [Column("glimpse_site_bit_flags")]
        public int GlimpseSiteBitFlags { get; set; }

        [Column("custom_truncate_urls_regex_pattern")]
        public string CustomTruncateUrlsRegexPattern { get; set; }

        [Column("max_users")]
        public Nullable<int> MaxUsers { get; set; }

        /// <summary>
        /// Provider is free text here, whereas GlimpseProviderProduct refers to a provider by an
        /// int id.
        /// </summary>
        [Column("provider")]
        public string Provider { get; set; }

        [Column("host")]
        public string Host { get; set; }

        [Column("change_date")]
        public System.DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public Nullable<int> ChangeContactId { get; set; }

        [Column("create_date")]
        public System.DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public Nullable<int> CreateContactId { get; set; }

        [Column("endpoint_desktop_app_id")]
        public byte? EndpointDesktopAppId { get; set; }
    }
}
