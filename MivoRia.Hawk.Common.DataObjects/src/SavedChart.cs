/*
 * Maps a row of saved_chart, a named chart definition. It holds an object link, display and test
 * filters, and metric selections kept as bit-flag columns, along with a time frame, breakdowns,
 * trimming and sorting settings. Its filters and fields come through two EntitySet associations
 * that join this chart's Id to SavedChartId on the child rows. Columns marked WhenChanged join the
 * optimistic-concurrency check only once their value has been modified, while the change and
 * create columns never do.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlTypes;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "saved_chart" )]
    public class SavedChart : IDataObject , IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Not mapped to a column; it returns Id unchanged, since both are long.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
        /// <summary>
        /// The database generates this value, so it is left out of the INSERT and copied back into
        /// the property after SubmitChanges.
        /// </summary>
        [Column( Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public long Id { get; set; }
        /// <summary>
        /// Unlike CertificateData, the object type is required here, while ObjectId stays optional.
        /// </summary>
        [Column( Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte ObjectTypeId { get; set; }
        [Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public long? ObjectId { get; set; }
        [Column( Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public string Name { get; set; }
        [Column( Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string Description { get; set; }
        [Column( Name = "saved_chart_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte SavedChartTypeId { get; set; }
        [Column( Name = "saved_chart_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? SavedChartBitFlags { get; set; }
        [Column( Name = "test_type_display_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? DisplayTestTypeId { get; set; }
        [Column( Name = "test_content_filter_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? TestContentFilter { get; set; }
        /// <summary>
        /// The Glimpse-prefixed columns are all nullable, so a chart can leave every one of them
        /// unset.
        /// </summary>
        [Column( Name = "glimpse_site_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? GlimpseSiteId { get; set; }
        [Column( Name = "glimpse_report_type", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? GlimpseReportType { get; set; }
        [Column( Name = "denormalized_indicator_ids", DbType = "VARCHAR(255)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public string DenormalizedIndicatorIds { get; set; }
        /// <summary>
        /// The synthetic metric selection is spread over three 64-bit columns, giving 192 bit
        /// positions in all; each is NOT NULL, so an untouched new instance writes 0 to each.
        /// </summary>
        [Column( Name = "synthetic_metric_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SyntheticMetricTypeBitFlags { get; set; }
        [Column( Name = "synthetic_metric_type_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SyntheticMetricTypeBitFlags2 { get; set; }
        [Column( Name = "synthetic_metric_type_bit_flags_3", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SyntheticMetricTypeBitFlags3 { get; set; }
        /// <summary>
        /// The real metric selection likewise uses two 64-bit columns, giving 128 bit positions.
        /// </summary>
        [Column( Name = "real_metric_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long RealMetricTypeBitFlags { get; set; }
        [Column( Name = "real_metric_type_bit_flags_2", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long RealMetricTypeBitFlags2 { get; set; }
        [Column( Name = "timeframe_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? TimeFrameId { get; set; }
        [Column( Name = "timeframe_start_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? TimeFrameStartTime { get; set; }
        [Column( Name = "timeframe_end_time", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged )]
        public DateTime? TimeFrameEndTime { get; set; }
        [Column( Name = "timezone_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? TimeZoneId { get; set; }
        [Column( Name = "timeframe_aggregation_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? TimeFrameAggregationTypeId { get; set; }
        [Column( Name = "dimension_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? DimensionId { get; set; }
        [Column( Name = "first_breakdown_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? FirstBreakdownId { get; set; }
        [Column( Name = "second_breakdown_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? SecondBreakdownId { get; set; }
        [Column( Name = "glimpse_dimension_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? GlimpseDimensionId { get; set; }
        [Column( Name = "glimpse_first_breakdown_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? GlimpseFirstBreakdownId { get; set; }
        [Column( Name = "glimpse_second_breakdown_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? GlimpseSecondBreakdownId { get; set; }
        [Column( Name = "visualization_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? VisualizationId { get; set; }
        /// <summary>
        /// Unlike most flag columns here this one is required; a new instance writes 0 unless it is
        /// set.
        /// </summary>
        [Column( Name = "data_type_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public int DataTypeBitFlags { get; set; }
        /// <summary>
        /// REAL maps to a 32-bit float, so values keep only about seven significant digits.
        /// </summary>
        [Column( Name = "data_type_modifier", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged )]
        public float? DataTypeModifier { get; set; }
        [Column( Name = "trim_timing_min", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? TrimTimingMin { get; set; }
        [Column( Name = "trim_timing_max", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? TrimTimingMax { get; set; }
        /// <summary>
        /// The day-of-week flags fit in one byte (8 bits), while the hour-of-day flags below use a
        /// 32-bit INT.
        /// </summary>
        [Column( Name = "filter_day_of_week_bit_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? FilterDayOfWeekBitFlags { get; set; }
        [Column( Name = "filter_hour_of_day_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? FilterHourOfDayBitFlags { get; set; }

        /// <summary>
        /// Initialized here so that SavedChartFilters is never null, even for a chart built in code
        /// rather than loaded.
        /// </summary>
        private EntitySet<SavedChartFilter> _filterSet = new EntitySet<SavedChartFilter>();
        /// <summary>
        /// Joins this chart's Id to SavedChartFilter.SavedChartId; Storage makes LINQ to SQL write
        /// to the field directly, bypassing the setter.
        /// </summary>
        [Association(Storage = "_filterSet", ThisKey = "Id", OtherKey = "SavedChartId")]
        public EntitySet<SavedChartFilter> SavedChartFilters
        {
            get { return _filterSet; }
            // Assign replaces the set's contents with those of value but keeps the same EntitySet
            // instance that the Storage mapping points at.
            set { _filterSet.Assign( value ); }
        }
        /// <summary>
        /// Follows the same pattern as the filter set: never null, and filled by joining Id to
        /// SavedChartField.SavedChartId.
        /// </summary>
        private EntitySet<SavedChartField> _fieldSet = new EntitySet<SavedChartField>();
        [Association( Storage = "_fieldSet", ThisKey = "Id", OtherKey = "SavedChartId" )]
        public EntitySet<SavedChartField> SavedChartFields
        {
            get { return _fieldSet; }
            // As with the filters, the incoming items are copied into the existing set rather than
            // replacing the instance.
            set { _fieldSet.Assign( value ); }
        }
        
        /// <summary>
        /// BucketCount is a TINYINT, so it ranges from 0 to 255.
        /// </summary>
        [Column( Name = "bucket_count", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public byte? BucketCount { get; set; }
        [Column( Name = "interval_size", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
        public int? IntervalSize { get; set; }
	    [Column( Name = "sort_key", DbType = "VARCHAR(255)", CanBeNull =true,  UpdateCheck = UpdateCheck.WhenChanged )]
        public string SortKey { get; set; }
	    [Column( Name = "sort_order", DbType = "INT", CanBeNull =true,  UpdateCheck = UpdateCheck.WhenChanged )]
        public int? SortOrder { get; set; }

        #endregion

        #region IChangeAndCreateDate Members

        /// <summary>
        /// The change and create columns use UpdateCheck.Never, so saving over another user's edit
        /// of only these columns raises no ChangeConflictException.
        /// </summary>
        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime ChangeDate { get; set; }
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// The database sets this on insert and it is synced back; a value assigned beforehand is
        /// not written.
        /// </summary>
        [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime CreateDate { get; set; }
        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
