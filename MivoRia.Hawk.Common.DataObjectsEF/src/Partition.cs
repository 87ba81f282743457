/*
 * Maps partition rows, each tied to a machine through MachineId. A row holds type and status ids,
 * a name, a bit-flag int and an optional log interval override. It also holds four paths (machine,
 * test report, custom report, raw data) with available/capacity byte counts per drive, plus
 * change/create audit fields. The class implements IChangeAndCreateDate only and has no
 * ChangeLogId.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("partition")]
    public class Partition : IChangeAndCreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("partition_type_id")]
        public byte PartitionTypeId { get; set; }

        /// <summary>
        /// A plain int matching the int Machine.Id. This class has no navigation property to the
        /// machine.
        /// </summary>
        [Column("machine_id")]
        public int MachineId { get; set; }

        [Column("machine_path")]
        public string MachinePath { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("test_report_path")]
        public string TestReportPath { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("custom_report_path")]
        public string CustomReportPath { get; set; }

        [Column("raw_data_path")]
        public string RawDataPath { get; set; }

        /// <summary>
        /// Byte counts are nullable longs, since an int would stop at 2,147,483,647 bytes, about 2
        /// GiB. Each path has an available/capacity pair. For example, 50,000,000,000 available of
        /// 200,000,000,000 capacity is 25% free. A null in either leaves that ratio undefined.
        /// </summary>
        [Column("machine_drive_bytes_available")]
        public long? MachineDriveBytesAvailable { get; set; }

        [Column("machine_drive_bytes_capacity")]
        public long? MachineDriveBytesCapacity { get; set; }

        [Column("test_report_drive_bytes_available")]
        public long? TestReportDriveBytesAvailable { get; set; }

        [Column("test_report_drive_bytes_capacity")]
        public long? TestReportDriveBytesCapacity { get; set; }

        [Column("custom_report_drive_bytes_available")]
        public long? CustomReportDriveBytesAvailable { get; set; }

        /// <summary>
        /// Declared between the custom report pair, but its explicit Column name means its position
        /// has no effect on mapping. It is non-nullable, so 0 means no flag is set.
        /// </summary>
        [Column("partition_bit_flags")]
        public int PartitionBitFlags { get; set; }

        [Column("custom_report_drive_bytes_capacity")]
        public long? CustomReportDriveBytesCapacity { get; set; }

        [Column("raw_data_drive_bytes_available")]
        public long? RawDataDriveBytesAvailable { get; set; }

        [Column("raw_data_drive_bytes_capacity")]
        public long? RawDataDriveBytesCapacity { get; set; }

        /// <summary>
        /// A nullable int, so the column may hold no value at all, unlike the required flag and
        /// status fields.
        /// </summary>
        [Column("log_interval_sec_override")]
        public int? LogIntervalSecOverride { get; set; }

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
