using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// The aggregated data for a specific test and report interval
	/// </summary>
	public class AccountActivity : IDataObject
	{
		# region ChangeLogId
		/// <summary>
		/// Default to -1L
		/// </summary>
		public long ChangeLogId
		{
			// The getter always returns -1 and the setter discards any value, so every instance
			// reports the same audit log ID and assigning one has no effect.
			get
			{
				return -1L;
			}
			set
			{ }
		}

		#endregion

		#region Data

		/// <summary>
		/// Gets the distinct tests
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>distinct_tests</c> column in the database
		/// </remarks>
		[Column(Name = "distinct_tests", DbType = "INT")]
		public int? DistinctTests
		{
			// The setter is private, so values come only from materialization. LINQ to SQL can
			// still assign a private setter when it builds rows from the query result.
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the ID of the test the aggregated data represents
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>test_id</c> column in the database
		/// </remarks>
		[Column(Name = "test_id", DbType = "BIGINT")]
		public long? TestId
		{
			// Nullable, so a row without a test still materializes. Callers must check HasValue
			// before using the ID.
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the name of the test
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>test_name</c> column in the database
		/// </remarks>
		[Column(Name = "test_name", DbType = "NVARCHAR(128)")]
		public string TestName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the ID of the test type
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>test_type_display_id</c> column in the database
		/// </remarks>
		[Column(Name = "test_type_display_id", DbType = "TINYINT")]
		public byte? DisplayTestTypeId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the ID of the division the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>division_id</c> column in the database
		/// </remarks>
		[Column(Name = "division_id", DbType = "INT")]
		public int? DivisionId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the name of the division the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>division_name</c> column in the database
		/// </remarks>
		[Column(Name = "division_name", DbType = "NVARCHAR(128)")]
		public string DivisionName
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets whether or not the division is the division assigned to accounts
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>is_default_for_object</c> column in the database
		/// </remarks>
		[Column(Name = "is_default_for_object", DbType = "BIT")]
		public bool? IsDefaultDivision
		{
			// Null here means the column held no value. It is not the same as false.
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the ID of the product the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>product_id</c> column in the database
		/// </remarks>
		[Column(Name = "product_id", DbType = "INT")]
		public int? ProductId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the name of the product the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>product_name</c> column in the database
		/// </remarks>
		[Column(Name = "product_name", DbType = "NVARCHAR(128)")]
		public string ProductName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the ID of the folder the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>folder_id</c> column in the database
		/// </remarks>
		[Column(Name = "folder_id", DbType = "INT")]
		public int? FolderId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the name of the folder the test belongs to
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>folder_name</c> column in the database
		/// </remarks>
		[Column(Name = "folder_name", DbType = "NVARCHAR(128)")]
		public string FolderName
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the report interval for the aggregated data
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>report_interval</c> column in the database
		/// </remarks>
		[Column(Name = "report_interval", DbType = "DATETIME")]
		public DateTime? ReportInterval
		{
			// When this is null, the row cannot be placed in any interval. Grouping by this value
			// puts all such rows in a single null group.
			get;
			private set;
		}
		
		/// <summary>
		/// Gets the ID of the monitor type used to run the test
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>monitor_type_id</c> column in the database
		/// </remarks>
		[Column(Name = "monitor_type_id", DbType = "TINYINT")]
		public byte? MonitorTypeId
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets whether debug on error is enabled or disabled for the test
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>is_debug_on_error</c> column in the database
		/// </remarks>
		[Column(Name = "is_debug_on_error", DbType = "BIT")]
		public bool? IsDebugOnError
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets how many times (instances) the test was run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>test_runs</c> column in the database
		/// </remarks>
		[Column(Name = "test_runs", DbType = "BIGINT", CanBeNull = false)]
		public long TestRuns
		{
			// Mapped with CanBeNull = false. A NULL in this column makes materialization fail
			// instead of yielding 0.
			get;
			private set;
		}

		/// <summary>
		/// Gets how many retests were performed after error
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>verify_on_error</c> column in the database
		/// </remarks>
		[Column(Name = "verify_on_error", DbType = "INT", CanBeNull = false)]
		public int VerifyOnError
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the ID of the network in which the test has run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>network_type</c> column in the database
		/// </remarks>
		[Column(Name = "network_type", DbType = "TINYINT", CanBeNull = true)]
		public byte? NetworkType
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the transaction timeout factor
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>extended_timeout_factor</c> column in the database
		/// </remarks>
		[Column(Name = "extended_timeout_factor", DbType = "INT", CanBeNull = false)]
		public int ExtendedTimeoutFactor
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the test download factor
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>extended_download_factor</c> column in the database
		/// </remarks>
		[Column(Name = "extended_download_factor", DbType = "INT", CanBeNull = false)]
		public int ExtendedDownloadFactor
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the accumulated number of times indicators were triggered during the test execution
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>indicator</c> column in the database
		/// </remarks>
		[Column(Name = "indicator", DbType = "INT", CanBeNull = false)]
		public int Indicators
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the accumulated number of times tracepoints were triggered during the test execution
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>tracepoint</c> column in the database
		/// </remarks>
		[Column(Name = "tracepoint", DbType = "INT", CanBeNull = false)]
		public int Tracepoints
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the accumulated number of webpages captured during a full-page or document complete test run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>captures</c> column in the database
		/// </remarks>
		[Column(Name = "captures", DbType = "INT", CanBeNull = false)]
		public int Captures
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the accumulated number of filmstrips captured during a test run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>filmstrips_count</c> column in the database
		/// </remarks>
		[Column(Name = "filmstrips_count", DbType = "INT", CanBeNull = false)]
		public int Filmstrips
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the average number of requests (Atoms) per full-page or document-complete test run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>avgRequests</c> column in the database
		/// </remarks>
		[Column(Name = "avgRequests", DbType = "FLOAT", CanBeNull = false)]
		public double AverageRequests
		{
			// These averages are FLOAT, so they come back as doubles and may be fractional. For
			// example, 3 runs with 10, 11 and 12 requests give 11.0, while 2 runs with 10 and 11
			// give 10.5.
			get;
			private set;
		}

		/// <summary>
		/// Gets the average number of steps per multi-step test run
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>avgSteps</c> column in the database
		/// </remarks>
		[Column(Name = "avgSteps", DbType = "FLOAT", CanBeNull = false)]
		public double AverageSteps
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the number of times (in the aggregated period) tests were run or steps ran using a particular host
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>runOrStepWithHost</c> column in the database
		/// </remarks>
		[Column(Name = "runOrStepWithHost", DbType = "INT", CanBeNull = false)]
		public int RunOrStepWithHost
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the number of tests (in the aggregated period) or steps that ran in a particular zone
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>runOrStepWithZone</c> column in the database
		/// </remarks>
		[Column(Name = "runOrStepWithZone", DbType = "INT", CanBeNull = false)]
		public int RunOrStepWithZone
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the accumulated playtime of all script tests
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>play_time</c> column in the database
		/// </remarks>
		[Column(Name = "play_time", DbType = "INT", CanBeNull = false)]
		public int PlayTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the amount of points consumed for the aggregated period
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>Points</c> column in the database
		/// </remarks>
		[Column(Name = "Points", DbType = "FLOAT", CanBeNull = false)]
		public double Points
		{
			// Points are a double, so sums across intervals can carry floating-point rounding.
			// Compare totals with a tolerance rather than exact equality.
			get;
			private set;
		}

		/// <summary>
		/// Gets whether the test is an instant
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>is_instant_test</c> column in the database
		/// </remarks>
		[Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false)]
		public bool IsInstantTest
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the bit flags for point values per alert triggered during an instant test
		/// </summary>
		/// <remarks>
		/// Mapped to the <c>instant_test_bit_flags</c> column in the database
		/// </remarks>
		[Column(Name = "instant_test_bit_flags", DbType = "BIGINT", CanBeNull = true)]
		public long? InstantTestBitFlags
		{
			get;
			// This is the only property with a public setter, so it is the only value callers can
			// change after materialization.
			set;
		}

		#endregion
	}
}
