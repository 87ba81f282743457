/*
 * Kinds of partition test report. The Glimpse families have separate kinds for their base, raw and
 * sampled variants, alongside the test, alert and request reports.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailablePartitionTestReportType
    {
        None = 0,
        Test = 1,
        HostCollection = 2,
        ContentZone = 3,
        Glimpse = 4,
        GlimpseRaw = 5,
        Request = 6,
        RecentErrors = 7,
        BenchmarkIndex = 8,
        GlimpseMobileRequest = 9,
        GlimpseMobileRequestRaw = 10,
        GlimpseMobileScreen = 11,
        GlimpseMobileScreenRaw = 12,
        /// <summary>
        /// Sampled variants are numbered after the raw ones, not beside them, so no fixed offset
        /// links the two: GlimpseRaw 5 maps to 13, and GlimpseMobileRequestRaw 10 maps to 14.
        /// </summary>
        GlimpseRawSampled = 13,
        GlimpseMobileRequestRawSampled = 14,
        GlimpseMobileScreenRawSampled = 15,
        GlimpseDataView = 16,
        GlimpseFlex = 17,
        GlimpseFlexRaw = 18,
        GlimpseFlexRawSampled = 19,
        GlimpseErrors = 20,
        GlimpseErrorsSampled = 21,
        GlimpseProviderProductRaw = 22,
        GlimpseProviderProductRawSampled = 23,
        GlimpseWebZoneRaw = 24,
        GlimpseWebZoneRawSampled = 25,
        GlimpseAjaxRaw = 26,
        GlimpseAjaxRawSampled = 27,
        CustomReports = 28,
        AlertsSynthetic = 29,
        AlertsGlimpse = 30,
        RequestGlimpse = 31
    }
}
