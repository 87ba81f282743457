/*
 * Maps a data_view_metric row, attaching a signed short metric type to a DataViewId with optional
 * associated id or key, flags and a min–max filter. ChangeLogId returns the long key, and the
 * audit columns serve both date interfaces.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("data_view_metric")]
    public class DataViewMetric : IChangeAndCreateDate, ICreateDate, IDataObject

    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }
        [Column("data_view_id")]
        public int DataViewId { get; set; }
        /// <summary>
        /// Unlike the dimension id, this short is mapped directly with no unsigned wrapper, so only
        /// the range -32768 to 32767 is available.
        /// </summary>
        [Column("metric_type_id")]
        public short MetricTypeId { get; set; }
        [Column("associated_id")]
        public int? AssociatedId { get; set; }
        [Column("associated_key")]
        public string AssociatedKey { get; set; }
        [Column("metric_flags")]
        public int? MetricFlags { get; set; }
        /// <summary>
        /// FilterMin and FilterMax are independently nullable floats. Nothing here requires
        /// FilterMin to be at most FilterMax.
        /// </summary>
        [Column("filter_min")]
        public float? FilterMin { get; set; }
        [Column("filter_max")]
        public float? FilterMax { get; set; }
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
