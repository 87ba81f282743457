/*
 * Maps the partition table. A row ties a machine id and a machine path to optional test report,
 * custom report and raw data paths, together with available and capacity byte counts for each of
 * their drives. The database generates the id and the create date, while callers set the change
 * date and the contact ids. The properties carry no logic, so values pass unchanged between
 * objects and columns.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
	#region Using Directives

	using System;
	using System.Data.Linq.Mapping;

	using MivoRia.Hawk.Common.Interfaces.DataObjects;

	#endregion

	#region Partition

	[Table(Name = "partition")]
	public class Partition : IChangeAndCreateDate
	{
		#region Auto-generated Properties

		/// <summary>
		/// The database generates this key, and AutoSync copies it into Id after insert. Until then
		/// it reads 0.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		/// The type and status ids are single bytes, so they hold only 0 to 255.
		/// </summary>
		[Column(Name = "partition_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte PartitionTypeId { get; set; }

		[Column(Name = "machine_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int MachineId { get; set; }

		/// <summary>
		/// Required, up to 255 characters. The other three paths and Name may be null.
		/// </summary>
		[Column(Name = "machine_path", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string MachinePath { get; set; }

		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }

		[Column(Name = "test_report_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string TestReportPath { get; set; }

		[Column(Name = "name", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

		[Column(Name = "custom_report_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string CustomReportPath { get; set; }

		[Column(Name = "raw_data_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string RawDataPath { get; set; }

		/// <summary>
		/// Each available and capacity value is nullable, so either figure can be stored as NULL
		/// rather than 0. BIGINT leaves room for byte counts above the int limit.
		/// </summary>
		[Column(Name = "machine_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MachineDriveBytesAvailable { get; set; }

		[Column(Name = "machine_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MachineDriveBytesCapacity { get; set; }

		[Column(Name = "test_report_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? TestReportDriveBytesAvailable { get; set; }

		[Column(Name = "test_report_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? TestReportDriveBytesCapacity { get; set; }

		[Column(Name = "custom_report_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? CustomReportDriveBytesAvailable { get; set; }

		/// <summary>
		/// Declared among the drive byte columns, but LINQ to SQL maps by column name, so member
		/// order does not affect the table. The column holds OR-ed flags in 32 bits.
		/// </summary>
		[Column(Name = "partition_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int PartitionBitFlags { get; set; }

		[Column(Name = "custom_report_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? CustomReportDriveBytesCapacity { get; set; }

		[Column(Name = "raw_data_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? RawDataDriveBytesAvailable { get; set; }

		[Column(Name = "raw_data_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? RawDataDriveBytesCapacity { get; set; }

		/// <summary>
		/// Not database-generated and not nullable, so callers must set it before insert. The
		/// DateTime default, year 1, is below the SQL DATETIME minimum.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Filled by the database on insert and read back. UpdateCheck.Never keeps it out of
		/// concurrency checks.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		#endregion
	}

	#endregion
}
