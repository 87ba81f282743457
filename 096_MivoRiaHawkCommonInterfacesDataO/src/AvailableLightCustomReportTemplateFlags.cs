/*
 * Template options appear twice: as ordinals 1 to 9, and in a [Flags] twin where each ordinal n
 * becomes the bit 1 << (n - 1), giving 1 through 256. SLACustomTemplate and IsOverview are set
 * directly to 512 and 1024, the next two bits, and exist only in the bitwise enum.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportTemplateFlags {
        None = 0,
        CreateSummaryRecordTotal = 1,
        CreateSummaryRecordsByKey = 2,
        CrossTestAggregation = 3,
        IsHistogramLogarithmic = 4,
        IsHostList = 5,
        UseHistogramMinOfZero = 6,
        UseTestRootRequestData = 7,
        UseTestChildRequestData = 8,
        HasSLAThresholds = 9
    }

    [Flags()]
    public enum AvailableLightCustomReportTemplateFlagsBitWise {
        None = 0,
        CreateSummaryRecordTotal = 1 << ((int)AvailableLightCustomReportTemplateFlags.CreateSummaryRecordTotal - 1),
        CreateSummaryRecordsByKey = 1 << ((int)AvailableLightCustomReportTemplateFlags.CreateSummaryRecordsByKey - 1),
        CrossTestAggregation = 1 << ((int)AvailableLightCustomReportTemplateFlags.CrossTestAggregation - 1),
        IsHistogramLogarithmic = 1 << ((int)AvailableLightCustomReportTemplateFlags.IsHistogramLogarithmic - 1),
        IsHostList = 1 << ((int)AvailableLightCustomReportTemplateFlags.IsHostList - 1),
        UseHistogramMinOfZero = 1 << ((int)AvailableLightCustomReportTemplateFlags.UseHistogramMinOfZero - 1),
        UseTestRootRequestData = 1 << ((int)AvailableLightCustomReportTemplateFlags.UseTestRootRequestData - 1),
        UseTestChildRequestData = 1 << ((int)AvailableLightCustomReportTemplateFlags.UseTestChildRequestData - 1),
        /// <summary>
        /// HasSLAThresholds is 9, so its bit is 1 &lt;&lt; 8 = 256. A tenth ordinal would map to
        /// 512, the same bit as SLACustomTemplate.
        /// </summary>
        HasSLAThresholds = 1 << ((int)AvailableLightCustomReportTemplateFlags.HasSLAThresholds - 1),
        SLACustomTemplate = 512,
        IsOverview = 1024,
    }
}
