/*
 * Enumerations that describe a chart request: its icon, the dimension or breakdown to group by,
 * the metric family and metric id, the display group, the timeframe, the comparative lookback and
 * the data filter. Every enum except AvailableChartDataFilter gives each member an explicit
 * number, so stored or transmitted integers stay tied to the same names whatever the declaration
 * order. Some enums share numbering. AvailableChartObjectToLookup reuses the
 * AvailableChartDimension numbers, and the synthetic and real display groups reuse the
 * AvailableChartDisplayGroup numbers, so integer casts between those pairs keep the meaning.
 * AvailableChartBreakdown has its own numbering and must be mapped by name.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Backed by byte and numbered from 1, so default(AvailableChartIconType) is 0, which has no
    /// name and fails Enum.IsDefined.
    /// </summary>
    public enum AvailableChartIconType : byte
    {
        /// <summary>
        /// With ResourceType set, DisplayAttribute.GetName treats Name as the name of a public
        /// static string property on LocalizedStrings and returns that property's value. A Name
        /// with no matching property makes GetName throw InvalidOperationException.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Area", ResourceType = typeof(LocalizedStrings))]
        Area = 1,

        [System.ComponentModel.DataAnnotations.Display(Name = "Keys", ResourceType = typeof(LocalizedStrings))]
        Keys = 2,

        [System.ComponentModel.DataAnnotations.Display(Name = "Network", ResourceType = typeof(LocalizedStrings))]
        Network = 3,

        [System.ComponentModel.DataAnnotations.Display(Name = "Table", ResourceType = typeof(LocalizedStrings))]
        Table = 4,

        [System.ComponentModel.DataAnnotations.Display(Name = "Bar", ResourceType = typeof(LocalizedStrings))]
        Bar = 5,

        [System.ComponentModel.DataAnnotations.Display(Name = "Geo", ResourceType = typeof(LocalizedStrings))]
        Geo = 6,

        [System.ComponentModel.DataAnnotations.Display(Name = "Line", ResourceType = typeof(LocalizedStrings))]
        Line = 7,

        [System.ComponentModel.DataAnnotations.Display(Name = "Scatterplot", ResourceType = typeof(LocalizedStrings))]
        Scatterplot = 8,

        [System.ComponentModel.DataAnnotations.Display(Name = "Heatmap", ResourceType = typeof(LocalizedStrings))]
        Heatmap = 9,
    }

    /// <summary>
    /// Values 0 to 34 are contiguous, then the list jumps to 75, so any integer from 35 to 74 cast
    /// to this type has no name.
    /// </summary>
    public enum AvailableChartDimension : int
    {
        Time = 0,
        Node = 1,
        ISP = 2,
        City = 3,
        Step = 4,
        HourOfDay = 5,
        DayOfWeek = 6,
        Level = 7,
        Zone = 8,
        Host = 9,
        HostIP = 10,
        TracepointValues = 11,
        MinuteOfHour = 12,
        FiveMinutesOfHour = 13,
        Country = 14,
        Continent = 15,
        StepName = 16,
        Range = 17,
        HopNumber = 18,
        HopIP = 19,
        HopHostname = 20,
        ASN = 21,
        HopCity = 22,
        HopCountry = 23,
        ErrorType = 24,
        ErrorCode = 25,
        Request = 26,
        Percentile = 27,
        ComparativeTime = 28,
        Test = 29,
        Facility = 30,
        LocationMachineName = 31,
        DestinationIP = 32,
        PageUrl = 33,
        Monitor = 34,
        /// <summary>
        /// Sits apart from the contiguous block at 75. Values after Monitor (34) can be added up to
        /// 74 without colliding with it.
        /// </summary>
        GlimpseEventTimestamp = 75
    }

    /// <summary>
    /// Synthetic is 0, so an unset field of this type reads as Synthetic.
    /// </summary>
    public enum AvailableChartMetricDataType : int
    {
        Synthetic = 0,

        Indicator = 1,

        Real = 2,
    }

    /// <summary>
    /// No base type is declared, so this is int-backed. None (0) is the default. Ids 1 to 134 are
    /// contiguous, then 135 to 183 are unused before the alert counts. Several names also appear in
    /// AvailableChartRealMetricType under other numbers, for example DnsLookupTime is 1 here and 5
    /// there, so ids must not be cast between the two enums.
    /// </summary>
    public enum AvailableChartSyntheticMetricType
    {
    
        None = 0,
        DnsLookupTime = 1,
        ConnectTime = 2,
        SendTime = 3,
        WaitTime = 4,
        TimeToFirstByte = 5,
        LoadTime = 6,
        PrimaryUrlResponseTime = 7,
        DomLoadTime = 8,
        ContentLoadTime = 9,
        TestResponseTime = 10,
        FileSize = 11,
        Throughput = 12,
        ExternalHostsCount = 13,
        ItemsTotalCount = 14,
        AvailabilityPercent = 15,
        ContentAvailabilityPercent = 16,
        JSErrorsPerPageCount = 17,
        ContentLoadErrorCount = 18,
        TestsWithJSErrorsCount = 19,
        PingPacketLossPercent = 20,
        RoundtripTime = 21,
        DownloadedBytes = 22,
        WebpageThroughput = 23,
        DnsFailuresCount = 24,
        ConnectionFailuresCount = 25,
        SslFailuresCount = 26,
        ResponseFailuresCount = 27,
        ContentFailuresCount = 28,
        InvalidTestsCount = 29,
        SslTime = 30,
        LoadFailuresCount = 31,
        ServerResponseTime = 32,
        TestFailuresCount = 33,
        DeleteTime = 34,
        Apdex = 35,
        TotalDownloadedBytes = 36,
        StepContentAvailabilityPercent = 37,
        RenderStartTime = 38,
        DocumentCompleteTime = 39,
        PageSpeedScore = 40,
        TimeToTitle = 41,
        ConnectionCount = 42,
        TimeoutFailuresCount = 43,
        ZoneCount = 44,
        DnsToReceiveInclusiveTime = 45,
        WaitAndReceiveTime = 46,
        StartToEndTime = 47,
        BottleneckTime = 48,
        BottleneckPercent = 49,
        AuthenticationTime = 50,
        HeloTime = 51,
        RedirectRequestCount = 52,
        OtherRequestCount = 53,
        ImageRequestCount = 54,
        ScriptRequestCount = 55,
        HtmlRequestCount = 56,
        CssRequestCount = 57,
        XmlRequestCount = 58,
        FlashRequestCount = 59,
        MediaRequestCount = 60,
        RunCount = 61,
        PlayTime = 62,
        TotalBufferTime = 63,
        BufferCount = 64,
        InitialBufferTime = 65,
        WireTime = 66,
        ClientTime = 67,
        FontRequestCount = 68,
        ImageBytes = 69,
        ScriptBytes = 70,
        HtmlBytes = 71,
        CssBytes = 72,
        XmlBytes = 73,
        FlashBytes = 74,
        MediaBytes = 75,
        OtherBytes = 76,
        FontBytes = 77,
        TraceRoutePacketLossPercent = 78,
        RedirectTime = 79,
        SatisfiedPercent = 80,
        ToleratingPercent = 81,
        FrustratedPercent = 82,
        NotFrustratedPercent = 83,
        SpeedIndex = 84,
        SendsCount = 85,
        SendDataBytes = 86,
        ReceivesCount = 87,
        ReceiveDataBytes = 88,
        TestTime = 89,
        PositiveOffsetTime = 90,
        NegativeOffsetTime = 91,
        RoundTripDelayTime = 92,
        RootDelayTime = 93,
        RootDispersionTime = 94,
        DownTimePercent = 95,
        SelfBottleneckPercent = 96,
        ThirdPartyBottleneckPercent = 97,
        SelfDownloadedBytes = 98,
        LogoutTime = 99,
        MessageBytes = 100,
        SearchTime = 101,
        ListTime = 102,
        FetchTime = 103,
        ASNs = 104,
        Cities = 105,
        Countries = 106,
        Hops = 107,
        SLAAdjustedAvailability = 108,
        SLAPurgedRuns = 109,
        PublishTime = 110,
        PublishSize = 111,
        SubscribeTime = 112,
        SubscribeSize = 113,
        ContentTypeTimeImage = 114,
        ContentTypeTimeScript = 115,
        ContentTypeTimeHtml = 116,
        ContentTypeTimeCss = 117,
        ContentTypeTimeXml = 118,
        ContentTypeTimeFlash = 119,
        ContentTypeTimeMedia = 120,
        ContentTypeTimeOther = 121,
        ContentTypeTimeFont = 122,
        HandshakeTime = 123,
        ExpirationTime = 124,
        SignalQuality = 125,
        SignalStrength = 126,
        ConnectionDuration = 127,
        MaxReceiveRate = 128,
        MaxTransmitRate = 129,
        FirstPaint = 130,
        FirstContentfulPaint = 131,
        TimeToInteractive = 132,
        VisuallyCompleteTime = 133,
        AverageFramesPerSecond = 134,
        /// <summary>
        /// The three alert counts form a separate block at 184 to 186, after the gap above 134.
        /// </summary>
        AlertsCritical = 184,
        AlertsWarning = 185,
        AlertsImproved = 186
    }

    public enum AvailableChartRealMetricType : int
    {
        None = 0,

        ExitToEntryTime = 1,

        ExitToOnLoadTime = 2,

        EntryToOnLoadTime = 3,

        RedirectRequestCount = 4,

        DnsLookupTime = 5,

        FullConnectTime = 6,

        ConnectTime = 7,

        SslTime = 8,

        WaitTime = 9,

        LoadTime = 10,

        ResponseTime = 11,

        DomInteractiveTime = 12,

        DomLoadedTime = 13,

        DocumentCompleteTime = 14,

        /// <summary>
        /// Number 15 is skipped between DocumentCompleteTime (14) and this member, so 15 cast to
        /// this type has no name.
        /// </summary>
        JSErrorsPerPageCount = 16,

        UniqueVisitCount = 17,

        PageViewsCount = 18,

        PagesPerVisitCount = 19,

        BounceCount = 20,

        BounceRate = 21,

        ContentLoadTime = 22,

        RedirectTime = 23,

        Revenue = 24,

        ConversionCount = 25,

        ItemsSoldCount = 26,

        ConversionRate = 27,

        BounceRatePerAverageDocumentCompleteTime = 28,

        ConversionRatePerAverageDocumentCompleteTime = 29,

        RevenueRatePerAverageDocumentCompleteTime = 30,

        PageViewRatePerAverageDocumentCompleteTime = 31,

        TimeToFirstByte = 32,

        ProcessTime = 33,

        AppearTime = 34,

        WireTime = 35,

        ClientTime = 36,

        CrashCount = 37,

        MemoryWarningCount = 38,

        ScreenViewsCount = 39,

        ScreenPerVisitCount = 40,

        RequestCount = 41,

        SublevelRequestCount = 42,

        TotalAjaxTime = 43,

        VisuallyCompleteTime = 44,

        WaterfallsCount = 45,

        DnsLookupTimeAvg = 46,

        ConnectTimeAvg = 47,

        SslTimeAvg = 48,

        WaitTimeAvg = 49,

        LoadTimeAvg = 50,

        ResponseTimeAvg = 51,

        NetworkErrors = 52,

        FirstPaint = 53,

        FirstContentfulPaint = 54,

        TimeToInteractive = 55,

        FirstInputDelay = 56,

        EngagementTime = 57,

        FirstEngagement = 58,

        PageAborts = 59,

        FullyLoadedMark = 60,

        FullyVisibleMark = 61,

        AboveTheFoldMark = 62,

        TimeToUserActionMark = 63,

        TimeonPage = 64,

        AverageFramesPerSecond = 65,

        TimeToFirstByteTimePage = 66,
    }

    /// <summary>
    /// Each member carries the same number as the same-named member of AvailableChartDimension. A
    /// dimension value cast to this type therefore lands on the matching name, and any dimension
    /// without a counterpart here, such as Time (0), becomes unnamed.
    /// </summary>
    public enum AvailableChartObjectToLookup
    {
        Host = 9,
        HostIP = 10,
        TracepointValues = 11,
        StepName = 16,
        HopIP = 19,
        ASN = 21,
        ErrorType = 24,
        ErrorCode = 25,
        Request = 26,
        /// <summary>
        /// Declared after Request, but its value still comes from the explicit 1, so it matches
        /// AvailableChartDimension.Node.
        /// </summary>
        Node = 1,
        DestinationIP = 32,
        Monitor = 34
    }

    /// <summary>
    /// Each value equals the same-named member of AvailableChartDisplayGroup, so a cast keeps the
    /// meaning. CountOfItems (5) is declared before CountExternalHosts (4), but only the numbers
    /// matter.
    /// </summary>
    public enum AvailableChartSyntheticDisplayGroup
    {
        None = 0,
        Milliseconds = 1,
        Bytes = 2,
        BytesPerSecond = 3,
        CountOfItems = 5,
        CountExternalHosts = 4,
        Percentages = 7,
        /// <summary>
        /// Value 8 matches ThreeDecPercentages in AvailableChartDisplayGroup, so a cast between the
        /// two lands there even though the spelling differs.
        /// </summary>
        TreeDecPercentager = 8,
        Apdex = 10,
        PageSpeedScore = 11,
        CountJSErrors = 12,
        CountOfTests = 13,
        CountOfFailures = 17,
        CountOfRequests = 18,
        CountOfRuns = 19,
        CountContentErrors = 24,
        SpeedIndex = 25,
        ApdexPercentages = 26,
        ProtocolMilliseconds = 27,
        SignalStrength = 28,
        SignalQuality = 29
    }

    /// <summary>
    /// Covers 0 to 29 without gaps and holds every number used by the synthetic and real display
    /// groups.
    /// </summary>
    public enum AvailableChartDisplayGroup
    {
        None = 0,
        Milliseconds = 1,
        Bytes = 2,
        BytesPerSecond = 3,
        CountExternalHosts = 4,
        CountOfItems = 5,
        CachedItemsPercentages = 6,
        Percentages = 7,
        ThreeDecPercentages = 8,
        Exits = 9,
        Apdex = 10,
        PageSpeedScore = 11,
        CountJSErrors = 12,
        CountOfTests = 13,
        Visits = 14,
        PageViews = 15,
        Users = 16,
        CountOfFailures = 17,
        CountOfRequests = 18,
        CountOfRuns = 19,
        Revenue = 20,
        Conversion = 21,
        SoldItems = 22,
        Rate = 23,
        CountContentErrors = 24,
        SpeedIndex = 25,
        ApdexPercentages = 26,
        ProtocolMilliseconds = 27,
        SignalStrength = 28,
        SignalQuality = 29,
        /// <summary>
        /// Max is an alias for 29, not a separate member. Enum.GetValues returns 29 twice, and
        /// ToString of 29 may yield either name.
        /// </summary>
        Max = SignalQuality
    }

    /// <summary>
    /// A subset of AvailableChartDisplayGroup under the same numbers, declared out of numeric
    /// order. The numbers 3, 8, 10, 11, 13, 18 and 19 are absent.
    /// </summary>
    public enum AvailableChartRealDisplayGroup
    {
        None = 0,
        Milliseconds = 1,
        Bytes = 2,
        CountExternalHosts = 4,
        CountOfItems = 5,
        CachedItemsPercentages = 6,
        CountJSErrors = 12,
        Visits = 14,
        Percentages = 7,
        Exits = 9,
        PageViews = 15,
        Users = 16,
        Revenue = 20,
        Conversion = 21,
        SoldItems = 22,
        Rate = 23,
        CountOfFailures = 17,
        CountContentErrors = 24
    }

    /// <summary>
    /// The numbers are not ordered by span: Last48Hours (13) is greater than Last30Days (10), and
    /// Last5Minutes is 15. Comparing values numerically therefore does not compare durations.
    /// LastHour (0) is the default.
    /// </summary>
    public enum AvailableChartTimeframe : int
    {
        LastHour = 0,
        Last3Hours = 1,
        Last6Hours = 2,
        Last12Hours = 3,
        Last24Hours = 4,
        Yesterday = 5,
        Last3Days = 6,
        Last7Days = 7,
        CurrentWeek = 8,
        LastWeek = 9,
        Last30Days = 10,
        CurrentMonth = 11,
        LastMonth = 12,
        Last48Hours = 13,
        Last30Minutes = 14,
        Last5Minutes = 15,
        Today = 16
    }

    /// <summary>
    /// Only 0, 1, 2 and 5 are defined; 3 and 4 cast to this type have no name.
    /// </summary>
    public enum AvailableChartTestContentFilter
    {
        None = 0,
        Host = 1,
        Zone = 2,
        Request = 5
    }

    public enum AvailableComparativeTimeLookbackType : int
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "HoursPrior", ResourceType = typeof(LocalizedStrings))]
        HoursPrior = 0,
        [System.ComponentModel.DataAnnotations.Display(Name = "DaysPrior", ResourceType = typeof(LocalizedStrings))]
        DaysPrior = 1,
        [System.ComponentModel.DataAnnotations.Display(Name = "WeeksPrior", ResourceType = typeof(LocalizedStrings))]
        WeeksPrior = 2,
        [System.ComponentModel.DataAnnotations.Display(Name = "MonthsPrior", ResourceType = typeof(LocalizedStrings))]
        MonthsPrior = 3,
        /// <summary>
        /// This member and CalendarDaysPrior carry no Display attribute, so a DisplayAttribute
        /// lookup finds none for them.
        /// </summary>
        MinutesPrior = 4,
        CalendarDaysPrior = 5
    }

    /// <summary>
    /// Numbered differently from AvailableChartDimension. Node is 1 there and 2 here, and HourOfDay
    /// is 5 there and 26 here. Product exists only here, while Time, Range, Percentile and
    /// GlimpseEventTimestamp exist only in the dimension enum, so conversion has to go by name.
    /// </summary>
    public enum AvailableChartBreakdown
    {
        None = 0,
        Test = 1,
        Node = 2,
        ISP = 3,
        City = 4,
        Step = 5,
        Level = 6,
        Zone = 7,
        Host = 8,
        HostIP = 9,
        TracepointValues = 10,
        Country = 11,
        Continent = 12,
        StepName = 13,
        Product = 14,
        HopNumber = 15,
        HopIP = 16,
        HopHostname = 17,
        ASN = 18,
        HopCity = 19,
        HopCountry = 20,
        ErrorType = 21,
        ErrorCode = 22,
        Request = 23,
        ComparativeTime = 24,
        DayOfWeek = 25,
        HourOfDay = 26,
        MinuteOfHour = 27,
        FiveMinutesOfHour = 28,
        Facility = 29,
        LocationMachineName = 30,
        DestinationIP = 31,
        PageUrl = 32,
        Monitor = 33
    }

    /// <summary>
    /// Numbers come from declaration order, 0 to 7, so OnlyFailures is the default. Inserting or
    /// reordering members would change every value that follows.
    /// </summary>
    public enum AvailableChartDataFilter
    {
        OnlyFailures,
        OnlySuccesses,
        All,
        OnlyContentFailures,
        OnlyJavascriptFailures,
        SLA,
        SLAAcceptedRuns,
        SLAPurgedRuns
    }
}
