/*
 * Maps one row of report_test_alert_notification_item, a detail record tied to its parent
 * notification by ReportTestAlertNotificationId. It carries error data, trigger statistics,
 * worst-host details, BGP fields and WPT settings. The database generates Id on insert, and LINQ
 * to SQL copies it back to the object. Each string property passes its value to
 * ConfigParameter.SetMember with a limit equal to its column width and a label naming the
 * property. SyntheticLocationIdValue is the only member without a column mapping and gives callers
 * a non-null location id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
	[Table(Name = "report_test_alert_notification_item")]
	public class ReportTestAlertNotificationItem
	{
		/// <summary>
		/// LINQ to SQL leaves this column out of the INSERT and, because of AutoSync.OnInsert,
		/// reads the generated key back into Id once the insert runs, so Id keeps whatever was set
		/// until then.
		/// </summary>
		[Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public long Id
		{
			get;
			set;
		}

		/// <summary>
		/// Declared non-null, so every item must carry the id of a parent notification row before
		/// it is saved.
		/// </summary>
		[Column(Name = "report_test_alert_notification_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public long ReportTestAlertNotificationId
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so an item may have no location; use SyntheticLocationIdValue where a plain
		/// int is needed.
		/// </summary>
		[Column(Name = "synthetic_location_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public int? SyntheticLocationId
		{
			get;
			set;
		}

		/// <summary>
		/// Has no Column attribute, so LINQ to SQL ignores it. A null SyntheticLocationId yields 0
		/// and a stored 5 yields 5, so 0 stands both for no location and for an actual id of 0.
		/// </summary>
		public int SyntheticLocationIdValue
		{
			get
			{
				return SyntheticLocationId ?? 0;
			}
		}

		/// <summary>
		/// Like every string backing field in this class, it is named as Storage, so LINQ to SQL
		/// loads it directly and database values skip SetMember.
		/// </summary>
		private string _dimensionKey;
		[Column(Name = "dimension_key", Storage = "_dimensionKey", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public string DimensionKey
		{
			get
			{
				return _dimensionKey;
			}
			set
			{
				// The limit 64 matches NVARCHAR(64); the label passed last names the property.
				ConfigParameter.SetMember(ref _dimensionKey, value, 64, "ReportTestAlertNotificationItem.DimensionKey");
			}
		}

		private string _clientAddress;
		[Column(Name = "client_address", Storage = "_clientAddress", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
		public string ClientAddress
		{
			get
			{
				return _clientAddress;
			}
			set
			{
				ConfigParameter.SetMember(ref _clientAddress, value, 64, "ReportTestAlertNotificationItem.ClientAddress");
			}
		}

		private string _serverAddress;
		[Column(Name = "server_address", Storage = "_serverAddress", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
		public string ServerAddress
		{
			get
			{
				return _serverAddress;
			}
			set
			{
				ConfigParameter.SetMember(ref _serverAddress, value, 64, "ReportTestAlertNotificationItem.ServerAddress");
			}
		}

		[Column(Name = "page_failure_error_code", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? PageFailureErrorCode
		{
			get;
			set;
		}

		[Column(Name = "page_failure_error_explanation_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
		public byte? PageFailureErrorExplanationTypeId
		{
			get;
			set;
		}

		/// <summary>
		/// error_key is the widest string column here, so its setter passes 512 rather than 64.
		/// </summary>
		private string _errorKey;
		[Column(Name = "error_key", Storage = "_errorKey", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.Never)]
		public string ErrorKey
		{
			get
			{
				return _errorKey;
			}
			set
			{
				ConfigParameter.SetMember(ref _errorKey, value, 512, "ReportTestAlertNotificationItem.ErrorKey");
			}
		}

		private string _errorValue;
		[Column(Name = "error_value", Storage = "_errorValue", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
		public string ErrorValue
		{
			get
			{
				return _errorValue;
			}
			set
			{
				ConfigParameter.SetMember(ref _errorValue, value, 64, "ReportTestAlertNotificationItem.ErrorValue");
			}
		}

		/// <summary>
		/// Nullable BIT, so null (no value stored) is distinct from false.
		/// </summary>
		[Column(Name = "is_critical", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
		public bool? IsCritical
		{
			get;
			set;
		}

		[Column(Name = "trigger_value", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? TriggerValue
		{
			get;
			set;
		}

		[Column(Name = "counter", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? Counter
		{
			get;
			set;
		}

		[Column(Name = "counter_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CounterTriggered
		{
			get;
			set;
		}

		[Column(Name = "mean", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? Mean
		{
			get;
			set;
		}

		[Column(Name = "mean_triggered", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? MeanTriggered
		{
			get;
			set;
		}

		[Column(Name = "median_triggered", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? MedianTriggered
		{
			get;
			set;
		}

		[Column(Name = "min_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? MinTriggered
		{
			get;
			set;
		}

		[Column(Name = "max_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? MaxTriggered
		{
			get;
			set;
		}

		/// <summary>
		/// Non-null and not generated by the database, so the value must be set in code before the
		/// row is inserted.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}

		private string _worstHost;
		[Column(Name = "worst_host", Storage = "_worstHost", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
		public string WorstHost
		{
			get
			{
				return _worstHost;
			}
			set
			{
				ConfigParameter.SetMember(ref _worstHost, value, 128, "ReportTestAlertNotificationItem.WorstHost");
			}
		}

		private string _worstHostDetails;
		[Column(Name = "worst_host_details", Storage = "_worstHostDetails", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
		public string WorstHostDetails
		{
			get
			{
				return _worstHostDetails;
			}
			set
			{
				ConfigParameter.SetMember(ref _worstHostDetails, value, 128, "ReportTestAlertNotificationItem.WorstHostDetails");
			}
		}

		/// <summary>
		/// TINYINT maps to byte, so this count ranges from 0 to 255.
		/// </summary>
		[Column(Name = "total_hosts_with_failures", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
		public byte? TotalHostsWithFailures
		{
			get;
			set;
		}

		/// <summary>
		/// Also a byte, so step indexes are limited to 0 through 255.
		/// </summary>
		[Column(Name = "transaction_step_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
		public byte? TransactionStepIndex
		{
			get;
			set;
		}

		[Column(Name = "trailing_value", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
		public float? TrailingValue
		{
			get;
			set;
		}

		[Column(Name = "actual_runtime", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public DateTime? ActualRuntime
		{
			get;
			set;
		}

		/// <summary>
		/// Stored exactly as assigned, with no trimming to the hour or day, and null when the row
		/// has no interval.
		/// </summary>
		[Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
		public DateTime? ReportInterval
		{
			get;
			set;
		}

		private string _bgpPrefix;
		[Column(Name = "bgp_prefix", Storage = "_bgpPrefix", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
		public string BgpPrefix
		{
			get
			{
				return _bgpPrefix;
			}
			set
			{
				ConfigParameter.SetMember(ref _bgpPrefix, value, 64, "ReportTestAlertNotificationItem.BgpPrefix");
			}
		}

		private string _bgpAsnPath;
		[Column(Name = "bgp_asn_path", Storage = "_bgpAsnPath", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
		public string BgpAsnPath
		{
			get
			{
				return _bgpAsnPath;
			}
			set
			{
				ConfigParameter.SetMember(ref _bgpAsnPath, value, 128, "ReportTestAlertNotificationItem.BgpAsnPath");
			}
		}

		private string _bgpCommunities;
		[Column(Name = "bgp_communities", Storage = "_bgpCommunities", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
		public string BgpCommunities
		{
			get
			{
				return _bgpCommunities;
			}
			set
			{
				ConfigParameter.SetMember(ref _bgpCommunities, value, 128, "ReportTestAlertNotificationItem.BgpCommunities");
			}
		}

		private string _wptDeviceType;
		[Column(Name = "wpt_device_type", Storage = "_wptDeviceType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
		public string WptDeviceType
		{
			get
			{
				return _wptDeviceType;
			}
			set
			{
				// Each WPT string setter passes 255 to match its VARCHAR(255) column, except the
				// waterfall id below, which passes 64.
				ConfigParameter.SetMember(ref _wptDeviceType, value, 255, "ReportTestAlertNotificationItem.WptDeviceType");
			}
		}

		private string _wptConnectionType;
		[Column(Name = "wpt_connection_type", Storage = "_wptConnectionType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
		public string WptConnectionType
		{
			get
			{
				return _wptConnectionType;
			}
			set
			{
				ConfigParameter.SetMember(ref _wptConnectionType, value, 255, "ReportTestAlertNotificationItem.WptConnectionType");
			}
		}

		private string _wptBrowserType;
		[Column(Name = "wpt_browser_type", Storage = "_wptBrowserType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
		public string WptBrowserType
		{
			get
			{
				return _wptBrowserType;
			}
			set
			{
				ConfigParameter.SetMember(ref _wptBrowserType, value, 255, "ReportTestAlertNotificationItem.WptBrowserType");
			}
		}

		private string _wptWaterfallId;
		/// <summary>
		/// This property and its _wptWaterfallId field are stored in the wpt_waterfall_type column.
		/// </summary>
		[Column(Name = "wpt_waterfall_type", Storage = "_wptWaterfallId", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
		public string WptWaterfallId
		{
			get
			{
				return _wptWaterfallId;
			}
			set
			{
				ConfigParameter.SetMember(ref _wptWaterfallId, value, 64, "ReportTestAlertNotificationItem.WptWaterfallId");
			}
		}
	}
}
