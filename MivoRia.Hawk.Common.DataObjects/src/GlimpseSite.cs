/*
 * Maps a row of glimpse_site for LINQ to SQL: a site within a division, with status and type ids,
 * host matching patterns and flags, sampling and page-view limits, alert, filter and sonar
 * settings, endpoint monitoring fields, an optional parent site and audit columns. The one
 * association resolves the site's package through GlimpseSitePackageId, and its setter keeps that
 * key in step with the object assigned. Id and CreateDate are generated by the database and read
 * back after insert.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="glimpse_site")]
	public class GlimpseSite : IDataObject, IChangeAndCreateDate, Interfaces.DataObjects.ICanHaveAlertGroup
	{
		/// <summary>
		/// Backing store that LINQ to SQL loads from GlimpseSitePackageId; the GlimpseSitePackage
		/// property reads and writes only through it.
		/// </summary>
		private EntityRef<GlimpseSitePackage> _packageKeyRef;

		#region Columns

		#region IDataObject Members

		/// <summary>
		/// Widens Id to long, so the change log sees the same number as the key, which is 0 until
		/// the insert syncs a generated value.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}

		#endregion

		/// <summary>
		/// No CanBeNull is given, but int cannot hold null; IsDbGenerated with AutoSync.OnInsert
		/// leaves Id out of the INSERT and copies the new value back afterwards.
		/// </summary>
		[Column(Name="id", 
			DbType="INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name="division_id", DbType="INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int DivisionId { get; set; }

		[Column(Name="status_type_id", DbType="TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[Column(Name="name", DbType="VARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name="description", DbType="NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		[Column(Name="host_regex_pattern", DbType="VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string HostRegexPattern { get; set; }

		/// <summary>
		/// GlimpseSiteFlags is a required int while HostRegexFlags below is nullable, so a site
		/// always stores some site flag value but may store no regex flags at all.
		/// </summary>
		[Column(Name = "glimpse_site_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int GlimpseSiteFlags { get; set; }

		[Column(Name="host_regex_flags", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? HostRegexFlags { get; set; }

		[Column(Name = "glimpse_site_package_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? GlimpseSitePackageId { get; set; }

		[Column(Name = "glimpse_site_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte GlimpseSiteTypeId { get; set; }

		[Column(Name="sample_rate", DbType="REAL", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public float SampleRate { get; set; }

		/// <summary>
		/// UpdateCheck.Never keeps CleanedCdn out of the concurrency comparison, so a stored value
		/// differing from the loaded one does not raise a change conflict.
		/// </summary>
		[Column(Name="cleaned_cdn", DbType="DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
		public DateTime? CleanedCdn { get; set; }

		[Column(Name="alert_group_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? AlertGroupId { get; set; }

		[Column(Name="filter_data_view_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? FilterDataViewId { get; set; }

		[Column(Name="custom_truncate_urls_regex_pattern", DbType="VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string CustomTruncateUrlsRegexPattern { get; set; }

		[Column(Name="max_page_views_per_day", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? MaxPageViewsPerDay { get; set; }

		/// <summary>
		/// SMALLINT maps to short, so the per-session limits top out at 32767, while the per-day
		/// limits are INT.
		/// </summary>
		[Column(Name = "max_page_views_per_session", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short? MaxPageViewsPerSession { get; set; }

		[Column(Name="max_waterfall_page_views_per_session", DbType="SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public short? MaxWaterfallPageViewsPerSession { get; set; }

		[Column(Name="max_sampled_page_views_per_day", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? MaxSampledPageViewsPerDay { get; set; }

		[Column(Name="secret", DbType="VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Secret { get; set; }

		[Column(Name="sonar_group_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? SonarGroupId { get; set; }

		[Column(Name="max_users", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MaxUsers { get; set; }

		[Column(Name="sonar_default_app_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? SonarDefaultAppId { get; set; }

		[Column(Name="host", DbType="NVARCHAR(4000)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Host { get; set; }

		[Column(Name="endpoint_monitor_type_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? EndpointMonitorTypeId { get; set; }

		[Column(Name="endpoint_freq_sec", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? EndpointFreqSec { get; set; }

		[Column(Name="endpoint_start_time", DbType="DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime? EndpointStartTime { get; set; }

		[Column(Name="endpoint_end_time", DbType="DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime? EndpointEndTime { get; set; }

		[Column(Name="endpoint_targeted_object_type_id", DbType="TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? EndpointTargetedObjectTypeId { get; set; }

		[Column(Name="endpoint_test_type_display_id", DbType="TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? EndpointTestTypeDisplayId { get; set; }

		/// <summary>
		/// With WhenChanged, the original ChangeDate is compared against the database only when
		/// this property has been modified, so a concurrent edit to it surfaces as a conflict only
		/// on updates that also change it.
		/// </summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// The database fills CreateDate on insert and AutoSync copies it back; UpdateCheck.Never
		/// keeps it, like CreateContactId below, out of concurrency comparisons.
		/// </summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name="create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		[Column(Name="endpoint_desktop_app_id", DbType="TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? EndpointDesktopAppId { get; set; }

		[Column(Name="parent_glimpse_site_id", DbType="INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public int? ParentGlimpseSiteId { get; set; }

		#endregion

		[Association(Storage = "_packageKeyRef", ThisKey = "GlimpseSitePackageId")]
		public GlimpseSitePackage GlimpseSitePackage
		{
			get
			{
				return _packageKeyRef.Entity;
			}
			// Sets the reference first, then mirrors the package's Id into GlimpseSitePackageId so
			// the saved foreign key matches; assigning a package with Id 7 stores 7, and assigning
			// null clears the key to null.
			set
			{
				_packageKeyRef.Entity = value;
				GlimpseSitePackageId = value != null ? value.Id : (int?)null;
			}
		}
	}
}
