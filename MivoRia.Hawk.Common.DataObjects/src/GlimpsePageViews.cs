/*
 * Maps read-only rows of view_glimpse_page_views, pairing client, division and site ids with their
 * names, pricing model, optional package and contract dates, and a nullable page-view count per
 * report interval.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// The name is given already wrapped in SQL Server bracket quoting.
	/// </summary>
	[Table(Name = "[view_glimpse_page_views]")]
	public class GlimpsePageViews : IDataObject
	{
		#region IDataObject Members

		/// <summary>
		/// Returns the constant -1 for every instance rather than a row id.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return -1;
			}
		}

		#endregion

		/// <summary>
		/// All setters are private, so only LINQ to SQL fills these values when it reads the view,
		/// and callers can only read them.
		/// </summary>
		[Column(Name = "report_interval", DbType = "DATETIME")]
		public DateTime ReportInterval { get; private set; }

		[Column(Name = "client_id", DbType = "INT", CanBeNull = false)]
		public int ClientId { get; private set; }

		[Column(Name = "client", DbType = "NVARCHAR(128)", CanBeNull = false)]
		public string Client { get; private set; }

		[Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
		public int DivisionId { get; private set; }

		[Column(Name = "division", DbType = "NVARCHAR(128)", CanBeNull = false)]
		public string Division { get; private set; }

		[Column(Name = "site_id", DbType = "INT", CanBeNull = false)]
		public int SiteId { get; private set; }

		[Column(Name = "site", DbType = "VARCHAR(64)", CanBeNull = false)]
		public string Site { get; private set; }

		[Column(Name = "pricing_model", DbType = "VARCHAR(128)", CanBeNull = false)]
		public string PricingModel { get; private set; }

		[Column(Name = "glimpse_site_package_id", DbType = "INT", CanBeNull = true)]
		public int? PackageId { get; private set; }

		[Column(Name = "contract_start", DbType = "DATETIME", CanBeNull = true)]
		public DateTime? ContractStart { get; private set; }

		[Column(Name = "contract_end", DbType = "DATETIME", CanBeNull = true)]
		public DateTime? ContractEnd { get; private set; }

		[Column(Name = "page_views", DbType = "BIGINT", CanBeNull = true)]
		public long? PageViews { get; private set; }
	}
}
