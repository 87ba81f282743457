/*
 * Maps the partition_test_report_measurement_type lookup table, whose byte identity key allows at
 * most 256 distinct ids, 0 through 255.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    

    [Table("partition_test_report_measurement_type")]
    public class PartitionTestReportMeasurementType
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public byte Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Name and Description each have a nullable companion string key id, so a row can hold
        /// plain text with or without a key reference.
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
