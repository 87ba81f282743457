/*
 * Maps a saved_chart row holding the settings of a saved chart: an owning object given by a type
 * code and optional id, the chart type, the timeframe and time zone, dimension and breakdown ids
 * with a parallel set of glimpse ids, the visualization, metric and data-type bit masks, timing
 * trims, day and hour filters, bucket and interval sizes, and sort settings. SavedChartField and
 * SavedChartFilter rows point back to it through their long SavedChartId, which matches this
 * class's long Id.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("saved_chart")]
    public class SavedChart   : IDataObject , IChangeAndCreateDate , ICreateDate
    {

        /// <summary>
        /// Getter-only, so it maps to no column; Id is already a long, so the value passes through
        /// unchanged.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }

        /// <summary>
        /// Unlike ObjectTypeId this is nullable, so a chart can carry a type code without a
        /// specific object id.
        /// </summary>
        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("saved_chart_type_id")]
        public byte SavedChartTypeId { get; set; }

        [Column("saved_chart_bit_flags")]
        public int? SavedChartBitFlags { get; set; }

        /// <summary>
        /// The property name reverses the order of the column name test_type_display_id; LINQ
        /// queries use DisplayTestTypeId, while raw SQL uses the column.
        /// </summary>
        [Column("test_type_display_id")]
        public byte? DisplayTestTypeId { get; set; }

        /// <summary>
        /// The property drops the Id suffix of test_content_filter_id but still holds the byte id
        /// value.
        /// </summary>
        [Column("test_content_filter_id")]
        public byte? TestContentFilter { get; set; }

        [Column("glimpse_site_id")]
        public int? GlimpseSiteId { get; set; }

        [Column("glimpse_report_type")]
        public byte? GlimpseReportType { get; set; }

        [Column("denormalized_indicator_ids")]
        public string DenormalizedIndicatorIds { get; set; }

        /// <summary>
        /// Synthetic metric flags span three long columns and real metric flags two, giving up to
        /// 192 and 128 bits; each long is a separate 64-bit mask, and none is nullable.
        /// </summary>
        [Column("synthetic_metric_type_bit_flags")]
        public long SyntheticMetricTypeBitFlags { get; set; }

        [Column("synthetic_metric_type_bit_flags_2")]
        public long SyntheticMetricTypeBitFlags2 { get; set; }

        [Column("synthetic_metric_type_bit_flags_3")]
        public long SyntheticMetricTypeBitFlags3 { get; set; }

        [Column("real_metric_type_bit_flags")]
        public long RealMetricTypeBitFlags { get; set; }

        [Column("real_metric_type_bit_flags_2")]
        public long RealMetricTypeBitFlags2 { get; set; }

        [Column("timeframe_id")]
        public byte? TimeFrameId { get; set; }

        /// <summary>
        /// Start and end times are nullable, and this class checks them neither against TimeFrameId
        /// nor against each other.
        /// </summary>
        [Column("timeframe_start_time")]
        public DateTime? TimeFrameStartTime { get; set; }

        [Column("timeframe_end_time")]
        public DateTime? TimeFrameEndTime { get; set; }

        [Column("timezone_id")]
        public byte? TimeZoneId { get; set; }

        [Column("timeframe_aggregation_type_id")]
        public byte? TimeFrameAggregationTypeId { get; set; }

        [Column("dimension_id")]
        public int? DimensionId { get; set; }

        [Column("first_breakdown_id")]
        public int? FirstBreakdownId { get; set; }

        [Column("second_breakdown_id")]
        public int? SecondBreakdownId { get; set; }

        [Column("glimpse_dimension_id")]
        public int? GlimpseDimensionId { get; set; }

        [Column("glimpse_first_breakdown_id")]
        public int? GlimpseFirstBreakdownId { get; set; }

        [Column("glimpse_second_breakdown_id")]
        public int? GlimpseSecondBreakdownId { get; set; }

        [Column("visualization_id")]
        public int? VisualizationId { get; set; }

        [Column("data_type_bit_flags")]
        public int DataTypeBitFlags { get; set; }

        [Column("data_type_modifier")]
        public float? DataTypeModifier { get; set; }

        [Column("trim_timing_min")]
        public int? TrimTimingMin { get; set; }

        [Column("trim_timing_max")]
        public int? TrimTimingMax { get; set; }

        /// <summary>
        /// Seven days fit in the byte mask and 24 hours in the int mask; both are nullable, so null
        /// means no value is stored.
        /// </summary>
        [Column("filter_day_of_week_bit_flags")]
        public byte? FilterDayOfWeekBitFlags { get; set; }

        [Column("filter_hour_of_day_bit_flags")]
        public int? FilterHourOfDayBitFlags { get; set; }

        /// <summary>
        /// A byte column, so BucketCount ranges from 0 to 255.
        /// </summary>
        [Column("bucket_count")]
        public byte? BucketCount { get; set; }

        [Column("interval_size")]
        public int? IntervalSize { get; set; }

        /// <summary>
        /// SortKey is free text and SortOrder a nullable int, and this class gives neither any
        /// meaning.
        /// </summary>
        [Column("sort_key")]
        public string SortKey { get; set; }

        [Column("sort_order")]
        public int? SortOrder { get; set; }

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
