/*
 * Maps chart_template rows: a named template with a display test type, an optional content filter,
 * feature flags, four metric-type bit fields and a display position, optionally tied to an object
 * through the nullable ObjectTypeId and ObjectId pair.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("chart_template")]
    public class ChartTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        /// <summary>
        /// The property name differs from the column test_type_display_id, so LINQ queries use
        /// DisplayTestTypeId while raw SQL must use the column name.
        /// </summary>
        [Column("test_type_display_id")]
        public byte DisplayTestTypeId { get; set; }

        [Column("chart_test_content_filter_id")]
        public byte? TestContentFilter { get; set; }
        
        [Column("feature_bit_flags")]
        public int? FeatureBitFlags { get; set; }
        
        /// <summary>
        /// Three 64-bit columns hold synthetic metric-type flags, 192 bits in all; which column a
        /// given flag lives in is decided by callers, not here.
        /// </summary>
        [Column("chart_synthetic_metric_type_bit_flags")]
        public long SyntheticMetricTypeBitFlags { get; set; }
        
        [Column("chart_synthetic_metric_type_bit_flags_2")]
        public long SyntheticMetricTypeBitFlags2 { get; set; }
        
        [Column("chart_synthetic_metric_type_bit_flags_3")]
        public long SyntheticMetricTypeBitFlags3 { get; set; }

        [Column("chart_real_metric_type_bit_flags")]
        public long RealMetricTypeBitFlags { get; set; }

        /// <summary>
        /// A byte, so positions run from 0 to 255.
        /// </summary>
        [Column("display_index")]
        public byte DisplayIndex { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    };
}
