/*
 * Describes one row of per-test account activity figures: the test with its division, product and
 * folder, a report interval, and run and usage counts. LINQ to SQL fills each property by matching
 * the column name in its Column attribute. The class carries no Table attribute, so it shapes
 * query results rather than mapping a table. Every property except InstantTestBitFlags has a
 * private setter, so only the mapper fills them.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	
	public class AccountActivity : IDataObject
	{
		/// <summary>
		/// Always reads -1 and the setter discards its value, so a caller that assigns a change log
		/// id through IDataObject and reads it back still gets -1.
		/// </summary>
		public long ChangeLogId
		{
			get => -1;
			set {}
		}

		/// <summary>
		/// Columns without CanBeNull default to nullable in LINQ to SQL, which matches the nullable
		/// property types down to IsDebugOnError. Any of the descriptive test, division, product
		/// and folder fields may be NULL in a row.
		/// </summary>
		[Column(Name = "distinct_tests", DbType = "INT")]
		public int? DistinctTests { get; private set; }

		[Column(Name = "test_id", DbType = "BIGINT")]
		public long? TestId { get; private set; }

		[Column(Name = "test_name", DbType = "NVARCHAR(128)")]
		public string TestName { get; private set; }

		[Column(Name = "test_type_display_id", DbType = "TINYINT")]
		public byte? DisplayTestTypeId { get; private set; }

		[Column(Name = "division_id", DbType = "INT")]
		public int? DivisionId { get; private set; }

		[Column(Name = "division_name", DbType = "NVARCHAR(128)")]
		public string DivisionName { get; private set; }

		[Column(Name = "is_default_for_object", DbType = "BIT")]
		public bool? IsDefaultDivision { get; private set; }

		[Column(Name = "product_id", DbType = "INT")]
		public int? ProductId { get; private set; }

		[Column(Name = "product_name", DbType = "NVARCHAR(128)")]
		public string ProductName { get; private set; }

		[Column(Name = "folder_id", DbType = "INT")]
		public int? FolderId { get; private set; }

		[Column(Name = "folder_name", DbType = "NVARCHAR(128)")]
		public string FolderName { get; private set; }

		[Column(Name = "report_interval", DbType = "DATETIME")]
		public DateTime? ReportInterval { get; private set; }

		[Column(Name = "monitor_type_id", DbType = "TINYINT")]
		public byte? MonitorTypeId { get; private set; }

		[Column(Name = "is_debug_on_error", DbType = "BIT")]
		public bool? IsDebugOnError { get; private set; }

		/// <summary>
		/// From here most columns set CanBeNull = false on non-nullable properties, so each row
		/// must supply these counts, since a NULL cannot be stored in an int, double or bool
		/// property.
		/// </summary>
		[Column(Name = "test_runs", DbType = "INT", CanBeNull = false)]
		public int TestRuns { get; private set; }

		[Column(Name = "verify_on_error", DbType = "INT", CanBeNull = false)]
		public int VerifyOnError { get; private set; }

		/// <summary>
		/// NetworkType is the one nullable column in this later group and says so explicitly with
		/// CanBeNull = true.
		/// </summary>
		[Column(Name = "network_type", DbType = "TINYINT", CanBeNull = true)]
		public byte? NetworkType { get; private set; }

		[Column(Name = "extended_timeout_factor", DbType = "INT", CanBeNull = false)]
		public int ExtendedTimeoutFactor { get; private set; }

		[Column(Name = "extended_download_factor", DbType = "INT", CanBeNull = false)]
		public int ExtendedDownloadFactor { get; private set; }

		[Column(Name = "indicator", DbType = "INT", CanBeNull = false)]
		public int Indicators { get; private set; }

		[Column(Name = "tracepoint", DbType = "INT", CanBeNull = false)]
		public int Tracepoints { get; private set; }

		[Column(Name = "captures", DbType = "INT", CanBeNull = false)]
		public int Captures { get; private set; }

		[Column(Name = "filmstrips_count", DbType = "INT", CanBeNull = false)]
		public int Filmstrips { get; private set; }

		[Column(Name = "avgRequests", DbType = "FLOAT", CanBeNull = false)]
		public double AverageRequests { get; private set; }

		[Column(Name = "avgSteps", DbType = "FLOAT", CanBeNull = false)]
		public double AverageSteps { get; private set; }

		[Column(Name = "runOrStepWithHost", DbType = "INT", CanBeNull = false)]
		public int RunOrStepWithHost { get; private set; }

		[Column(Name = "runOrStepWithZone", DbType = "INT", CanBeNull = false)]
		public int RunOrStepWithZone { get; private set; }

		[Column(Name = "play_time", DbType = "INT", CanBeNull = false)]
		public int PlayTime { get; private set; }

		[Column(Name = "Points", DbType = "FLOAT", CanBeNull = false)]
		public double Points { get; private set; }

		[Column(Name = "is_instant_test", DbType = "BIT", CanBeNull = false)]
		public bool IsInstantTest { get; private set; }

		/// <summary>
		/// Unlike every other property, this setter is public, so code outside the class can
		/// overwrite the flags after the row is loaded; a NULL column leaves it null.
		/// </summary>
		[Column(Name = "instant_test_bit_flags", DbType = "BIGINT", CanBeNull = true)]
		public long? InstantTestBitFlags { get; set; }
	}
}
