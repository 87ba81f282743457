/*
 * Maps one row of invalid_test_report_data_interval. Each row records a required time span from
 * IntervalStart to IntervalEnd and a required reason id. Optional columns give an object type and
 * id, a synthetic location and monitor type flags. The row also holds a status, optional cleanup
 * fields and a note. Nothing in the class relates IntervalStart to IntervalEnd. Every nullable
 * column maps to a nullable property, so a database NULL reads back as null.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "invalid_test_report_data_interval" )]
	public class InvalidTestReportDataInterval : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		public long ChangeLogId { get { return Id; } }

		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public Int32 Id { get; set; }

		[Column( Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? ObjectTypeId { get; set; }

		[Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public long? ObjectId { get; set; }

		[Column( Name = "synthetic_location_id", DbType = "SMALLINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public short? SyntheticLocationId { get; set; }

		/// <summary>
		/// Stored as BIGINT, so the flags fit in 64 bits, one bit per flag.
		/// </summary>
		[Column( Name = "monitor_type_bit_flags", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public long? MonitorTypeBitFlags { get; set; }

		[Column( Name = "interval_start", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public DateTime IntervalStart { get; set; }

		[Column( Name = "interval_end", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public DateTime IntervalEnd { get; set; }

		[Column( Name = "invalid_test_report_data_reason_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte InvalidTestReportDataReasonId { get; set; }

		/// <summary>
		/// Stored as a 32-bit INT and nullable, unlike the required reason id above.
		/// </summary>
		[Column( Name = "invalid_test_report_data_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public Int32? InvalidTestReportDataBitFlags { get; set; }

		[Column( Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Both cleanup columns are nullable, so a value must be checked with HasValue before it is
		/// read.
		/// </summary>
		[Column( Name = "cleanup_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public DateTime? CleanupDate { get; set; }

		[Column( Name = "revoke_cleanup", DbType = "BIT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public bool? RevokeCleanup { get; set; }

		[Column( Name = "note", DbType = "NVARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Note { get; set; }

		[Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime ChangeDate { get; set; }

		/// <summary>
		/// The contact ids use UpdateCheck.Never here, while InternetServiceProvider checks its
		/// contact ids WhenChanged.
		/// </summary>
		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Generated by the database on insert and copied back through AutoSync.
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }

		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? CreateContactId { get; set; }
	}
}
