/*
 * Numbers the report kinds used for partitioned data and tags most of them with a short key string
 * through DataTablePartitionKey, while the enum type carries a key of its own. Every value is
 * explicit, and 39 is left unused. Values 1 to 42 line up with
 * AvailablePartitionTestReportTypeFlags, value n matching the flag 1L << (n - 1), so keeping that
 * pairing means changing both enums together. A few members share one key string, and members from
 * 45 on carry no key.
 */
using MivoRia.Hawk.Common.Interfaces.Attributes;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [DataTablePartitionKey("ptrt")]
    public enum AvailablePartitionTestReportType
    {
        /// <summary>
        /// The only key attribute given a second argument, set to true. None is also 0, the value
        /// an unset field of this enum holds.
        /// </summary>
        [DataTablePartitionKey("uk", true)]
        None = 0,
        [DataTablePartitionKey("test")]
        Test = 1,
        [DataTablePartitionKey("node")]
        HostCollection = 2,
        [DataTablePartitionKey("zone")]
        ContentZone = 3,
        [DataTablePartitionKey("glimpse")]
        Glimpse = 4,
        [DataTablePartitionKey("glimpser")]
        GlimpseRaw = 5,
        [DataTablePartitionKey("req")]
        Request = 6,
        [DataTablePartitionKey("errs")]
        RecentErrors = 7,
        [DataTablePartitionKey("idx")]
        BenchmarkIndex = 8,
        [DataTablePartitionKey("glmreq")]
        GlimpseMobileRequest = 9,
        [DataTablePartitionKey("glmreqr")]
        GlimpseMobileRequestRaw = 10,
        [DataTablePartitionKey("glmscr")]
        GlimpseMobileScreen = 11,
        [DataTablePartitionKey("glmscrr")]
        GlimpseMobileScreenRaw = 12,
        [DataTablePartitionKey("glimpsers")]
        GlimpseRawSampled = 13,
        [DataTablePartitionKey("glmreqrs")]
        GlimpseMobileRequestRawSampled = 14,
        [DataTablePartitionKey("glmscrrs")]
        GlimpseMobileScreenRawSampled = 15,
        [DataTablePartitionKey("glmdv")]
        GlimpseDataView = 16,
        [DataTablePartitionKey("glmflx")]
        GlimpseFlex = 17,
        [DataTablePartitionKey("glmflxr")]
        GlimpseFlexRaw = 18,
        [DataTablePartitionKey("glmflxrs")]
        GlimpseFlexRawSampled = 19,
        [DataTablePartitionKey("glmerr")]
        GlimpseErrors = 20,
        [DataTablePartitionKey("glmerrs")]
        GlimpseErrorsSampled = 21,
        [DataTablePartitionKey("glmpovr")]
        GlimpseProviderProductRaw = 22,
        /// <summary>
        /// The extra Partition attribute gives this member a Name that differs from the member
        /// name, so code that reads that attribute sees the other name.
        /// </summary>
        [DataTablePartitionKey("glmpovrs")]
        [Partition(Name = "GlimpseBackboneIndicatorProductRawSampled")]
        GlimpseProviderProductRawSampled = 23,
        [DataTablePartitionKey("glmpzr")]
        GlimpseWebZoneRaw = 24,
        [DataTablePartitionKey("glmpzrs")]
        GlimpseWebZoneRawSampled = 25,
        [DataTablePartitionKey("glmajxr")]
        GlimpseAjaxRaw = 26,
        [DataTablePartitionKey("glmajxrs")]
        GlimpseAjaxRawSampled = 27,
        [DataTablePartitionKey("reptor")]
        CustomReports = 28,
        [DataTablePartitionKey("alrt")]
        Alerts = 29,
        [DataTablePartitionKey("alrtitm")]
        AlertItems = 30,
        /// <summary>
        /// Carries the same key string as GlimpseMobileRequest, so the key alone does not tell
        /// these two members apart.
        /// </summary>
        [DataTablePartitionKey("glmreq")]
        RequestGlimpse = 31,
        /// <summary>
        /// This member, GlimpseFlexEndpointProcess and GlimpseFlex all carry the same key string.
        /// </summary>
        [DataTablePartitionKey("glmflx")]
        GlimpseFlexEndpointMachine = 32,
        [DataTablePartitionKey("glmflx")]
        GlimpseFlexEndpointProcess = 33,
        [DataTablePartitionKey("ltsc")]
        LighthouseScores = 34,
        [DataTablePartitionKey("glmstepr")]
        GlimpseRawTransactionStep = 35,
        /// <summary>
        /// Shares its key with GlimpseRawTransactionStep, whereas each other Sampled member has a
        /// key distinct from its unsampled partner.
        /// </summary>
        [DataTablePartitionKey("glmstepr")]
        GlimpseRawTransactionStepSampled = 36,
        [DataTablePartitionKey("reqwpt")]
        RequestWebPageTest = 37,
        [DataTablePartitionKey("stkmp")]
        StackMap = 38,
        /// <summary>
        /// Value 39 is skipped here, and the flags enum likewise leaves bit 38 unset, which keeps
        /// value n paired with bit n - 1 for the three members that follow.
        /// </summary>
        [DataTablePartitionKey("glmwscr")]
        MobileRumScreen = 40,
        [DataTablePartitionKey("glmwreq")]
        MobileRumRequest = 41,
        [DataTablePartitionKey("glmwerr")]
        MobileRumError = 42,
        /// <summary>
        /// ColorAuditResults and AccessibilityAuditResults have keys but no matching bit in the
        /// flags enum, whose highest member is MobileRumError.
        /// </summary>
        [DataTablePartitionKey("clraud")]
        ColorAuditResults = 43,
        [DataTablePartitionKey("accaud")]
        AccessibilityAuditResults = 44,
        // members the BackEndDataObjects code (022/084) uses
        AveragePerMetric = 45,
        /// <summary>
        /// Like AveragePerMetric, each member from here to the end has neither a key attribute nor
        /// a flag bit.
        /// </summary>
        AveragePerMetricPerClient = 46,
        AverageVsNumTests = 47,
        ClickAction = 48,
        ClickActionDownload = 49,
        ClickActionDownload2 = 50,
        ClickActionPageComplete = 51,
        ClickActionPageComplete2 = 52,
        ClientError = 53,
        DnsLookup = 54,
        ExternalServiceAvailability = 55,
        HttpConnect = 56,
        JavaScriptError = 57,
        Map = 58,
        NetTransferTime = 59,
        Overview = 60,
        PageView = 61,
        Session = 62,
        SessionSpaAjaxComplete = 63,
        SessionSpaHistoryChangeComplete = 64,
        Summary = 65,
        Undefined = 66,
        UserPageLoadTime = 67,
        VideoBitrateCount = 68,
        VideoDownload = 69,
        VideoEngagement = 70,
        VideoFailureCount = 71,
        VideoFormatCount = 72,
        VideoResolution = 73,
        VideoType = 74,
        VideoWatchPlay = 75,
        WebPageLoad = 76,
        WebPageLoadSpaAjaxComplete = 77,
        WebPageLoadSpaHistoryChangeComplete = 78
    }
}
