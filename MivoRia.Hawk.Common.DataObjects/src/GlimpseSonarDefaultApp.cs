/*
 * Maps one row of glimpse_sonar_default_app: a named host entry with a required host regex pattern
 * and site type, a sample rate, page-view and user limits, a bit-flag field, and an optional
 * provider, description and URL truncation pattern. Id is generated by the database and read back
 * on insert, and ChangeLogId returns it as long. Apart from Id, only the four audit columns are
 * left out of the update concurrency check.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "glimpse_sonar_default_app")]
    public class GlimpseSonarDefaultApp: IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Name and Description are varchar rather than nvarchar, unlike the name column of
        /// DataView.
        /// </summary>
        [Column(Name = "name", DbType = "varchar(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "description", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        /// <summary>
        /// The pattern is required, but its flags are nullable, so a row can carry a pattern with
        /// no flags at all.
        /// </summary>
        [Column(Name = "host_regex_pattern", DbType = "varchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string HostRegexPattern { get; set; }

        [Column(Name = "host_regex_flags", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? HostRegexFlags { get; set; }

        [Column(Name = "glimpse_site_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteTypeId { get; set; }

        /// <summary>
        /// All three limits are nullable. The two per-session limits are smallint, so each is
        /// capped at 32767.
        /// </summary>
        [Column(Name = "max_page_views_per_day", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MaxPageViewsPerDay { get; set; }

        [Column(Name = "max_page_views_per_session", DbType = "smallint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxPageViewsPerSession { get; set; }

        [Column(Name = "max_waterfall_page_views_per_session", DbType = "smallint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MaxWaterfallPageViewsPerSession { get; set; }

        /// <summary>
        /// Required real column mapped to float; if the property is left unset, 0 is inserted.
        /// </summary>
        [Column(Name = "sample_rate", DbType = "real", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public float SampleRate { get; set; }

        [Column(Name = "cleaned_cdn", DbType = "datetime", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? CleanedCdn { get; set; }

        /// <summary>
        /// Required int, so all 32 bits are available as flags and an unset value writes 0.
        /// </summary>
        [Column(Name = "glimpse_site_bit_flags", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int GlimpseSiteBitFlags { get; set; }

        [Column(Name = "custom_truncate_urls_regex_pattern", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string CustomTruncateUrlsRegexPattern { get; set; }

        [Column(Name = "max_users", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MaxUsers { get; set; }

        /// <summary>
        /// Holds up to 1024 characters and may be null; it is the widest text column in this table.
        /// </summary>
        [Column(Name = "provider", DbType = "varchar(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Provider { get; set; }

        [Column(Name = "host", DbType = "varchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Host { get; set; }

        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The caller supplies this value because IsDbGenerated is absent. AutoSync.OnInsert then
        /// re-reads it from the row after the insert.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never, AutoSync = AutoSync.OnInsert)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Declared after the audit columns but mapped by name like the rest, so its position in
        /// the class does not affect the mapping.
        /// </summary>
        [Column(Name = "endpoint_desktop_app_id", DbType = "tinyint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? EndpointDesktopAppId { get; set; }
    }
}
