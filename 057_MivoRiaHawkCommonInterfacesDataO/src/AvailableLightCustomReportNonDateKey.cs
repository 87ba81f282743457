using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Stored as ushort, so values must stay within 0 to 65535. Members after ScriptLineNumber-era
    /// explicit values are numbered implicitly, so inserting or reordering any later member shifts
    /// every value after it.
    /// </summary>
    public enum AvailableLightCustomReportNonDateKey : ushort
    {
        /// <summary>
        /// Placeholder for no select non date keys.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.None), ResourceType = typeof(LocalizedStrings))]
        None=0,

        /// <summary>
        /// Locations.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Node), ResourceType = typeof(LocalizedStrings))]
        Location=1,

        /// <summary>
        /// City.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.City), ResourceType = typeof(LocalizedStrings))]
        City=2,

        /// <summary>
        /// ISP.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ISP), ResourceType = typeof(LocalizedStrings))]
        ISP=3,

        /// <summary>
        /// Host.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Host), ResourceType = typeof(LocalizedStrings))]
        HostCollection=4,

        /// <summary>
        /// Measurement Zone.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Zone), ResourceType = typeof(LocalizedStrings))]
        ContentZone=5,

        /// <summary>
        /// Step.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Step), ResourceType = typeof(LocalizedStrings))]
        TransactionStep=6,

        /// <summary>
        /// Country.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Country), ResourceType = typeof(LocalizedStrings))]
        Country=7,

        /// <summary>
        /// Region.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Region), ResourceType = typeof(LocalizedStrings))]
        Region=8,

        /// <summary>
        /// City (external).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.City), ResourceType = typeof(LocalizedStrings))]
        CityExternal=9,

        /// <summary>
        /// Postal Code (external).
        /// </summary>
        PostalCode=10,

        /// <summary>
        /// Area Code (external).
        /// </summary>
        AreaCode=11,
        /// <summary>
        /// No Display attribute, so there is no localized name for this key, unlike most
        /// neighbouring keys.
        /// </summary>
        DMACode=12,

        /// <summary>
        /// ISP (external).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ISP), ResourceType = typeof(LocalizedStrings))]
        ISPExternal=13,

        /// <summary>
        /// Network speed.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Bandwidth), ResourceType = typeof(LocalizedStrings))]
        NetworkSpeed=14,

        /// <summary>
        /// Asn.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Asn), ResourceType = typeof(LocalizedStrings))]
        ASN=15,

        /// <summary>
        /// Test.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Test), ResourceType = typeof(LocalizedStrings))]
        Test=16,

        /// <summary>
        /// Time.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Time), ResourceType = typeof(LocalizedStrings))]
        Date=17,

        /// <summary>
        /// Error code.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ErrorCode), ResourceType = typeof(LocalizedStrings))]
        ErrorCode=18,

        /// <summary>
        /// IP address.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.IP), ResourceType = typeof(LocalizedStrings))]
        Address=19,

        /// <summary>
        /// Tracepoint.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Tracepoint), ResourceType = typeof(LocalizedStrings))]
        Tracepoint=20,

        /// <summary>
        /// Continent.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Continent), ResourceType = typeof(LocalizedStrings))]
        Continent=21,

        /// <summary>
        /// Transaction step.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.StepName), ResourceType = typeof(LocalizedStrings))]
        TransactionStepName=22,

        /// <summary>
        /// Product (e.g. SynPrivate, WifiHotspot).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Product), ResourceType = typeof(LocalizedStrings))]
        Product=23,
        /// <summary>
        /// Node Group
        /// </summary>
        NodeGroup=24,

        /// <summary>
        /// Browser.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Browser), ResourceType = typeof(LocalizedStrings))]
        Browser=25,

        /// <summary>
        /// Browser version.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.BrowserVersion), ResourceType = typeof(LocalizedStrings))]
        BrowserVersion=26,

        /// <summary>
        /// OS.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.OS), ResourceType = typeof(LocalizedStrings))]
        OS=27,

        /// <summary>
        /// OS version.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.OSVersion), ResourceType = typeof(LocalizedStrings))]
        OSVersion=28,

        /// <summary>
        /// Mobile device.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.MobileDevice), ResourceType = typeof(LocalizedStrings))]
        MobileDevice=29,

        /// <summary>
        /// Mobile device version.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.MobileDeviceVersion), ResourceType = typeof(LocalizedStrings))]
        MobileDeviceVersion=30,

        /// <summary>
        /// Mobile brand.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.MobileBrand), ResourceType = typeof(LocalizedStrings))]
        MobileBrand=31,

        /// <summary>
        /// Mobile device resolution.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ScreenResolution), ResourceType = typeof(LocalizedStrings))]
        ScreenDimensions=32,

        /// <summary>
        /// Page group.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.PageGroup), ResourceType = typeof(LocalizedStrings))]
        PageGroup=33,

        /// <summary>
        /// Variation.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Variation), ResourceType = typeof(LocalizedStrings))]
        Variation=34,

        /// <summary>
        /// Page url.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Page), ResourceType = typeof(LocalizedStrings))]
        PageUrl=35,

        /// <summary>
        /// Domain.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Domain), ResourceType = typeof(LocalizedStrings))]
        Domain=36,

        /// <summary>
        /// Organization ranging from visitor ip or testpoint ip.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Company), ResourceType = typeof(LocalizedStrings))]
        Organization=37,

        /// <summary>
        /// User Agent string (e.g. Mozilla/5.0 (X11; U; Linux i686; en-gb) AppleWebKit/531.2+ (KHTML, like Gecko) Version/5.0 Safari/531.21.10)
        /// </summary>
        UserAgent=38,

        /// <summary>
        /// Continent (external).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Continent), ResourceType = typeof(LocalizedStrings))]
        ContinentExternal=39,

        /// <summary>
        /// Country (external).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Country), ResourceType = typeof(LocalizedStrings))]
        CountryExternal=40,

        /// <summary>
        /// Region (external).
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Region), ResourceType = typeof(LocalizedStrings))]
        RegionExternal=41,

        /// <summary>
        /// Testpoint machine name.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.LocationMachineName), ResourceType = typeof(LocalizedStrings))]
        LocationMachineName=42,

        /// <summary>
        /// ErrorType (e.g. Timeout, ScriptError)
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ErrorType), ResourceType = typeof(LocalizedStrings))]
        ErrorType=43,

        /// <summary>
        /// MonitorType (e.g SyntheticNode, Node2Node)
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Monitor), ResourceType = typeof(LocalizedStrings))]
        MonitorType=44,

        /// <summary>
        /// IsChildRequest (true/false)
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ErrorLevel), ResourceType = typeof(LocalizedStrings))]
        IsChildRequest=45,

        /// <summary>
        /// Date range index.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ComparativeTime), ResourceType = typeof(LocalizedStrings))]
        DateRangeIndex=46,

        /// <summary>
        /// Calculate the percentile of a metric instead of the average value at the summary level.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Percentile), ResourceType = typeof(LocalizedStrings))]
        HistogramIntervalMax=47,

        /// <summary>
        /// Response code (e.g. 200, 400, 500)
        /// </summary>
        ResponseCode=48,

        /// <summary>
        /// Mime type (e.g. application/javascript)
        /// </summary>
        MimeType=49,

        /// <summary>
        /// Apdex Level (Poor, Satisfying, Tolerating, Frustrating)
        /// </summary>
        ApdexLevel=50,

        /// <summary>
        /// ReportType (e.g. LiveTest, HistoricalTest)
        /// </summary>
        ReportType=51,

        /// <summary>
        /// Declared without Display attributes; these two keys take the values 52 and 53.
        /// </summary>
        MobileCarrierNetwork=52,
        MobileRadioAccessTechnology=53,

        /// <summary>
        /// Value 54; DayOfWeek follows at 55.
        /// </summary>
        IsAdditionalMonitorType=54,

        /// <summary>
        /// Day of week.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.DayOfWeek), ResourceType = typeof(LocalizedStrings))]
        DayOfWeek=55,

        /// <summary>
        /// Hour of day.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.HourOfDay), ResourceType = typeof(LocalizedStrings))]
        HourOfDay=56,

        /// <summary>
        /// Minute of hour.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.MinuteOfHour), ResourceType = typeof(LocalizedStrings))]
        MinuteOfHour=57,

        /// <summary>
        /// Five minute interval of hour.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Minute5OfHour), ResourceType = typeof(LocalizedStrings))]
        Minute5OfHour=58,

        /// <summary>
        /// Facility (RUM only)
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Facility), ResourceType = typeof(LocalizedStrings))]
        Facility=59,

        /// <summary>
        /// RUM data view display options.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.DataView), ResourceType = typeof(LocalizedStrings))]
        DataView=60,

        /// <summary>
        /// Location query (Lat|Long).
        /// </summary>
        LatitudeLongitude=61,

        /// <summary>
        /// Script message.
        /// </summary>
        ScriptMessage=62,

        /// <summary>
        /// Script line number.
        /// </summary>
        ScriptLineNumber=63,

        /// <summary>
        /// Script url.
        /// </summary>
        ScriptUrl=64,

        /// <summary>
        /// Is data collecting at step verify-on-error (based on error code).
        /// </summary>
        IsVerifyOnError=65,

        /// <summary>
        /// Web page test provider id.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Provider), ResourceType = typeof(LocalizedStrings))]
        ProviderId, // Leave as non-US, may be leveraged in some way by catalyst...

        /// <summary>
        /// Web page test product id.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Product), ResourceType = typeof(LocalizedStrings))]
        ProductId, // Leave as non-US, may be leveraged in some way by catalyst...

        /// <summary>
        /// Web page test provider type.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.ProviderType), ResourceType = typeof(LocalizedStrings))]
        ProductType, // Leave as non-US, may be leveraged in some way by catalyst...

        /// <summary>
        /// Ajax request url.
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.AjaxUrl), ResourceType = typeof(LocalizedStrings))]
        AjaxUrl,

        /// <summary>
        /// For RUM, the Pageview URL extended up to but not including the top folder, e.g., for
        /// URL http://www.example.com/en/dir/file.html, the Folder is http://www.example.com/en/
        /// </summary>
        [Display(Name = nameof(LocalizedStrings.Folder), ResourceType = typeof(LocalizedStrings))]
        Folder,

        /// <summary>
        /// Finalized address (tracepoint + final ip + testpoint machine name).
        /// </summary>
        FinalAddress,

        /// <summary>
        /// Reference to Glimpse data. As a non-date key, we're only supporting a
        /// filter for glimpse key as it allows to retrieve data for a specific
        /// view within an ajax request like the DevPerf module is using.
        /// </summary>
        GlimpseKey,
        /// <summary>
        /// Implicit numbering continues from IsVerifyOnError=65: ProviderId=66, ProductId=67,
        /// ProductType=68, AjaxUrl=69, Folder=70, FinalAddress=71, GlimpseKey=72, so this is 73.
        /// </summary>
        HasWaterfall,

        /// <summary>
        /// GlimpseEvent=74, GlimpseEventTimestamp=75, GlimpseEventMessage=76.
        /// </summary>
        GlimpseEvent,
        GlimpseEventTimestamp,
        GlimpseEventMessage,

        /// <summary>
        /// Value 77.
        /// </summary>
        ViewUrl,

        /// <summary>
        /// Value 78.
        /// </summary>
        MonitorVersion,

        /// <summary>
        /// Value 79.
        /// </summary>
        SubjectAlternativeName,

        /// <summary>
        /// Value 80.
        /// </summary>
        MacAddress,

        /// <summary>
        /// Value 81.
        /// </summary>
        Ssid,

        /// <summary>
        /// Formula=82 and ReturnCode=83.
        /// </summary>
        Formula,
        ReturnCode,

        /// <summary>
        /// Value 84.
        /// </summary>
        NetworkType,

        /// <summary>
        /// Value 85.
        /// </summary>
        GlimpseEventSyntheticTags,

        /// <summary>
        /// TraceRouteHopNetworkType=86 and Url=87.
        /// </summary>
        TraceRouteHopNetworkType,
        Url,

        /// <summary>
        /// Value 88; User, TransactionId and SonarNetworkDevice follow as 89, 90 and 91.
        /// </summary>
        SonarLocation,

        /// <summary>
        /// RUM User
        /// </summary>
        User,

        /// <summary>
        /// Transaction ID
        /// </summary>
        TransactionId,

        /// <summary>
        /// Sonar Network Device
        /// </summary>
        SonarNetworkDevice,

        /// <summary>
        /// GlimpseEventDurationStatus=92 and TraceRoutePath=93, followed by Label=94.
        /// </summary>
        GlimpseEventDurationStatus,
        TraceRoutePath,

        /// <summary>
        /// Label is a single value (no delimiter) for grouping additional metadata.
        /// </summary>
        Label,

        /// <summary>
        /// Value 95. From here on, adding a member anywhere but the end renumbers every later key.
        /// </summary>
        IsDebugOnError,

        /// <summary>
        /// Value 96.
        /// </summary>
        AlertType,

        /// <summary>
        /// Value 97.
        /// </summary>
        AlertSubType,

        /// <summary>
        /// The alert keys continue the implicit sequence, so their values depend on every member
        /// declared above them.
        /// </summary>
        AlertMetricType,
        AlertDimensionType,
        AlertNotificationLevel,
        IsAlertItemCritical,

        /// <summary>
        /// Like every other key here, this value is only stable while the members above it keep
        /// their order.
        /// </summary>
        BgpPrefix,

        BgpPeerRegistry,
        BgpPeerCollector,
        BgpPeerASN,
        BgpPeer,
        AsnNeighbor,
        DisplayTestType,

        /// <summary>
        /// These identifier and name keys sit next to each other only through declaration order.
        /// Their numbers carry no grouping meaning.
        /// </summary>
        TransactionStepNameWithIndex,
        Client,
        Division,
        PageGroupId,
        VariationId,
        InstantaneousId,

        /// <summary>
        /// Sonar Network Device Type
        /// </summary>
        SonarNetworkDeviceType,

        /// <summary>
        /// These trace route path variants come right after SonarNetworkDeviceType in the implicit
        /// sequence.
        /// </summary>
        TraceRoutePathASN,
        TraceRoutePathSonarNetworkDevice,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        IsDestinationPing,
        AllTracepoints,

        /// <summary>
        /// The Server* location keys are separate members from the City, Region, Country and
        /// Continent keys and their External variants.
        /// </summary>
        ServerCity,
        ServerRegion,
        ServerCountry,
        ServerContinent,
        BandwidthSite,
        SonarNetworkDeviceName,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        LocationDestination,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ContentDataHashCode,
        BgpPrefixQuery,
        BgpCommunities,
        ScheduleWindow,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ActualRuntime,
        NodeAddress,

        /// <summary>
        /// The alert trigger and threshold keys below are numbered consecutively in declaration
        /// order.
        /// </summary>
        AlertTriggerTransactionStepIndex,
        AlertTriggerContentMatchRegexNumericCheckValue,
        TargetedNodeGroup,
        ObjectType,
        AlertGroupItem,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertProcessingTimestampInitial, //Retain the initial correlated value

        AlertNotificationLevelInitial,
        AlertNodeThresholdType,
        AlertThreshold,
        AlertThresholdPercentage,
        AlertThresholdReportTimeIntervalCount,
        AlertHistoricalReportTimeIntervalCount,
        AlertTriggerOperatorType,
        AlertTriggerRangeStart,
        AlertTriggerRangeEnd,
        AlertTriggerRegex,
        AlertReportDate,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertDataType,
        AlertDerivativeType,
        AlertStepType,
        AlertStepTypeValue,
        AlertThresholdUniqueUsers,
        AlertTriggerType,
        DomainNameServerId,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        GlimpseSiteType, // Glimpse Site Type For Sonar Network Device Inclusion

        /// <summary>
        /// NetworkSsid is a separate key from Ssid, which is declared earlier.
        /// </summary>
        NetworkBssid,
        NetworkSsid,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ProcessName,

        /// <summary>
        /// The WebPageTest keys here and below are numbered in declaration order, together with the
        /// keys around them.
        /// </summary>
        WifiChannel,
        WifiFrequencyBand,
        WebPageTestDeviceType,
        WebPageTestDevicePlatformType,
        WebPageTestRun,
        WebPageTestRunType,
        WebPageTestWaterfallId,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        SonarContract,

        WebPageTestConnectionType,
        WebPageTestBrowserType,

        /// <summary>
        /// Device Label is a single value, specific to sonar ISP/Device detail
        /// </summary>
        DeviceLabel,
        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AddressOfTest,
        BgpRpkiStatus,
        BgpIsPrefixPrimary,
        BgpAggregator,
        BgpAtomicAggregate,
        BgpLastModifiedTimestamp,
        BgpNextHopAddress,
        BgpOrigin,
        ContentType,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        RequestType,
        RequestHost,
        RequestUrl,

        /// <summary>
        /// The MTU and MSS keys are numbered in declaration order.
        /// </summary>
        IsMssOversized,
        PathMtuIndex,
        IsMtuReliable,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        SslCertificateIssuer,
        IsMssUndersized,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        IsLastRecord,
        TransactionCommandFailure,
        DnsRecordAsn,
        DnsRecordAddress,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        InternetServicesUsed,
        Mpls,
        SloObjective,
        SloReport,
        SloGoal,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        SyntheticWaterfallFlags,
        InternetServiceRegion,
        InternetServiceType,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ErrorTypeToInternetServicesMap,
        InternetServiceTypeAndRegionPair,
        AlertThresholdCritical,
        AlertRelatedOutageData,
        ContinuousFrequency,
        OutageScoreStartTime,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        StackMapLayer,
        StackMapMappedService,

        /// <summary>
        /// Transport layer explicit congestion notification.
        /// </summary>
        TransportLayerEcn,

        /// <summary>
        /// The outage ISP keys come in triples of base, Destination and Predecessor, declared
        /// consecutively.
        /// </summary>
        OutageIspAddress,
        OutageIspAddressDestination,
        OutageIspAddressPredecessor,
        OutageIspAsn,
        OutageIspAsnDestination,
        OutageIspAsnPredecessor,
        OutageIspCity,
        OutageIspCityDestination,
        OutageIspCityPredecessor,
        OutageIspCountry,
        OutageIspCountryDestination,
        OutageIspCountryPredecessor,
        OutageIspRegion,
        OutageIspRegionDestination,
        OutageIspRegionPredecessor,
        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        IsLastRecordReachable,
        HasDestinationPing,
        OutageScoreVendorIncidentId,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        CustomInternetServices,
        RootInternetServices,
        OutageIspAsnElsePredecessor,
        AddressFirstNonPrivateNetworkPrioritized,
        IsWebPageTestMedianRun,
        IsSyntheticLocationPublic,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AsJson,
        TracingServiceName,
        TracingSystemId,
        TracingType,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        InteractionToNextPaintDebugInfo,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertFilters,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        IsSLAPurged,
        OutageIspAsnStartTime,
        AppVersion,
        ScreenName,
        MobileNetworkType,
        MobileNetworkStatus,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        SourceSite,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        BgpPeerStatus,
        BgpPeerLastChange,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ScreenViewId,

        /// <summary>
        /// Http request protocol
        /// </summary>
        HttpVersion,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        HasSessionReplay,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        UserSession,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertTriggerConsecutiveRuns,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertGroupItemBitFlags,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertThresholdNodeToNodeCorrelation,

        /// <summary>
        /// Differentiated services code point.
        /// </summary>
        Dscp,

        /// <summary>
        /// Explicit congestion notification.
        /// </summary>
        Ecn,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        ClickHouseFormula,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        HttpRequestMethod,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        AlertAnalyticsMetricTypeId,

        /// <summary>
        /// Value depends on the position of this member in the declaration.
        /// </summary>
        UserNetworkScore,

        /// <summary>
        /// Last member. New keys appended after it keep all existing values unchanged.
        /// </summary>
        WebPageTestDevice,
        ErrorDescription,
        HopsRequestLevel,
        HopCity,
        HopCountry,
        DateAndGrouping,
        ASNExternal,
        HostName,
        IPv6,
        // members the BackEndDataObjects code (022/084) uses
        ASN_VALUE = 66,
        Action_BrowserRequestName = 67,
        Action_ContentZone = 68,
        Action_ContentZoneName = 69,
        Action_Date = 70,
        Action_Hour_In_Loc = 71,
        Action_Hour_UTC = 72,
        Action_IpAddress = 73,
        Action_IpAddressString = 74,
        Action_Minute_In_Loc = 75,
        Action_Name = 76,
        Action_ProxyFlags = 77,
        Action_UserAgent = 78,
        ActiveSynthTestElements = 79,
        AddressNormalized = 80,
        Agent = 81,
        AgentIP = 82,
        AgentType = 83,
        AjaxRequestUrl = 84,
        AlertCondition = 85,
        AlertDimension = 86,
        AlertSeverity = 87,
        AlertState = 88,
        ApplicationMachineName = 89,
        ApplicationName = 90,
        ApplicationVersion = 91,
        Asn = ASN,
        AsnNumberNormalized = 92,
        AttemptUrlHashId = 93,
        Attribute6 = 94,
        AttributeValue = 95,
        BrowserType = 96,
        CITY_ID = 97,
        CONTINENT_NAME = 98,
        COUNTRY_ID = 99,
        CategoryType = 100,
        CategoryVsCategoryType = 101,
        CdnCategory = 102,
        CdnDomain = 103,
        CertificateContentDataHash = 104,
        CityId = 105,
        ClientGroupId = 106,
        ClientUserId = 107,
        ColoHostName = 108,
        Company = 109,
        ConnectToCity = 110,
        ConnectToContinent = 111,
        ConnectToCountry = 112,
        ConnectToState = 113,
        ConnectionSpeed = 114,
        ConnectionType = 115,
        ContentTypeSimple = 116,
        ContinentContinentISO2 = 117,
        ContinentContinentISO2Geonameid = 118,
        ContinentContinentISO2Hash = 119,
        ContinentCountryGeonameId = 120,
        ContinentCountryGeonameIdCityGeonameId = 121,
        ContinentCountryGeonameIdCityGeonameIdCityName = 122,
        ContinentGeonameId = 123,
        ContinentId = 124,
        CountryHash = 125,
        CountryId = 126,
        CountrySubdivision = 127,
        CrUX_DeviceClass = 128,
        CrUX_OverallGrade = 129,
        CustomData = 130,
        CustomDataElement = 131,
        CustomDataElementsAll = 132,
        CustomDataFlatDictionary = 133,
        CustomProperty = 134,
        DataPointSourceType = 135,
        DestinationAsn = 136,
        DeviceCategory = 137,
        DeviceFriendlyName = 138,
        DeviceType = 139,
        DeviceTypeName = 140,
        DimensionDetailsTransaction = 141,
        DimensionDetailsTransactionCommandFailure = 142,
        DimensionDetailsTransactionStep = 143,
        DimensionDetailsTransactionStepMax = 144,
        DimensionGeneralUserFilter = 145,
        DimensionGeneralUserSplit = 146,
        DisplayType = 147,
        DnsDomainHash = 148,
        DnsNameServerId = 149,
        DomainHost = 150,
        DomainUrl = 151,
        DomainUrlNoQuery = 152,
        DownInternetServiceDomain = 153,
        DscpValue = 154,
        EcnValue = 155,
        ErrorClassId = 156,
        ErrorClassName = 157,
        ErrorCount = 158,
        ErrorExists = 159,
        ErrorMessage = 160,
        ErrorMessageHashId = 161,
        ErrorMessageHashName = 162,
        ErrorUrl = 163,
        EventCustomKeyHash = 164,
        EventDefinitionId = 165,
        EventDescriptionHashId = 166,
        EventDescriptionHashValue = 167,
        EventErrorCode = 168,
        EventMessage = 169,
        EventSyntheticTags = 170,
        EventTracerouteErrorCode = 171,
        EventTypeId = 172,
        FailureType = 173,
        FlexApplicationName = 174,
        FlexApplicationVersion = 175,
        FlexMachineName = 176,
        FullTransaction = 177,
        GeoCountry = 178,
        GeoRegion = 179,
        GeographyCity = 180,
        GeographyLatitudeLongitudeAll = 181,
        GeographyLatitudeLongitudeBandwidth = 182,
        GffProcessName = 183,
        GlimpseEndpointAddress = 184,
        GlimpseEndpointConnectionType = 185,
        GlimpseEndpointDomain = 186,
        GlimpseEndpointIsWeb = 187,
        GlimpseEndpointProtocolType = 188,
        GlimpseEventDurationProcessTimeFirstByte = 189,
        GlimpseEventHasWaterfall = 190,
        GlimpseEventIPAddress = 191,
        GlimpseEventId = 192,
        GlimpseEventInternalTags = 193,
        GlimpseEventPageUserId = 194,
        GlimpseEventTimeLocal = 195,
        GlimpseEventTimeToFirstByte = 196,
        GlimpseEventTransactionId = 197,
        GlimpseInstantaneousId = 198,
        GlimpseMobileDeviceToken = 199,
        GlimpseMobileInsight = 200,
        GlimpseMobilePageGroupName = 201,
        GlimpseMobileRequestInsightTracepoints = 202,
        GlimpseMobileRum = 203,
        GlimpseMobileScreenName = 204,
        GlimpseSettingsId = 205,
        HOP_ASN_VALUE = 206,
        HOP_IP_ADDRESS = 207,
        HOP_IP_ADDRESSES = 208,
        HOP_IP_ADDRESS_NON_PRIVATE = 209,
        HasError = 210,
        HasReplay = 211,
        HeatIcon = 212,
        HeatOperation = 213,
        HeatSlot = 214,
        HopHostAddress = 215,
        HopHostAddressFirstNonPrivateNetworkPrioritized = 216,
        HopHostAsn = 217,
        HopHostHopName = 218,
        HopHostIsLastRecord = 219,
        HopHostMatchedPrefix = 220,
        HopMonitorName = 221,
        HopNetworkType = 222,
        Host = 223,
        HostIPAddress = 224,
        HostNormalized = 225,
        HostingProvider = 226,
        HttpCustomKeyHash = 227,
        HttpDownloadUrlHashId = 228,
        HttpMeasurementsRecordDetailHeaderExtendedKeyValue = 229,
        HttpStatus = 230,
        HttpStatusCode = 231,
        HttpStatusGroup = 232,
        IPAddress = 233,
        IPAddressClass = 234,
        IPAddressRaw = 235,
        IS_MSS_OVERSIZED = 236,
        IS_MSS_UNDERSIZED = 237,
        IS_MTU_RELIABLE = 238,
        ImageElementName = 239,
        InboundTimeForEachHopTraceRoute = 240,
        InsightTracepoint = 241,
        InternalTransactionId = 242,
        InternalUserId = 243,
        InternetServiceId = 244,
        InternetServiceProvider = 245,
        Ip = 246,
        IpWhoisAB = 247,
        IsEntityKey = 248,
        IsErrorResult = 249,
        IsLastRecordTraceRoute = 250,
        IsLastResult = 251,
        IsMedianRun = 252,
        IsResource = 253,
        Isp = ISP,
        JavascriptProviderVersion = 254,
        JsonData = 255,
        JsonPath = 256,
        KeyUserSession = 257,
        LABS_NODE_ID = 258,
        LOOP_HOP_IP_CITY_NAME = 259,
        LOOP_HOP_IP_COUNTRY_NAME = 260,
        Language = 261,
        LastMile_Billing_Provider = 262,
        LocalTimezone = 263,
        LocationGroups = 264,
        LocationId = 265,
        LocationIspCity = 266,
        LogGroup = 267,
        LoggerVersion = 268,
        LookupMethod = 269,
        MATCHED_PREFIX = 270,
        MachineName = 271,
        MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValue = 272,
        MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValues = 273,
        Metro = 274,
        MobileBrandType = 275,
        MobileDeviceType = 276,
        MobileNetwork = 277,
        MobileProvider = 278,
        MonitorID = 279,
        MonitorId = 280,
        MonitorTopUrlHashId = 281,
        MplsLabel = 282,
        NETWORK_DEVICE_ID = 283,
        NODE_TYPE_ID = 284,
        Network = 285,
        NetworkHealthIndex = 286,
        NetworkScore = 287,
        NewRelicTracingAppId = 288,
        NewRelicTracingStatusCode = 289,
        NewRelicTracingTransactionType = 290,
        NodeId = 291,
        OSFamily = 292,
        OSName = 293,
        OSType = 294,
        Object = 295,
        ObjectName = 296,
        OperatingSystem = 297,
        OperatingSystemFamily = 298,
        OperatingSystemVersion = 299,
        OrgIsp = 300,
        OtherFilter = 301,
        OutboundTimeForEachHopTraceRoute = 302,
        PATH_MTU_INDEX = 303,
        PageGroupIndex = 304,
        PageHash = 305,
        PageName = 306,
        ParamVersion = 307,
        ParentCity = 308,
        ParentContinent = 309,
        ParentCountry = 310,
        ParentState = 311,
        ParentVersionTestID = 312,
        PeerName = 313,
        PeeringPoint = 314,
        PingBottleneckMtuBounded = 315,
        PingBottleneckMtuIndex = 316,
        PingMask = 317,
        PingTestBufferSizeB = 318,
        PingTestNumberOfProbesPerTarget = 319,
        PingTestPacketDeliveryApdex = 320,
        PingTestSchedulingIntervalMs = 321,
        PostUrl = 322,
        ProviderTypeId = 323,
        RadioAccessTechnology = 324,
        RedirectUrl = 325,
        Referrer = 326,
        ReferrerDomain = 327,
        ReferrerType = 328,
        RegionCdnPop = 329,
        RegionId = 330,
        RegionOrjCtyr = 331,
        ResourcesDimension = 332,
        ResponseHostAddress = 333,
        RootDomainWithInternetServicesUsed = 334,
        RpkiStatus = 335,
        RumTest = 336,
        RunNumber = 337,
        RunType = 338,
        STATE_ID = 339,
        Screen = 340,
        ScreenDimension = 341,
        ScreenOrientation = 342,
        ScreenResolution = 343,
        ServicesInError = 344,
        ServicesNormalized = 345,
        SessionStatus = 346,
        Site = 347,
        SonarIdTag = 348,
        SonarIdTagUltimateParent = 349,
        SonarLocationDevice = 350,
        SonarLocationDeviceType = 351,
        SonarLocationId = 352,
        SourceAsn = 353,
        SourceIpAddr = 354,
        SourceIpCityId = 355,
        SourceIpCityName = 356,
        SourceIpHistoryHashId = 357,
        SourceIpHistoryHashValue = 358,
        SourceIpLatitude = 359,
        SourceIpLatitudeId = 360,
        SourceIpLongitude = 361,
        SourceIpLongitudeId = 362,
        SourceIpPostalCodeId = 363,
        SourceIpPostalCodeValue = 364,
        Ssl = 365,
        SslHost = 366,
        SslIssuer = 367,
        StackMapServiceId = 368,
        StackMapServicesNormalized = 369,
        State = 370,
        StepHash = 371,
        StepIndex = 372,
        StepIndexOrPageName = 373,
        StepName = 374,
        StepNameWithIndex = 375,
        StepNumber = 376,
        SyntheticMonitorDestinationIP = 377,
        SyntheticMonitorPingReplyAddressFullDetail = 378,
        SyntheticMonitorPingReplySourceAddress = 379,
        SyntheticMonitorPingReplyStatus = 380,
        SyntheticMonitorResponderASN = 381,
        SyntheticMonitorResponderIP = 382,
        SyntheticMonitorResponderIpCityKeyAndContinentKey = 383,
        SyntheticMonitorResponderIpCountryKeyAndContinentKey = 384,
        SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey = 385,
        SyntheticMqttNodeTransactionCommandFailure = 386,
        SyntheticNodeHostCollection = 387,
        SystemProcess = 388,
        SystemSection = 389,
        TRANSPORT_LAYER_ECN_ID = 390,
        TestName = 391,
        TestUrl = 392,
        Test_BrowserRequestID = 393,
        Test_BrowserRequestOrder = 394,
        Test_CloudName = 395,
        Test_ConnectCount = 396,
        Test_ContentZoneName = 397,
        Test_DateTime = 398,
        Test_DomainCategory = 399,
        Test_EndDateTime = 400,
        Test_HourInLocal = 401,
        Test_HourUTC = 402,
        Test_ISP = 403,
        Test_ISPName = 404,
        Test_ISPType = 405,
        Test_KeepAlive = 406,
        Test_LocationGroupName = 407,
        Test_MachineName = 408,
        Test_MachineType = 409,
        Test_MinuteInLocal = 410,
        Test_ProxyFlags = 411,
        Test_ResponseCode = 412,
        Test_Status = 413,
        Test_TestTypeName = 414,
        Test_UserAgent = 415,
        TimeWindow = 416,
        Timestamp = 417,
        TimestampActualAtRuntimeMinute = 418,
        TimestampUtc = 419,
        TraceRouteHopRouterHash = 420,
        TraceRoutePath_IP = 421,
        TracepointAll = 422,
        TracepointCustom = 423,
        TracepointSpecific = 424,
        TraceroutePagePath = 425,
        TraceroutePagePathSubdomain = 426,
        TransactionFailureObjectUrl = 427,
        TransactionMetricAvailableErrorKeys = 428,
        TransactionMetricAvailableProtocolKeys = 429,
        TransactionMetricAvailableTimingKeys = 430,
        TransactionStepIndex = 431,
        TransactionStepName1 = 432,
        TransactionStepNumber = 433,
        TransactionStepPageEventNameId = 434,
        TransactionUserAgentHashId = 435,
        TransportLayerECN = TransportLayerEcn,
        UIPageGroup = 436,
        UIPageName = 437,
        URLLabel = 438,
        UrlBucket = 439,
        UserAgentFamily = 440,
        UserAgentHashSDBM = 441,
        UserAgentName = 442,
        UserId = 443,
        VariationIndex = 444,
        ViewName = 445,
        WaterfallId = 446,
        WebClientExternalScriptErrorLineNumber = 447,
        WebClientExternalScriptErrorMessage = 448,
        WebClientExternalScriptErrorUrl = 449,
        WebZone = 450,
        WifiMacAddress = 451,
        WifiSsid = 452,
        ZoneId = 453,
        _Static_Device_TestIP_City = 454
    }
}
