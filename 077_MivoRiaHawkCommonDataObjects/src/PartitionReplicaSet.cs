/*
 * Maps rows of the partition_replica_set table onto a plain class through LINQ to SQL Column
 * attributes, so a DataContext can query, insert and update these rows without hand-written SQL.
 * Each property binds to one column, and nullable CLR types mirror the nullable columns. The
 * UpdateCheck setting on each column decides whether its original value goes into the WHERE clause
 * of an optimistic-concurrency update. WhenChanged includes a column only if it was modified, and
 * Never leaves it out entirely.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name="partition_replica_set")]
	public class PartitionReplicaSet
	{
		/// <summary>
		/// The database assigns the key on insert, so any value set beforehand is not sent.
		/// AutoSync.OnInsert copies the generated number back into this property after
		/// SubmitChanges.
		/// </summary>
		[Column(Name="id", AutoSync= AutoSync.OnInsert, DbType="INT", IsDbGenerated=true, IsPrimaryKey=true)]
		public int Id { get; set; }
		
		/// <summary>
		/// Non-null int columns map to plain int, so an unset value is inserted as 0 rather than
		/// NULL.
		/// </summary>
		[Column(Name="partition_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PartitionId { get; set; }
		
		[Column(Name="machine_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int MachineId { get; set; }
		
		[Column(Name="machine_path", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string MachinePath { get; set; }
		
		/// <summary>
		/// Without CanBeNull, a string column counts as nullable, so a null Name is stored as NULL.
		/// </summary>
		[Column(Name="name", DbType="VARCHAR(32)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name { get; set; }
		
		/// <summary>
		/// TINYINT maps to byte, which limits the value to 0 through 255.
		/// </summary>
		[Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId { get; set; }
		
		[Column(Name="partition_replica_set_flags", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int PartitionReplicaSetFlags { get; set; }
		
		[Column(Name="test_report_path", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string TestReportPath { get; set; }
		
		[Column(Name="custom_report_path", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string CustomReportPath { get; set; }
		
		[Column(Name="raw_data_path", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string RawDataPath { get; set; }
		
		/// <summary>
		/// Byte counts use long because int tops out at 2,147,483,647. A drive with 500,000,000,000
		/// bytes would overflow int but fits in BIGINT. The nullable type lets each
		/// available/capacity column hold NULL.
		/// </summary>
		[Column(Name="machine_drive_bytes_available", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? MachineDriveBytesAvailable { get; set; }
		
		[Column(Name="machine_drive_bytes_capacity", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? MachineDriveBytesCapacity { get; set; }
		
		[Column(Name="test_report_drive_bytes_available", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? TestReportDriveBytesAvailable { get; set; }
		
		[Column(Name="test_report_drive_bytes_capacity", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? TestReportDriveBytesCapacity { get; set; }
		
		[Column(Name="custom_report_drive_bytes_available", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? CustomReportDriveBytesAvailable { get; set; }
		
		[Column(Name="custom_report_drive_bytes_capacity", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? CustomReportDriveBytesCapacity { get; set; }
		
		[Column(Name="raw_data_drive_bytes_available", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? RawDataDriveBytesAvailable { get; set; }
		
		[Column(Name="raw_data_drive_bytes_capacity", DbType="BIGINT", UpdateCheck=UpdateCheck.WhenChanged)]
		public long? RawDataDriveBytesCapacity { get; set; }
		
		[Column(Name="transition_checkpoint_date", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime? TransitionCheckpointDate { get; set; }
		
		[Column(Name="transition_since_date", DbType="DATETIME", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime? TransitionSinceDate { get; set; }
		
		/// <summary>
		/// Unlike the two transition dates above it, this state id is NOT NULL and defaults to 0
		/// when unset.
		/// </summary>
		[Column(Name="transition_state_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte TransitionStateId { get; set; }
		
		/// <summary>
		/// With UpdateCheck.Never, a change to this column by another writer cannot make the update
		/// fail its concurrency check. The value is not db-generated, so whatever the object holds
		/// is written.
		/// </summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }
		
		[Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? ChangeContactId { get; set; }
		
		/// <summary>
		/// Unlike the lookup tables, this CreateDate is not marked IsDbGenerated, so the value
		/// comes from the object when the row is inserted.
		/// </summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		
		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
		public int? CreateContactId { get; set; }
	}
}
