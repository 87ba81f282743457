/*
 * Maps one row of glimpse_sonar_default_app through LINQ to SQL attributes, holding host matching,
 * sampling and limit settings but no division or site keys. Every column declared CanBeNull = true
 * maps to a nullable value type or a string, and null there means no stored value. The change and
 * create columns are left out of optimistic concurrency checks. CreateDate is not marked as
 * database-generated, so the value set on the object goes into the insert and is then refreshed
 * from the row.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "glimpse_sonar_default_app")]
	public class GlimpseSonarDefaultApp : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Same unmapped widening of Id to long as in the other mappings, so it is not stored.
        /// </summary>
        public long ChangeLogId
        {
			get
            {
                return Id;
            }
        }
        /// <summary>
        /// Generated by the database on insert and read back into this property afterwards.
        /// </summary>
        [Column(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public Int32 Id { get; set; }
		[Column(Name = "status_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte StatusTypeId { get; set; }
		[Column(Name = "name", DbType = "varchar(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		[Column(Name = "description", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }
		[Column(Name = "host_regex_pattern", DbType = "varchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string HostRegexPattern { get; set; }
		[Column(Name = "host_regex_flags", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? HostRegexFlags { get; set; }
		[Column(Name = "glimpse_site_type_id", DbType = "tinyint", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte GlimpseSiteTypeId { get; set; }
		[Column(Name = "max_page_views_per_day", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? MaxPageViewsPerDay { get; set; }
		/// <summary>
		/// smallint maps to Int16, so these per-session limits cannot go above 32767.
		/// </summary>
		[Column(Name = "max_page_views_per_session", DbType = "smallint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16? MaxPageViewsPerSession { get; set; }
		[Column(Name = "max_waterfall_page_views_per_session", DbType = "smallint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16? MaxWaterfallPageViewsPerSession { get; set; }
		/// <summary>
		/// real maps to Single, a 4-byte float; the column is not nullable, so every row carries a
		/// rate.
		/// </summary>
		[Column(Name = "sample_rate", DbType = "real", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Single SampleRate { get; set; }
		[Column(Name = "cleaned_cdn", DbType = "datetime", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime? CleanedCdn { get; set; }
		/// <summary>
		/// Stored as a single non-null int; this class does not define what the individual bits
		/// mean.
		/// </summary>
		[Column(Name = "glimpse_site_bit_flags", DbType = "int", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32 GlimpseSiteBitFlags { get; set; }
		[Column(Name = "custom_truncate_urls_regex_pattern", DbType = "varchar(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string CustomTruncateUrlsRegexPattern { get; set; }
		[Column(Name = "max_users", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? MaxUsers { get; set; }
		[Column(Name = "provider", DbType = "varchar(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Provider { get; set; }
		[Column(Name = "host", DbType = "varchar(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Host { get; set; }
        /// <summary>
        /// With UpdateCheck.Never, an update does not detect a concurrent change to these columns,
        /// unlike the page-group and variation mappings, which use WhenChanged.
        /// </summary>
        [Column(Name = "change_date", DbType = "datetime", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }
		[Column(Name = "change_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// Without IsDbGenerated the property's own value is written on insert, and
        /// AutoSync.OnInsert then reloads whatever the row ended up holding.
        /// </summary>
        [Column(Name = "create_date", DbType = "datetime", CanBeNull = false, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		[Column(Name = "create_contact_id", DbType = "int", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public Int32? CreateContactId { get; set; }
		/// <summary>
		/// tinyint maps to a nullable Byte, so null means the row stores no endpoint app id.
		/// </summary>
		[Column(Name = "endpoint_desktop_app_id", DbType = "tinyint", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public Byte? EndpointDesktopAppId { get; set; }
	}
}
