/*
 * Maps reporting tables to classes for LINQ to SQL queries: HawkReportDataContext exposes one
 * queryable Table<T> per entity, and each entity class carries TableAttribute and ColumnAttribute
 * metadata that the shared AttributeMappingSource turns into SQL column bindings. Callers build a
 * context from a connection string or an IDbConnection, then query its table properties; rows come
 * back as instances of the entity classes. Several entities normalise their time key in the
 * property setter, cutting it to the day, the hour or the minute, so values assigned from code
 * land on whole interval boundaries. Every mapped column uses UpdateCheck.Never, so none of them
 * takes part in optimistic concurrency checks when changes are submitted.
 */
#pragma warning disable 1591

namespace MivoRia.Hawk.Common.ReportDataObjects
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System;

	/// <summary>
	/// DataContext subclass whose read-only properties each return GetTable&lt;T&gt;() for one
	/// mapped entity type; it holds no state of its own beyond what DataContext keeps (connection,
	/// mapping, change tracking).
	/// </summary>
	public class HawkReportDataContext : DataContext
	{
		/// <summary>
		/// One AttributeMappingSource is shared by every instance built through the constructors
		/// that take no mapping source, so the attribute-derived model is built from the entity
		/// classes' TableAttribute/ColumnAttribute metadata and reused across contexts rather than
		/// rebuilt per instance.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource DefaultMappingSource = new System.Data.Linq.Mapping.AttributeMappingSource();
		/// <summary>
		/// Each table property calls GetTable&lt;T&gt;() on every access; the returned table is
		/// only a query root, so nothing hits the database until the query built on it is
		/// enumerated. The pattern repeats unchanged for every property below.
		/// </summary>
		public System.Data.Linq.Table<ReportEndpointGroupBillingMonth> ReportEndpointGroupBillingMonth
		{
			get
			{
				return this.GetTable<ReportEndpointGroupBillingMonth>();
			}
		}
		public System.Data.Linq.Table<ReportGlimpseSiteDay> ReportGlimpseSiteDay
		{
			get
			{
				return this.GetTable<ReportGlimpseSiteDay>();
			}
		}
		public System.Data.Linq.Table<ReportSyntheticLocationDivisionStats> ReportSyntheticLocationDivisionStats
		{
			get
			{
				return this.GetTable<ReportSyntheticLocationDivisionStats>();
			}
		}
		public System.Data.Linq.Table<ReportSyntheticLocationMachineHealth> ReportSyntheticLocationMachineHealth
		{
			get
			{
				return this.GetTable<ReportSyntheticLocationMachineHealth>();
			}
		}
		public System.Data.Linq.Table<ReportSyntheticLocationMachineStats> ReportSyntheticLocationMachineStats
		{
			get
			{
				return this.GetTable<ReportSyntheticLocationMachineStats>();
			}
		}
		public System.Data.Linq.Table<ReportSyntheticLocationMonitorHealth> ReportSyntheticLocationMonitorHealth
		{
			get
			{
				return this.GetTable<ReportSyntheticLocationMonitorHealth>();
			}
		}
		public System.Data.Linq.Table<ReportSyntheticLocationSlippage> ReportSyntheticLocationSlippage
		{
			get
			{
				return this.GetTable<ReportSyntheticLocationSlippage>();
			}
		}
		public System.Data.Linq.Table<ReportTestAlertNotification> ReportTestAlertNotification
		{
			get
			{
				return this.GetTable<ReportTestAlertNotification>();
			}
		}
		public System.Data.Linq.Table<ReportTestAlertNotificationItem> ReportTestAlertNotificationItem
		{
			get
			{
				return this.GetTable<ReportTestAlertNotificationItem>();
			}
		}
		public System.Data.Linq.Table<ReportTestBillingDay> ReportTestBillingDay
		{
			get
			{
				return this.GetTable<ReportTestBillingDay>();
			}
		}
		public System.Data.Linq.Table<ReportTestBillingHour> ReportTestBillingHour
		{
			get
			{
				return this.GetTable<ReportTestBillingHour>();
			}
		}
		public System.Data.Linq.Table<ReportTestMonitorDay> ReportTestMonitorDay
		{
			get
			{
				return this.GetTable<ReportTestMonitorDay>();
			}
		}
		public System.Data.Linq.Table<ReportTestMonitorHour> ReportTestMonitorHour
		{
			get
			{
				return this.GetTable<ReportTestMonitorHour>();
			}
		}
		public System.Data.Linq.Table<ReportTestMonitorMinute> ReportTestMonitorMinute
		{
			get
			{
				return this.GetTable<ReportTestMonitorMinute>();
			}
		}
		public System.Data.Linq.Table<ReportTestMonitorSet> ReportTestMonitorSet
		{
			get
			{
				return this.GetTable<ReportTestMonitorSet>();
			}
		}
		public System.Data.Linq.Table<ReportTestSyntheticLocationMonitorMinute> ReportTestSyntheticLocationMonitorMinute
		{
			get
			{
				return this.GetTable<ReportTestSyntheticLocationMonitorMinute>();
			}
		}
		public System.Data.Linq.Table<ReportTestSyntheticLocationMonitorHour> ReportTestSyntheticLocationMonitorHour
		{
			get
			{
				return this.GetTable<ReportTestSyntheticLocationMonitorHour>();
			}
		}
		/// <summary>
		/// Builds the context from a connection string with the shared attribute mapping; the
		/// connection is opened by DataContext when a query or SubmitChanges needs it.
		/// </summary>
		public HawkReportDataContext(string connectionString) : 
				base(connectionString, DefaultMappingSource)
		{
		}
		/// <summary>
		/// Uses a caller-supplied connection instead of a connection string, with the same shared
		/// attribute mapping.
		/// </summary>
		public HawkReportDataContext(System.Data.IDbConnection connection) : 
				base(connection, DefaultMappingSource)
		{
		}
		/// <summary>
		/// Lets the caller replace the attribute mapping, for example with an XmlMappingSource, so
		/// table and column names can differ from the attributes on the entity classes.
		/// </summary>
		public HawkReportDataContext(string connectionString, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connectionString, mappingSource)
		{
		}
		public HawkReportDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
	}

	/// <summary>
	/// Row of report_endpoint_group_billing_month; the key time is normalised to the hour on
	/// assignment, and ContractId is the only nullable column.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_endpoint_group_billing_month")]
	public class ReportEndpointGroupBillingMonth
	{
		private System.DateTime _reportInterval;
		/// <summary>
		/// Storage names the backing field, so LINQ to SQL writes loaded values straight into
		/// _reportInterval and bypasses the setter; the rounding below only applies to values
		/// assigned from code, not to rows read from the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", Storage="_reportInterval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportInterval
		{
			get
			{
				return this._reportInterval;
			}
			set
			{
				// Drops minutes, seconds and fractions by rebuilding from midnight plus the whole
				// hour: an input of 14:37:22.5 becomes 14:00:00 of the same day. The Kind of the
				// input is kept because Date and AddHours preserve it.
				this._reportInterval = (value.Date.AddHours(value.Hour));
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="sonar_group_id", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int SonarGroupId
		{
			get;
			set;
		}
		/// <summary>
		/// Nullable both in the CLR type and the column, so rows with no contract read back as null
		/// rather than 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="contract_id", DbType="INT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? ContractId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int DivisionId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_unique_endpoints", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountUniqueEndpoints
		{
			get;
			set;
		}
		/// <summary>
		/// Plain auto-property with no rounding, unlike ReportInterval; whatever time is assigned
		/// is stored as given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ChangeDate
		{
			get;
			set;
		}
		public ReportEndpointGroupBillingMonth()
		{
		}
	}


	/// <summary>
	/// Row of report_glimpse_site_day; the key time is cut to the day, and most columns are
	/// nullable apart from GlimpseSiteId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_glimpse_site_day")]
	public class ReportGlimpseSiteDay
	{
		private System.DateTime _reportInterval;
		/// <summary>
		/// As with the other Storage-mapped intervals, database loads fill _reportInterval
		/// directly, so only code assignments go through the truncation in the setter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", Storage="_reportInterval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportInterval
		{
			get
			{
				return this._reportInterval;
			}
			set
			{
				// Keeps only the date part: 18:45 on any day becomes 00:00 of that same day, so
				// every assignment within one calendar day yields the same key.
				this._reportInterval = value.Date;
			}
		}
		/// <summary>
		/// No CanBeNull is given here, but the property type is byte?, so a null column value reads
		/// back as null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_type_id", DbType="TINYINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public byte? ObjectTypeId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="object_id", DbType="BIGINT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public long? ObjectId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? DivisionId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="glimpse_site_id", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int GlimpseSiteId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="glimpse_site_package_id", DbType="INT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? GlimpseSitePackageId
		{
			get;
			set;
		}
		/// <summary>
		/// Both counters are BIGINT mapped to long?, allowing values beyond the Int32 range and
		/// null for days with no data.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_page_views", DbType="BIGINT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public long? CountPageViews
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_reporting_data_storage", DbType="BIGINT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public long? CountReportingDataStorage
		{
			get;
			set;
		}
		public ReportGlimpseSiteDay()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_capacity_stats; unlike the other entities, it has no table
	/// property on HawkReportDataContext, and every member also carries AutoMemberAttribute
	/// alongside its column mapping.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_capacity_stats")]
	public class ReportSyntheticLocationCapacityStats
	{
		/// <summary>
		/// Auto-property with no Storage and no rounding, so the time is stored exactly as
		/// assigned, unlike the ReportInterval properties of the other entities.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public System.DateTime ReportInterval
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int CountTests
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="expected_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int ExpectedTests
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_verify_on_error_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int CountVerifyOnErrorTests
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests_failed", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int CountTestsFailed
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests_unique", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int CountTestsUnique
		{
			get;
			set;
		}
		/// <summary>
		/// The msec suffix and BIGINT type give a millisecond total held in a long; an int would
		/// overflow past roughly 24.8 days of accumulated time.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="node_processing_time_msec", DbType="BIGINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public long NodeProcessingTimeMSec
		{
			get;
			set;
		}
		/// <summary>
		/// Mapped as TINYINT to byte, so values are limited to 0–255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_monitor_set_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public byte SyntheticMonitorSetId
		{
			get;
			set;
		}
		/// <summary>
		/// Here the location id is INT mapped to int, whereas the other synthetic-location entities
		/// map synthetic_location_id as SMALLINT to short; code that moves ids between these types
		/// must convert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public int SyntheticLocationId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="test_time_msec", DbType="BIGINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		[global::MivoRia.Common.Core.IO.AutoMemberAttribute]
		public long TestTimeMSec
		{
			get;
			set;
		}
		public ReportSyntheticLocationCapacityStats()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_division_stats, keyed by date, location, division and
	/// monitor type; all counters are non-null except CountFailuresTimeout.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_division_stats")]
	public class ReportSyntheticLocationDivisionStats
	{
		/// <summary>
		/// ReportDate has no setter logic, so callers must pass the value already aligned to
		/// whatever boundary the table expects; nothing here truncates it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportDate
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public short SyntheticLocationId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int DivisionId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountTests
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests_ssl", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountTestsSsl
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_dns", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresDns
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_connection", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresConnection
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_ssl", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresSsl
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_wait", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresWait
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_response", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresResponse
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_system_limit", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresSystemLimit
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_other", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresOther
		{
			get;
			set;
		}
		/// <summary>
		/// The only nullable counter in this class, so sums over it must handle null, for example
		/// with ?? 0 or a nullable Sum.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_timeout", DbType="INT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresTimeout
		{
			get;
			set;
		}
		public ReportSyntheticLocationDivisionStats()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_machine_health holding per-machine usage figures at an
	/// hourly key; the machine name goes through a length-aware setter.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_machine_health")]
	public class ReportSyntheticLocationMachineHealth
	{
		private System.DateTime _reportInterval;
		private string _syntheticMachineName;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", Storage="_reportInterval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportInterval
		{
			get
			{
				return this._reportInterval;
			}
			set
			{
				// Same hour normalisation as the billing-month interval: 09:59:59 becomes
				// 09:00:00, so all readings set within one hour share one key.
				this._reportInterval = (value.Date.AddHours(value.Hour));
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public short SyntheticLocationId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_machine_id", DbType="INT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? SyntheticMachineId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_machine_name", Storage="_syntheticMachineName", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public string SyntheticMachineName
		{
			get
			{
				return this._syntheticMachineName;
			}
			set
			{
				// Routes the assignment through ConfigParameter.SetMember with 64, matching the
				// VARCHAR(64) column size, and a qualified member name; what happens to longer or
				// null values is decided by that helper, not by this class.
				global::MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._syntheticMachineName, value, 64, "ReportSyntheticLocationMachineHealth.SyntheticMachineName", global::MivoRia.Common.Core.Configuration.ConfigParameter.SetMemberOptions.None);
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage_cpu", DbType="REAL", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public float UsageCpu
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage_memory", DbType="REAL", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public float UsageMemory
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage_drive_c", DbType="REAL", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public float UsageDriveC
		{
			get;
			set;
		}
		/// <summary>
		/// The only nullable usage figure here; no CanBeNull is given, and the float? type lets
		/// rows without a second drive load as null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="usage_drive_d", DbType="REAL", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public float? UsageDriveD
		{
			get;
			set;
		}
		public ReportSyntheticLocationMachineHealth()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_machine_stats: the same counter set as the division stats
	/// but broken down by machine name instead of division.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_machine_stats")]
	public class ReportSyntheticLocationMachineStats
	{
		private string _syntheticMachineName;
		/// <summary>
		/// Plain auto-property with no truncation, so the stored date is whatever the caller
		/// assigns.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportDate
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public short SyntheticLocationId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_machine_name", Storage="_syntheticMachineName", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public string SyntheticMachineName
		{
			get
			{
				return this._syntheticMachineName;
			}
			set
			{
				// Same SetMember call and 64 limit as in the health entity, with this class's own
				// member name passed so the helper can tell the two apart.
				global::MivoRia.Common.Core.Configuration.ConfigParameter.SetMember(ref this._syntheticMachineName, value, 64, "ReportSyntheticLocationMachineStats.SyntheticMachineName", global::MivoRia.Common.Core.Configuration.ConfigParameter.SetMemberOptions.None);
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountTests
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests_ssl", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountTestsSsl
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_dns", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresDns
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_connection", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresConnection
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_ssl", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresSsl
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_wait", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresWait
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_response", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresResponse
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_system_limit", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresSystemLimit
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_other", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountFailuresOther
		{
			get;
			set;
		}
		/// <summary>
		/// As in the division stats, only the timeout counter is nullable here, so aggregates over
		/// it need null handling.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_timeout", DbType="INT", CanBeNull=true, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresTimeout
		{
			get;
			set;
		}
		public ReportSyntheticLocationMachineStats()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_monitor_health at an hourly key; apart from CountTests,
	/// every counter is nullable, unlike the stats entities where they are required.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_monitor_health")]
	public class ReportSyntheticLocationMonitorHealth
	{
		private System.DateTime _reportInterval;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", Storage="_reportInterval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportInterval
		{
			get
			{
				return this._reportInterval;
			}
			set
			{
				// Hour normalisation: an input of 23:30 stays on the same day at 23:00, so there
				// is no carry into the next day.
				this._reportInterval = (value.Date.AddHours(value.Hour));
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public short SyntheticLocationId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public byte MonitorTypeId
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests", DbType="INT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int CountTests
		{
			get;
			set;
		}
		/// <summary>
		/// No CanBeNull is given and the type is int?, so a missing SSL count loads as null instead
		/// of failing to materialise.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_tests_ssl", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountTestsSsl
		{
			get;
			set;
		}
		/// <summary>
		/// Page and content failure counters appear only in this entity, not in the division or
		/// machine stats.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_page", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresPage
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_content", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresContent
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_dns", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresDns
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_connection", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresConnection
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_ssl", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresSsl
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_wait", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresWait
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_response", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresResponse
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_system_limit", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresSystemLimit
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_other", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresOther
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_failures_timeout", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountFailuresTimeout
		{
			get;
			set;
		}
		public ReportSyntheticLocationMonitorHealth()
		{
		}
	}


	/// <summary>
	/// Row of report_synthetic_location_slippage whose key precision, hour or minute, is chosen per
	/// instance by the flag passed to the constructor.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="report_synthetic_location_slippage")]
	public class ReportSyntheticLocationSlippage
	{
		private System.DateTime _reportInterval;
		/// <summary>
		/// Read by the ReportInterval setter, so it must be fixed before any interval is assigned;
		/// it is set only in the constructor and is not a mapped column, so it is never stored or
		/// loaded.
		/// </summary>
		private bool _byHour;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="report_interval", Storage="_reportInterval", DbType="DATETIME", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public System.DateTime ReportInterval
		{
			get
			{
				return this._reportInterval;
			}
			set
			{
				// Hourly mode gives 14:37:22 -> 14:00:00; minute mode adds the minutes back and
				// gives 14:37:00. Either way seconds and fractions are dropped. Loads from the
				// database skip this because Storage points at the field.
				this._reportInterval = (this._byHour)
							? (value.Date.AddHours(value.Hour))
							: (value.Date.AddHours(value.Hour).AddMinutes(value.Minute));
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="synthetic_location_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public short SyntheticLocationId
		{
			get;
			set;
		}
		/// <summary>
		/// TINYINT mapped to byte, so group numbers are limited to 0–255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="monitor_group_number", DbType="TINYINT", CanBeNull=false, UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public byte MonitorGroupNumber
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_ok", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountOK
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_slippage_request", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountSlippageRequest
		{
			get;
			set;
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="count_slippage_response", DbType="INT", UpdateCheck=global::System.Data.Linq.Mapping.UpdateCheck.Never)]
		public int? CountSlippageResponse
		{
			get;
			set;
		}
		/// <summary>
		/// Read-only view of the precision flag, with no ColumnAttribute, so LINQ to SQL ignores
		/// it.
		/// </summary>
		public bool ByHour
		{
			get
			{
				return this._byHour;
			}
		}
		/// <summary>
		/// Chains to the flag constructor with true, so instances built this way, including those
		/// created by LINQ to SQL during materialisation, use hourly precision.
		/// </summary>
		public ReportSyntheticLocationSlippage() : 
				this(true)
		{
		}
		/// <summary>
		/// Object initializers run after this body, so passing false here reliably makes a
		/// ReportInterval set in an initializer keep its minutes.
		/// </summary>
		public ReportSyntheticLocationSlippage(bool byHour)
		{
			this._byHour = byHour;
		}
	}
}
#pragma warning restore 1591
