#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    

    [Table("partition_replica_set")]
    public class PartitionReplicaSet
    {
        /// <summary>
        /// The database assigns Id when the row is inserted, so a new instance has its real key
        /// only after it has been saved.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("partition_id")]
        public int PartitionId { get; set; }

        [Column("machine_id")]
        public int MachineId { get; set; }

        [Column("machine_path")]
        public string MachinePath { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("partition_replica_set_flags")]
        public int PartitionReplicaSetFlags { get; set; }

        [Column("test_report_path")]
        public string TestReportPath { get; set; }

        [Column("custom_report_path")]
        public string CustomReportPath { get; set; }

        [Column("raw_data_path")]
        public string RawDataPath { get; set; }

        /// <summary>
        /// Drive sizes use nullable Int64 because byte counts past 2,147,483,647 (about 2 GiB)
        /// would overflow an int. Null is kept apart from a reading of 0 bytes.
        /// </summary>
        [Column("machine_drive_bytes_available")]
        public Int64? MachineDriveBytesAvailable { get; set; }

        [Column("machine_drive_bytes_capacity")]
        public Int64? MachineDriveBytesCapacity { get; set; }

        [Column("test_report_drive_bytes_available")]
        public Int64? TestReportDriveBytesAvailable { get; set; }

        [Column("test_report_drive_bytes_capacity")]
        public Int64? TestReportDriveBytesCapacity { get; set; }

        [Column("custom_report_drive_bytes_available")]
        public Int64? CustomReportDriveBytesAvailable { get; set; }

        [Column("custom_report_drive_bytes_capacity")]
        public Int64? CustomReportDriveBytesCapacity { get; set; }

        [Column("raw_data_drive_bytes_available")]
        public Int64? RawDataDriveBytesAvailable { get; set; }

        [Column("raw_data_drive_bytes_capacity")]
        public Int64? RawDataDriveBytesCapacity { get; set; }

        /// <summary>
        /// Both transition dates are nullable, unlike ChangeDate and CreateDate, so a row can exist
        /// with no transition recorded.
        /// </summary>
        [Column("transition_checkpoint_date")]
        public DateTime? TransitionCheckpointDate { get; set; }

        [Column("transition_since_date")]
        public DateTime? TransitionSinceDate { get; set; }

        /// <summary>
        /// TransitionStateId is a non-nullable byte, so every row carries a value from 0 to 255
        /// even when both transition dates are null.
        /// </summary>
        [Column("transition_state_id")]
        public byte TransitionStateId { get; set; }

        /// <summary>
        /// The change and create dates are required in every row, while the contact ids beside them
        /// may be null.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
