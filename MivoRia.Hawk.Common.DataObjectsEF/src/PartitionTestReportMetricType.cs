/*
 * Maps the partition_test_report_metric_type table. Its identity key is a short, which allows up
 * to 65,536 ids, far more than the byte-keyed lookup tables beside it.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;


    [Table("partition_test_report_metric_type")]
    public class PartitionTestReportMetricType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public short Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        /// <summary>
        /// MonitorTypeBitFlags packs up to 64 flags into one Int64, while
        /// PartitionTestReportTypeBitFlags fits 32 into an int. For example, a value of 5 sets bits
        /// 0 and 2.
        /// </summary>
        [Column("monitor_type_bit_flags")]
        public Int64 MonitorTypeBitFlags { get; set; }

        [Column("partition_test_report_type_bit_flags")]
        public int PartitionTestReportTypeBitFlags { get; set; }

        /// <summary>
        /// This is a byte, matching the byte key type of PartitionTestReportMeasurementType, though
        /// no navigation property or foreign-key attribute links the two here.
        /// </summary>
        [Column("partition_test_report_measurement_type_id")]
        public byte PartitionTestReportMeasurementTypeId { get; set; }

        [Column("string_key_id")]
        public int? StringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
