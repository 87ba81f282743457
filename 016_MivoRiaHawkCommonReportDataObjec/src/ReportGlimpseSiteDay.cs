/*
 * Maps one row of report_glimpse_site_day for LINQ to SQL, holding page-view and reporting-storage
 * counts per site and day. The interval setter cuts any assigned time back to midnight.
 * UpdateCheck.Never keeps every column out of optimistic-concurrency checks.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
	[Table(Name = "report_glimpse_site_day")]
	public class ReportGlimpseSiteDay
	{
		/// <summary>
		/// Named as Storage, so LINQ to SQL fills this field directly when loading, and rows read
		/// back do not pass through the setter.
		/// </summary>
		private DateTime _reportInterval;
		[Column(Name = "report_interval", Storage = "_reportInterval", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ReportInterval
		{
			get
			{
				return _reportInterval;
			}
			set
			{
				// Drops the time of day: 14:30 on a given day is stored as 00:00 that same day,
				// with the DateTimeKind kept.
				_reportInterval = value.Date;
			}
		}

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
		public byte? ObjectTypeId
		{
			get;
			set;
		}

		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
		public long? ObjectId
		{
			get;
			set;
		}

		[Column(Name = "division_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? DivisionId
		{
			get;
			set;
		}

		[Column(Name = "glimpse_site_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public int GlimpseSiteId
		{
			get;
			set;
		}

		[Column(Name = "glimpse_site_package_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? GlimpseSitePackageId
		{
			get;
			set;
		}

		[Column(Name = "count_page_views", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public long? CountPageViews
		{
			get;
			set;
		}

		[Column(Name = "count_reporting_data_storage", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public long? CountReportingDataStorage
		{
			get;
			set;
		}
	}
}
