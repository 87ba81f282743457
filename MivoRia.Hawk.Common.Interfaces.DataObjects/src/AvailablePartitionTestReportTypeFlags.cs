/*
 * Gives each partitioned report kind its own bit in a 64-bit mask, so a set of kinds fits in one
 * value. Each flag is 1L << (n - 1) for the AvailablePartitionTestReportType member numbered n.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Int64 is needed because the bits reach 41, past the 32 that an int holds; for example
    /// LighthouseScores, numbered 34, is 1L &lt;&lt; 33 = 8589934592.
    /// </summary>
    [Flags]
    public enum AvailablePartitionTestReportTypeFlags : Int64
    {
        None = 0,
        Test = 1L << 0,
        HostCollection = 1L << 1,
        ContentZone = 1L << 2,
        Glimpse = 1L << 3,
        GlimpseRaw = 1L << 4,
        Request = 1L << 5,
        RecentErrors = 1L << 6,
        BenchmarkIndex = 1L << 7,
        GlimpseMobileRequest = 1L << 8,
        GlimpseMobileRequestRaw = 1L << 9,
        GlimpseMobileScreen = 1L << 10,
        GlimpseMobileScreenRaw = 1L << 11,
        GlimpseRawSampled = 1L << 12,
        GlimpseMobileRequestRawSampled = 1L << 13,
        GlimpseMobileScreenRawSampled = 1L << 14,
        GlimpseDataView = 1L << 15,
        GlimpseFlex = 1L << 16,
        GlimpseFlexRaw = 1L << 17,
        GlimpseFlexRawSampled = 1L << 18,
        GlimpseErrors = 1L << 19,
        GlimpseErrorsSampled = 1L << 20,
        GlimpseProviderProductRaw = 1L << 21,
        GlimpseProviderProductRawSampled = 1L << 22,
        GlimpseWebZoneRaw = 1L << 23,
        GlimpseWebZoneRawSampled = 1L << 24,
        GlimpseAjaxRaw = 1L << 25,
        GlimpseAjaxRawSampled = 1L << 26,
        CustomReports = 1L << 27,
        Alerts = 1L << 28,
        AlertItems = 1L << 29,
        RequestGlimpse = 1L << 30,
        GlimpseFlexEndpointMachine = 1L << 31,
        GlimpseFlexEndpointProcess = 1L << 32,
        LighthouseScores = 1L << 33,
        GlimpseRawTransactionStep = 1L << 34,
        GlimpseRawTransactionStepSampled = 1L << 35,
        RequestWebPageTest = 1L << 36,
        StackMap = 1L << 37,
        /// <summary>
        /// Bit 38 stays unset to match the unused value 39 in the numbered enum.
        /// </summary>
        MobileRumScreen = 1L << 39,
        MobileRumRequest = 1L << 40,
        MobileRumError = 1L << 41
    }
}
