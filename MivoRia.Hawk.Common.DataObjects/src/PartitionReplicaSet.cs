using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// Represents a row entry in the partition replica set assignment and status
    /// </summary>
    [Table(Name = "partition_replica_set")]
    public class PartitionReplicaSet
    {
        /// <summary>
        /// The only generated column from a database normal form
        /// <br/> SQL DBType is INT
        /// <br/> Primary key
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Partition ID this replica set instance corresponds to
        /// <br/> SQL DBType is INT
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "partition_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int PartitionId { get; set; }

        /// <summary>
        /// Machine that this replica set instance is on
        /// <br/> SQL DBType is INT
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "machine_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int MachineId { get; set; }

        /// <summary>
        /// Base path to the data on the machine for this replica set instance
        /// <br/> SQL DBType is VARCHAR(255)
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "machine_path", DbType = "VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string MachinePath { get; set; }

        /// <summary>
        /// Friendly name for this replica set instance
        /// <br/> SQL DBType is VARCHAR(32)
        /// </summary>
        [Column(Name = "name", DbType = "VARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// Operational status of this replica set instance
        /// <br/> SQL DBType is TINYINT
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// A set of bit flags
        /// <br/> SQL DBType is INT
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "partition_replica_set_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32 PartitionReplicaSetFlags { get; set; }

        /// <summary>
        /// <br/> SQL DBType is VARCHAR(255)
        /// </summary>
        [Column(Name = "test_report_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string TestReportPath { get; set; }

        /// <summary>
        /// <br/> SQL DBType is VARCHAR(255)
        /// </summary>
        [Column(Name = "custom_report_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string CustomReportPath { get; set; }

        /// <summary>
        /// <br/> SQL DBType is VARCHAR(255)
        /// </summary>
        [Column(Name = "raw_data_path", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string RawDataPath { get; set; }

        /// <summary>
        /// Number of bytes available of the drive the replica set base path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "machine_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? MachineDriveBytesAvailable { get; set; }

        /// <summary>
        /// Number of bytes capacity of the drive the replica set base path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "machine_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? MachineDriveBytesCapacity { get; set; }

        /// <summary>
        /// Number of bytes available of the drive the test report path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "test_report_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? TestReportDriveBytesAvailable { get; set; }

        /// <summary>
        /// Number of bytes capacity of the drive the test report path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "test_report_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? TestReportDriveBytesCapacity { get; set; }

        /// <summary>
        /// Number of bytes available of the drive the custom report path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "custom_report_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? CustomReportDriveBytesAvailable { get; set; }

        /// <summary>
        /// Number of bytes capacity of the drive the custom report path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "custom_report_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? CustomReportDriveBytesCapacity { get; set; }

        /// <summary>
        /// Number of bytes available of the drive the raw data path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "raw_data_drive_bytes_available", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? RawDataDriveBytesAvailable { get; set; }

        /// <summary>
        /// Number of bytes capacity of the drive the raw data path is on
        /// <br/> SQL DBType is BIGINT
        /// </summary>
        [Column(Name = "raw_data_drive_bytes_capacity", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64? RawDataDriveBytesCapacity { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Can be null.
        /// </summary>
        [Column(Name = "transition_checkpoint_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? TransitionCheckpointDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Can be null.
        /// </summary>
        [Column(Name = "transition_since_date", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? TransitionSinceDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is TINYINT
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "transition_state_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte TransitionStateId { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is INT
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }

        /// <summary>
        /// <br/> SQL DBType is DATETIME
        /// <br/> Cannot be null.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <br/> SQL DBType is INT
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? CreateContactId { get; set; }
    }
}
