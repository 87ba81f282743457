using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Ordinal form of AvailableLightCustomReportTemplateFlagsBitWise. Ordinal n maps to bit 1
    /// &lt;&lt; (n - 1); for example, HasSLAThresholds is ordinal 9 and bit 256. The BitWise
    /// members from 512 upward have no ordinal here, so new ordinals must keep this mapping in
    /// step.
    /// </summary>
    public enum AvailableLightCustomReportTemplateFlags
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Create summary record at the top.
        /// </summary>
        CreateSummaryRecordTotal,

        /// <summary>
        /// Create summary records by key.
        /// </summary>
        CreateSummaryRecordsByKey,

        /// <summary>
        /// Query a single test across multiple location segment time slots.
        /// This is done to parallelize segment load (cassandra was tight in timeout before change).
        /// </summary>
        CrossTestAggregation,

        /// <summary>
        /// Histogram is logarithmic (skewed min/max).
        /// </summary>
        IsHistogramLogarithmic,

        /// <summary>
        /// Flag to indicate this report is for assigned hosts
        /// </summary>
        IsHostList,

        /// <summary>
        /// This is useful for logarithmic histogram distribution... when boundaries are (re)defined (e.g. 1ms, 5ms, 10ms...),
        /// we could end up with a bucket having assigned records but none showing on the plot (e.g. 2ms, 3ms, 4ms...).
        /// </summary>
        UseHistogramMinOfZero,

        /// <summary>
        /// Use root request data in the results.
        /// </summary>
        UseTestRootRequestData,

        /// <summary>
        /// Use child request data in the results.
        /// </summary>
        UseTestChildRequestData,

        /// <summary>
        /// Has sla thresholds forDbLite stage so that they can be included in the query results.
        /// </summary>
        HasSLAThresholds,
    }

    /// <summary>
    /// Flags of template query options (e.g. optmization).
    /// </summary>
    [Flags]
    public enum AvailableLightCustomReportTemplateFlagsBitWise
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Create summary record at the top.
        /// </summary>
        CreateSummaryRecordTotal=1,

        /// <summary>
        /// Create summary records by key.
        /// </summary>
        CreateSummaryRecordsByKey=2,

        /// <summary>
        /// Query a single test across multiple location segment time slots.
        /// This is done to parallelize segment load (cassandra was tight in timeout before change).
        /// </summary>
        CrossTestAggregation=4,

        /// <summary>
        /// Histogram is logarithmic (skewed min/max).
        /// </summary>
        IsHistogramLogarithmic=8,

        /// <summary>
        /// Flag to indicate this report is for assigned hosts
        /// </summary>
        IsHostList=16,

        /// <summary>
        /// This is useful for logarithmic histogram distribution... when boundaries are (re)defined (e.g. 1ms, 5ms, 10ms...),
        /// we could end up with a bucket having assigned records but none showing on the plot (e.g. 2ms, 3ms, 4ms...).
        /// </summary>
        UseHistogramMinOfZero=32,

        /// <summary>
        /// Use root request data in the results.
        /// </summary>
        UseTestRootRequestData=64,

        /// <summary>
        /// Use child request data in the results.
        /// </summary>
        UseTestChildRequestData=128,

        /// <summary>
        /// Has sla thresholds for DBLite stage so that they can be included in the query results.
        /// </summary>
        HasSLAThresholds = 256,

        /// <summary>
        /// SLA Type
        /// </summary>
        SLACustomTemplate=512,

        /// <summary>
        /// Is overview.
        /// </summary>
        IsOverview = 1024,

        /// <summary>
        /// Include purged runs.
        /// </summary>
        IncludePurgedRuns = 2048,

        /// <summary>
        /// Is disabled for display.
        /// </summary>
        IsDisabledForDisplay = 4096,
    }
}
