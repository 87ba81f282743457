/*
 * Names the report kinds a partition test can produce, each by a fixed integer code. Many come in
 * Raw and RawSampled pairs on adjacent codes, such as GlimpseFlexRaw 18 and GlimpseFlexRawSampled
 * 19.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailablePartitionTestReportType : int
    {
        /// <summary>
        /// Zero is the default for an unset field of this type, so None is what an uninitialised
        /// value reads as.
        /// </summary>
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
        Alerts = 29,
        AlertItems = 30,
        RequestGlimpse = 31,
        GlimpseFlexEndpointMachine = 32,
        GlimpseFlexEndpointProcess = 33,
        LighthouseScores = 34,
        GlimpseRawTransactionStep = 35,
        GlimpseRawTransactionStepSampled = 36,
        RequestWebPageTest = 37,
        StackMap = 38,
        /// <summary>
        /// Code 39 is skipped, so a 39 cast to this type matches no member and ToString returns
        /// just the number.
        /// </summary>
        MobileRumScreen = 40,
        MobileRumRequest = 41,
        MobileRumError = 42
    }
}
