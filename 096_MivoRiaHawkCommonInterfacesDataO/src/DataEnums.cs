/*
 * Enumerations for settings on applications, contacts, content zones, custom reports, dashboards,
 * data views, divisions, tests and monitors. Enums marked Flags give None the value 0 and each
 * other member its own bit, so members combine with bitwise OR. The rest hold one choice each.
 * AvailableDisplayLevelTestTypes and AvailableDisplayLevelFrequencies put each member at bit 1 <<
 * n, where n is the number of the same-named member of AvailableDisplayTestType or
 * AvailableDisplayTestFrequency. The editor flag enums reuse bit values from the data-view flag
 * enums. The last three enums take their numbers from declaration order.
 */
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Byte-backed and numbered from 1, so the default value 0 has no name.
    /// </summary>
    public enum AvailableApplicationVersionType : byte
    {
        Stable = 1,

        Preview = 2,

        Specific = 3
    }
    public enum AvailableBrowserType : int
    {
        None = 0,
        IE = 1,
        Firefox = 2,
        Opera = 3,
        Safari = 4,
        Chrome = 5
    }

    public enum AvailableCaptureType : int
    {
        Never = 0,
        OnTestFailure = 1,
        OnContentFailure = 2,
        Always = 3
    }


    /// <summary>
    /// There is no zero member, and the numbers are neither contiguous nor in declaration order
    /// (32, 30, 28, 17, 18, 5). default(AvailableConfigurationLevelType) is an unnamed 0.
    /// </summary>
    public enum AvailableConfigurationLevelType : int
    {
        Test = 32,
        TestFolder = 30,
        Product = 28,
        Client = 17,
        Division = 18,
        System = 5
    }

    public enum AvailableConnectionType : int
    {
        None = 0,
        Modem = 1,
        Dsl = 2,
        T1 = 3,
        T3 = 4,
        Fios = 5
    }

    /// <summary>
    /// Members combine bitwise, for example LockedToDashboard | WaterfallOpensInNewTab is 3. Each
    /// setting is tested with &amp; or HasFlag.
    /// </summary>
    [Flags]
    public enum AvailableContactFlags
    {
        None = 0,
        LockedToDashboard = 1,
        WaterfallOpensInNewTab = 2,
        SubscribeNodeRunRate = 4,
        ViewAllTestsForRestrictedContact = 8
    }

    public enum AvailableContactInvitationStatus : int
    {
        None = 0,
        EmailPending = 1,
        InvalidEmail = 2,
        UnableToDeliver = 3,
        EmailSent = 4,
        PendingUserAcceptance = 5,
        RejectedByUser = 6,
        Expired = 7
    }

    [Flags]
    public enum AvailableContentZoneRuleFlags
    {
        None = 0,
        Request = 1,
        Referrer = 2
    }

    /// <summary>
    /// Regex | CaseInsensitive gives 3, which selects both modifiers at once.
    /// </summary>
    [Flags]
    public enum AvailableContentZoneRuleMatchModifer
    {
        None = 0,
        Regex = 1,
        CaseInsensitive = 2
    }

    public enum AvailableContentZoneRuleType
    {
        None = 0,
        Host = 1,
        IP = 2,
        HostPath = 3,
        Url = 4
    }

    public enum AvailableContinent : int
    {
        None = 0,
        NorthAmerica = 1,
        Europe = 2,
        Asia = 3,
        SouthAmerica = 4,
        Africa = 5,
        Oceania = 6,
        Antarctica = 7
    }

    public enum AvailableCrossLevelTestFlag : int
    {
        None = 0,
        RunAtDifferentTimesBySyntheticLocation = 1
    }

    public enum AvailableCustomInternalMetricType : int
    {
        None = 0,
        Counter = 1,
        TimeOffset = 2,
        Meter = 3,
        Incrementer = 4
    }

    /// <summary>
    /// Numbered differently from AvailableDateAggregationType: Total is 3 here and 1 there, and
    /// Hour is 1 here and 8 there. Values convert by name, not by cast.
    /// </summary>
    public enum AvailableCustomReportDateAggregationType : int
    {
        Date = 0,
        Hour = 1,
        Minutes5 = 2,
        Total = 3,
        HourOfDay = 4,
        DayOfWeek = 5
    }

    [Flags]
    public enum AvailableCustomReportHostKeyFlags
    {
        None = 0,
        HostName = 1,
        HostIP = 2
    }

    public enum AvailableCustomReportLookbackIntervalType : int
    {
        None = 0,
        Day = 1,
        Hour = 2,
        Minutes5 = 3
    }

    [Flags]
    public enum AvailableCustomReportNodeKeyFlags
    {
        None = 0,
        NodeLocation = 1,
        ISP = 2,
        NodeIP = 4
    }

    [Flags]
    public enum AvailableCustomReportProductKeyFlags
    {
        None = 0,
        ProductID = 1,
        ProductName = 2
    }

    /// <summary>
    /// All seven key bits together sum to 127.
    /// </summary>
    [Flags]
    public enum AvailableCustomReportTestKeyFlags
    {
        None = 0,
        TestID = 1,
        TestName = 2,
        TestURL = 4,
        TestIP = 8,
        MonitorType = 16,
        TestPath = 32,
        TestVersion = 64
    }

    /// <summary>
    /// Only 0, 2, 4 and 5 are defined; 1 and 3 cast to this type have no name.
    /// </summary>
    public enum AvailableCustomTestContentType : int
    {
        Number = 0,
        Counter = 2,
        Second = 4,
        MicroSecond = 5
    }

    /// <summary>
    /// There is no Flags attribute and the values are consecutive, so each value is one choice
    /// rather than a set of bits. A bit test would misread them: ChildrenChecking (3) passes
    /// HasFlag(MetricCounter) (2).
    /// </summary>
    public enum AvailableCustomTestDataFlags
    {
        None = 0,
        FormatHttpHeaderKey = 1,
        MetricCounter = 2,
        ChildrenChecking = 3,
        MetricTimingSeconds = 4,
        MetricTimingMicroSeconds = 5,
        ForGlimpseFlex = 6,
        FormatJson = 7
    }

    public enum AvailableCustomTestDataSourceType
    {
        HttpHeader = 0,
        HttpContent = 1,
        PerformanceMark = 2
    }

    public enum AvailableCustomTestDataType : int
    {
        Dimension = 0,
        Metric = 1
    }

    [Flags]
    public enum AvailableDashboardFlags
    {
        None = 0,
        HasTimeFilter = 1,
        PublicLinksEnabled = 2,
        SecureLinkEnabled = 4
    }

    public enum AvailableDashboardLayout : int
    {
        Single = 0,
        TwoColumns = 1,
        ThreeColumns = 2,
        TopOnThreeColumns = 3,
        TopOnTwoColumnsAndSideColumn = 4,
        TopOnTwoColumnsAndFooter = 5
    }

    /// <summary>
    /// Bit 2 is unused. The members occupy 1 and 4 through 2048, so all of them set together give
    /// 4093.
    /// </summary>
    [Flags]
    public enum AvailableDashboardWidgetFlags
    {
        None = 0,
        OverrideTestApdexThreshold = 1,
        ColorAvailabilityCells = 4,
        ColorPerformanceCells = 8,
        ShowAdditionalMonitorData = 16,
        ShowDownTime = 32,
        ShowApdexFace = 64,
        ColorByDownTime = 128,
        ColorByPercentageChange = 256,
        SortDescending = 512,
        AverageTestTimeEnabled = 1024,
        PercentageAvailabilityEnabled = 2048
    }

    /// <summary>
    /// Numbered from 1 and unlike AvailableChartTimeframe: LastHour is 3 here and 0 there.
    /// Last30Min (14) is appended, so the values are not ordered by duration.
    /// </summary>
    public enum AvailableDashboardWidgetTimeframe : int
    {
        Last5Min = 1,
        Last15Min = 2,
        LastHour = 3,
        Last3Hours = 4,
        Last6Hours = 5,
        Last12Hours = 6,
        Last24Hours = 7,
        Last2Days = 8,
        Last3Days = 9,
        Last7Days = 10,
        Today = 11,
        Yesterday = 12,
        CurrentWeek = 13,
        Last30Min = 14
    }

    /// <summary>
    /// Numbered from 1, so the default 0 names no format.
    /// </summary>
    public enum AvailableDataFormat
    {
        Json = 1,

        Csv = 2,

        Tsv = 3
    }

    /// <summary>
    /// Sixteen bits from 1 to 32768, which fit the int base. SortByAscending and SortByDescending
    /// are separate bits, so a value can hold either, both or neither.
    /// </summary>
    [Flags]
    public enum AvailableDataViewDimensionFlags : int
    {
        None = 0,
        IsFilterOnly = 1,
        IsFilterExclude = 2,
        IsFilterRegex = 4,
        IsFilterPrimary = 8,
        IsFilterTextBased = 16,
        IsFilterJsonArray = 32,
        IsFilterQueryString = 64,
        SuppressSummary = 128,
        ApplyTopDimensions = 256,
        SortByAscending = 512,
        SortByDescending = 1024,
        TreatAsReplacementFilter = 2048,
        TreatAsTimestamp = 4096,
        AcceptNullFilter = 8192,
        UsePrimaryRecord = 16384,
        PreventFilterByParent = 32768
    }

    /// <summary>
    /// Both members use the same bits as IsFilterOnly and IsFilterPrimary in
    /// AvailableDataViewDimensionFlags, so a cast between the two enums keeps their meaning.
    /// </summary>
    [Flags]
    public enum AvailableDataViewEditorDimensionFlags
    {
        None = 0,
        IsFilterOnly = 1,
        IsFilterPrimary = 8
    }

    [Flags]
    public enum AvailableDataViewFlags
    {
        None = 0,
        IsDistributed = 1
    }

    /// <summary>
    /// Value 4 equals IsMetricDefault in AvailableDataViewMetricFlags, so a cast between the two
    /// keeps that bit's meaning.
    /// </summary>
    [Flags]
    public enum AvailableDataViewMetricEditorFlags
    {
        None = 0,
        IsMetricDefault = 4
    }

    [Flags]
    public enum AvailableDataViewMetricFlags
    {
        None = 0,
        IsFilterOnly = 1,
        IsFilterExclude = 2,
        IsMetricDefault = 4
    }

    /// <summary>
    /// The numbers follow no interval order: Minutes1 (10) comes after Day (9), and Millisecond and
    /// Second are 23 and 24. Comparing values numerically does not compare granularity.
    /// </summary>
    public enum AvailableDateAggregationType : int
    {
        None = 0,
        Total = 1,
        HourOfDay = 2,
        DayOfWeek = 3,
        Minutes5 = 4,
        Minutes10 = 5,
        Minutes15 = 6,
        Minutes30 = 7,
        Hour = 8,
        Day = 9,
        Minutes1 = 10,
        Hours2 = 11,
        Hours3 = 12,
        Hours4 = 13,
        Hours6 = 14,
        Hours8 = 15,
        Hours12 = 16,
        Week = 17,
        MinuteOfHour = 18,
        Minute5OfHour = 19,
        DayOfWeekHourOfDay = 20,
        DayOfWeekMinute5OfHour = 21,
        WeekMoving = 22,
        Millisecond = 23,
        Second = 24
    }

    /// <summary>
    /// Each bit is 1 &lt;&lt; (int)System.DayOfWeek, which numbers Sunday as 0. Wednesday (3) maps
    /// to 8, and Monday to Friday together give 2+4+8+16+32 = 62.
    /// </summary>
    [Flags]
    public enum AvailableDaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    public enum AvailableDisplayAlertTriggerType
    {
        None = 0,
        SpecificValue = 1,
        TrailingValue = 2,
        TrendShift = 3
    }

    /// <summary>
    /// Same numbers as the same-named members of AvailableDisplayTestType. The values 8, 17 and 19
    /// are absent here.
    /// </summary>
    public enum AvailableDisplayInstantTestType
    {
        Web = 0,
        Transaction = 1,
        HtmlCode = 2,
        Ftp = 3,
        Tcp = 4,
        Dns = 5,
        Ping = 6,
        Smtp = 7,
        Api = 9,
        Streaming = 10,
        Ssh = 11,
        TraceRoute = 12,
        WebSocket = 13,
        Ntp = 14,
        Imap = 15,
        Mqtt = 16,
        Ssl = 18
    }

    /// <summary>
    /// Each member equals 1 &lt;&lt; the value of the same-named AvailableDisplayTestFrequency
    /// member. Minutes5 (2) gives 4, Hours24 (14) gives 16384, and bit 1 stays unused.
    /// </summary>
    [Flags]
    public enum AvailableDisplayLevelFrequencies
    {
        None = 0,
        Minutes1 = 2,
        /// <summary>
        /// Declared second but holds the highest bit, because its frequency number is 15 and 1
        /// &lt;&lt; 15 = 32768.
        /// </summary>
        Minutes4 = 32768,
        Minutes5 = 4,
        Minutes10 = 8,
        Minutes15 = 16,
        Minutes20 = 32,
        Minutes30 = 64,
        Minutes60 = 128,
        Hours2 = 256,
        Hours3 = 512,
        Hours4 = 1024,
        Hours6 = 2048,
        Hours8 = 4096,
        Hours12 = 8192,
        Hours24 = 16384
    }

    /// <summary>
    /// Each bit is 1 &lt;&lt; the value of the same-named AvailableDisplayTestType member, for
    /// example Api (9) gives 512. Udp (8) and Wifi (19) have no bit here, so bit 256 is unused.
    /// </summary>
    [Flags]
    public enum AvailableDisplayLevelTestTypes
    {
        None = 0,
        Web = 1,
        Transaction = 2,
        HtmlCode = 4,
        Ftp = 8,
        Tcp = 16,
        Dns = 32,
        Ping = 64,
        Smtp = 128,
        Api = 512,
        Streaming = 1024,
        Ssh = 2048,
        TraceRoute = 4096,
        WebSocket = 8192,
        Ntp = 16384,
        Imap = 32768,
        Mqtt = 65536,
        Bulk = 131072,
        Ssl = 262144
    }

    /// <summary>
    /// Declared out of numeric order, covering 0 to 33 except 4, 17 and 27. IEBrowser (0) is the
    /// default.
    /// </summary>
    public enum AvailableDisplayMonitorType
    {
        Object = 2,
        Emulated = 3,
        IEBrowser = 0,
        RealUser = 1,
        Tcp = 15,
        TcpUdp = 22,
        Ftp = 16,
        PingIcmp = 8,
        PingTcp = 11,
        PingUdp = 23,
        DnsDirect = 13,
        DnsExperience = 12,
        DnsTrace = 10,
        ChromeBrowser = 18,
        Mobile = 26,
        Playback = 19,
        MobilePlayback = 20,
        Smtp = 21,
        Api = 25,
        Streaming = 24,
        Ssh = 28,
        TraceRouteIcmp = 9,
        TraceRouteUdp = 14,
        TraceRouteTcp = 29,
        WebSocket = 30,
        Ntp = 7,
        Imap = 6,
        Mqtt = 5,
        Ssl = 31,
        Wifi = 32,
        ShellScript = 33,
    }

    public enum AvailableDisplayNodeDistribution : int
    {
        Random = 0,
        Concurrent = 1,
        Even = 2
    }

    public enum AvailableDisplayNodeThresholdType
    {
        AverageAcrossNodes = 1,
        Run = 2,
        Node = 3
    }

    /// <summary>
    /// Minutes4 is 15, after Hours24 (14), so the values are not ordered by interval length.
    /// </summary>
    public enum AvailableDisplayTestFrequency : int
    {
        None = 0,
        Minutes1 = 1,
        Minutes4 = 15,
        Minutes5 = 2,
        Minutes10 = 3,
        Minutes15 = 4,
        Minutes20 = 5,
        Minutes30 = 6,
        Minutes60 = 7,
        Hours2 = 8,
        Hours3 = 9,
        Hours4 = 10,
        Hours6 = 11,
        Hours8 = 12,
        Hours12 = 13,
        Hours24 = 14
    }

    /// <summary>
    /// Udp (8), Bulk (17) and Wifi (19) exist here but not in AvailableDisplayInstantTestType. Only
    /// Udp and Wifi lack a bit in AvailableDisplayLevelTestTypes.
    /// </summary>
    public enum AvailableDisplayTestType
    {
        Web = 0,
        Transaction = 1,
        HtmlCode = 2,
        Ftp = 3,
        Tcp = 4,
        Dns = 5,
        Ping = 6,
        Smtp = 7,
        Udp = 8,
        Api = 9,
        Streaming = 10,
        Ssh = 11,
        TraceRoute = 12,
        WebSocket = 13,
        Ntp = 14,
        Imap = 15,
        Mqtt = 16,
        Bulk = 17,
        Ssl = 18,
        Wifi = 19,
    }

    /// <summary>
    /// Every member is a power of two between 2^1 and 2^55. The long base is needed because values
    /// from 2^31 upward do not fit in int.
    /// </summary>
    [Flags]
    public enum AvailableDivisionFeatures : long
    {
        None = 0,
        IEMonitorEnabled = 2,
        EmulatedMonitorEnabled = 128,
        ChromeMonitorEnabled = 1024,
        PlaybackMonitorEnabled = 16777216,
        MobilePlaybackMonitorEnabled = 33554432,
        MobileMonitorEnabled = 268435456,
        BackboneEnabled = 8796093022208,
        LastMileEnabled = 536870912,
        WirelessEnabled = 1073741824,
        /// <summary>
        /// Equal to 2^31, one more than int.MaxValue (2147483647). This is the lowest member that
        /// requires the long base.
        /// </summary>
        PrivateNodeEnabled = 2147483648,
        EnterpriseEnabled = 549755813888,
        PublicCloudEnabled = 36028797018963968,
        EnforceAllocations = 9007199254740992,
    }

    /// <summary>
    /// There is no Flags attribute and the numbers are consecutive, so each value names a single
    /// setting, not a bit.
    /// </summary>
    public enum AvailableDivisionFlag : int
    {
        None = 0,
        ChartHosts = 1,
        CustomReportHosts = 2,
        SuppressAlertsApi = 3,
        SuppressRealTimeApi = 4,
        EnableRealUserRaw = 5,
        EnablePullApi = 6,
        UseCloudStorage = 7,
        Paused = 8,
        EnableInstantTestDataPush = 9
    }

    /// <summary>
    /// Numbered 0 to 5 in declaration order, and Normal (0) is the default.
    /// </summary>
    public enum AvailableDivisionPartitionState : int
    {
        Normal = 0,
        TransitionFull = 1,
        TransitionDelta = 2,
        Finalize = 3,
        Complete = 4,
        Failure = 5
    }

    public enum AvailableAuthenticationMethodType : int
    {
        None = 0,
        Basic = 1,
        Digest = 2,
        Ntlm = 3,
        Plain = 4,
        Login = 5,
        Cram_MD5 = 6,
        Negotiate = 7
    }

    public enum AvailableAuthenticatedType : int
    {
        Mivoria = 0,
        IdentityProvider = 1
    }

    /// <summary>
    /// Numbered from 1, so the default 0 has no name.
    /// </summary>
    public enum AvailableBandwidthThrottling : int
    {
        GPRS = 1,
        Regular = 2,
        Good2G = 3,
        Regular3G = 4,
        Good3G = 5,
        Regular4G = 6,
        DSL = 7,
        WiFi = 8
    }

    public enum AvailableChangeType : int
    {
        Insert = 0,
        Update = 1,
        Delete = 2,
        RemoveAssociation = 3,
        AddAssociation = 4
    }

    public enum AvailableChangeContactSource : int
    {
        HawkContact = 0,
        TazFreeUser = 1
    }

    /// <summary>
    /// The numbers come from declaration order, 0 to 48. For example HostName is 21 and TestVersion
    /// is 48. Inserting a member anywhere shifts every later value.
    /// </summary>
    public enum AvailableCustomReportRequestFilterLogicVariableName : int
    {
        HasHostErrorAny,
        HasHostErrorConnection,
        HasHostErrorDns,
        HasHostErrorNoResponse,
        HasHostErrorResponse,
        HasHostErrorSsl,
        HasTestErrorAny,
        HasTestErrorConnection,
        HasTestErrorDns,
        HasTestErrorNoResponse,
        HasTestErrorObjectContentSystem,
        HasTestErrorPageContent,
        HasTestErrorResponse,
        HasTestErrorScript,
        HasTestErrorSsl,
        HostConnectionTime,
        HostDnsTime,
        HostIPAddress,
        HostItems,
        HostItemErrors,
        HostLoadTime,
        HostName,
        HostSslTime,
        HostReceiveTime,
        HostWaitTime,
        LocationId,
        MonitorTypeId,
        ProductId,
        IsTestHttps,
        TestTotalTime,
        TestBlockedTime,
        TestBytes,
        TestBytesTotal,
        TestConnectionTime,
        TestDnsTime,
        TestLoadTime,
        TestId,
        TestItems,
        TestItemErrors,
        TestReceiveTime,
        TestResponseContentSize,
        TestScriptErrors,
        TestSslTime,
        TestServerResponseTime,
        TestSendTime,
        TestThroughput,
        TestThroughputTotal,
        TestWaitTime,
        TestVersion
    }

    /// <summary>
    /// Implicit numbering gives Test 0 and Host 1.
    /// </summary>
    public enum AvailableCustomReportRequestType : int
    {
        Test,
        Host
    }

    /// <summary>
    /// Implicit numbering gives Bind 0, which is also the default, and NSID 1.
    /// </summary>
    public enum AvailableDnsHostLookupType : int
    {
        Bind,
        NSID
    }
}
