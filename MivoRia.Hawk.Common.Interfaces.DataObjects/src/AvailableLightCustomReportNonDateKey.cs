/*
 * Defines the ushort-coded set of non-date keys, many with a DisplayAttribute whose Name is read
 * from LocalizedStrings to give a localized label. Values 0 to 65 are set explicitly. The run from
 * ProviderId to IPv6 takes 66 to 270 by implicit increment, and from ASN_VALUE onward values are
 * explicit again, from 271 to 655. Several later names are aliases that reuse an earlier member's
 * value instead of adding a new key. Because the middle run is numbered by position, reordering or
 * inserting there changes the number of every member after the change.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The ushort backing means every value must lie in 0 to 65535, and the compiler rejects a
    /// larger initializer. The default of the type is None because None is 0. A number cast to this
    /// type that matches no member is not rejected, and Enum.IsDefined returns false for it.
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
        /// DMACode sets 12 explicitly, keeping the run unbroken between AreaCode 11 and ISPExternal
        /// 13. Like PostalCode and AreaCode, it carries no Display attribute, so a DisplayAttribute
        /// lookup on it returns null rather than a LocalizedStrings label.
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
        /// MobileCarrierNetwork and MobileRadioAccessTechnology hold 52 and 53 and have no Display
        /// attribute; they fill the gap between ReportType 51 and IsAdditionalMonitorType 54.
        /// </summary>
        MobileCarrierNetwork=52,
        MobileRadioAccessTechnology=53,

        /// <summary>
        /// IsAdditionalMonitorType takes 54, the last value before the time-part keys DayOfWeek
        /// through Minute5OfHour at 55 to 58; it also has no Display attribute.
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
        /// HasWaterfall has no initializer, so its value comes from its position. ProviderId
        /// follows IsVerifyOnError 65 and takes 66. Counting on through ProductId 67, ProductType
        /// 68, AjaxUrl 69, Folder 70, FinalAddress 71 and GlimpseKey 72 gives HasWaterfall 73.
        /// Inserting, removing or moving any member in this implicit run shifts the value of every
        /// implicit member below it, so numbers already recorded for those members would then name
        /// different keys.
        /// </summary>
        HasWaterfall,

        /// <summary>
        /// GlimpseEvent resolves to 74, with GlimpseEventTimestamp 75 and GlimpseEventMessage 76;
        /// the GlimpseEvent names in the explicit block further down are separate values.
        /// </summary>
        GlimpseEvent,
        GlimpseEventTimestamp,
        GlimpseEventMessage,

        /// <summary>
        /// ViewUrl is 77; PageUrl 35, Url 87, DomainUrl 356 and TestUrl 593 are all distinct keys.
        /// </summary>
        ViewUrl,

        /// <summary>
        /// MonitorVersion 78, SubjectAlternativeName 79, MacAddress 80 and Ssid 81 follow in
        /// sequence, each one above the member before it.
        /// </summary>
        MonitorVersion,

        SubjectAlternativeName,

        /// <summary>
        /// MacAddress is 80, while WifiMacAddress in the explicit block is 652; the two names do
        /// not share a value.
        /// </summary>
        MacAddress,

        /// <summary>
        /// Ssid is 81, distinct from NetworkSsid 159 and WifiSsid 653.
        /// </summary>
        Ssid,

        /// <summary>
        /// Formula is 82 and ReturnCode is 83; the later formula key at 258 is a separate value.
        /// </summary>
        Formula,
        ReturnCode,

        /// <summary>
        /// NetworkType is 84; MobileNetworkType 244 and HopNetworkType 427 are separate keys.
        /// </summary>
        NetworkType,

        /// <summary>
        /// GlimpseEventSyntheticTags is 85; EventSyntheticTags at 375 is a different value.
        /// </summary>
        GlimpseEventSyntheticTags,

        /// <summary>
        /// TraceRouteHopNetworkType is 86 and Url is 87.
        /// </summary>
        TraceRouteHopNetworkType,
        Url,

        /// <summary>
        /// SonarLocation is 88, followed by the documented User 89, TransactionId 90 and
        /// SonarNetworkDevice 91; SonarLocationId at 553 is separate.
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
        /// GlimpseEventDurationStatus is 92 and TraceRoutePath is 93, followed by Label at 94.
        /// </summary>
        GlimpseEventDurationStatus,
        TraceRoutePath,

        /// <summary>
        /// Label is a single value (no delimiter) for grouping additional metadata.
        /// </summary>
        Label,

        /// <summary>
        /// IsDebugOnError is 95, one past Label.
        /// </summary>
        IsDebugOnError,

        /// <summary>
        /// AlertType opens a run of alert keys at 96: AlertSubType 97, AlertMetricType 98,
        /// AlertDimensionType 99, AlertNotificationLevel 100 and IsAlertItemCritical 101.
        /// </summary>
        AlertType,

        AlertSubType,

        AlertMetricType,
        AlertDimensionType,
        AlertNotificationLevel,
        IsAlertItemCritical,

        /// <summary>
        /// BgpPrefix is 102, followed by the peer keys BgpPeerRegistry 103, BgpPeerCollector 104,
        /// BgpPeerASN 105 and BgpPeer 106, then AsnNeighbor 107 and DisplayTestType 108.
        /// </summary>
        BgpPrefix,

        BgpPeerRegistry,
        BgpPeerCollector,
        BgpPeerASN,
        BgpPeer,
        AsnNeighbor,
        DisplayTestType,

        /// <summary>
        /// TransactionStepNameWithIndex is 109, separate from TransactionStepName 22 and from
        /// StepNameWithIndex 576; Client 110 through InstantaneousId 114 follow.
        /// </summary>
        TransactionStepNameWithIndex,
        Client,
        Division,
        PageGroupId,
        VariationId,
        /// <summary>
        /// InstantaneousId is 114; GlimpseInstantaneousId at 403 is a different value.
        /// </summary>
        InstantaneousId,

        /// <summary>
        /// Sonar Network Device Type
        /// </summary>
        SonarNetworkDeviceType,

        /// <summary>
        /// TraceRoutePathASN 116 and TraceRoutePathSonarNetworkDevice 117 follow the documented
        /// SonarNetworkDeviceType at 115.
        /// </summary>
        TraceRoutePathASN,
        TraceRoutePathSonarNetworkDevice,

        /// <summary>
        /// IsDestinationPing is 118 and AllTracepoints is 119; HasDestinationPing resolves later,
        /// to 226.
        /// </summary>
        IsDestinationPing,
        AllTracepoints,

        /// <summary>
        /// ServerCity 120, ServerRegion 121, ServerCountry 122 and ServerContinent 123 are keys of
        /// their own, not aliases of City 2, Region 8, Country 7 or Continent 21.
        /// </summary>
        ServerCity,
        ServerRegion,
        ServerCountry,
        ServerContinent,
        /// <summary>
        /// BandwidthSite is 124 and SonarNetworkDeviceName is 125.
        /// </summary>
        BandwidthSite,
        SonarNetworkDeviceName,

        /// <summary>
        /// LocationDestination resolves to 126.
        /// </summary>
        LocationDestination,

        /// <summary>
        /// ContentDataHashCode 127, BgpPrefixQuery 128, BgpCommunities 129 and ScheduleWindow 130
        /// run in sequence.
        /// </summary>
        ContentDataHashCode,
        BgpPrefixQuery,
        BgpCommunities,
        ScheduleWindow,

        /// <summary>
        /// ActualRuntime is 131 and NodeAddress is 132; NodeAddress does not share Address's value
        /// of 19.
        /// </summary>
        ActualRuntime,
        NodeAddress,

        /// <summary>
        /// AlertTriggerTransactionStepIndex is 133 and the regex check value is 134;
        /// TargetedNodeGroup, ObjectType and AlertGroupItem take 135 to 137.
        /// </summary>
        AlertTriggerTransactionStepIndex,
        AlertTriggerContentMatchRegexNumericCheckValue,
        TargetedNodeGroup,
        ObjectType,
        AlertGroupItem,

        /// <summary>
        /// AlertProcessingTimestampInitial resolves to 138.
        /// </summary>
        AlertProcessingTimestampInitial, //Retain the initial correlated value

        /// <summary>
        /// AlertNotificationLevelInitial is 139, a key of its own and not an alias of
        /// AlertNotificationLevel 100.
        /// </summary>
        AlertNotificationLevelInitial,
        /// <summary>
        /// AlertNodeThresholdType is 140; the threshold and trigger keys then run from
        /// AlertThreshold 141 to AlertReportDate 149 with no gaps.
        /// </summary>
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
        /// AlertDataType is 150, followed by AlertDerivativeType 151, AlertStepType 152,
        /// AlertStepTypeValue 153, AlertThresholdUniqueUsers 154 and AlertTriggerType 155.
        /// </summary>
        AlertDataType,
        AlertDerivativeType,
        AlertStepType,
        AlertStepTypeValue,
        AlertThresholdUniqueUsers,
        AlertTriggerType,
        /// <summary>
        /// DomainNameServerId is 156; DnsNameServerId at 354 is a different key.
        /// </summary>
        DomainNameServerId,

        /// <summary>
        /// GlimpseSiteType resolves to 157.
        /// </summary>
        GlimpseSiteType, // Glimpse Site Type For Sonar Network Device Inclusion

        /// <summary>
        /// NetworkBssid is 158 and NetworkSsid is 159.
        /// </summary>
        NetworkBssid,
        NetworkSsid,

        /// <summary>
        /// ProcessName is 160, separate from GffProcessName 388 and SystemProcess 589.
        /// </summary>
        ProcessName,

        /// <summary>
        /// WifiChannel 161 and WifiFrequencyBand 162 precede the WebPageTest keys at 163 to 167,
        /// which end at WebPageTestWaterfallId; WaterfallId at 647 is another key.
        /// </summary>
        WifiChannel,
        WifiFrequencyBand,
        WebPageTestDeviceType,
        WebPageTestDevicePlatformType,
        WebPageTestRun,
        WebPageTestRunType,
        WebPageTestWaterfallId,

        /// <summary>
        /// SonarContract is 168; WebPageTestConnectionType 169 and WebPageTestBrowserType 170
        /// continue the WebPageTest keys after it.
        /// </summary>
        SonarContract,

        WebPageTestConnectionType,
        WebPageTestBrowserType,

        /// <summary>
        /// Device Label is a single value, specific to sonar ISP/Device detail
        /// </summary>
        DeviceLabel,
        /// <summary>
        /// AddressOfTest is 172, after DeviceLabel 171. The Bgp attribute keys from BgpRpkiStatus
        /// 173 to BgpOrigin 179 follow, then ContentType 180.
        /// </summary>
        AddressOfTest,
        /// <summary>
        /// BgpRpkiStatus 173 and the explicit RpkiStatus 536 are distinct values.
        /// </summary>
        BgpRpkiStatus,
        BgpIsPrefixPrimary,
        BgpAggregator,
        BgpAtomicAggregate,
        BgpLastModifiedTimestamp,
        BgpNextHopAddress,
        BgpOrigin,
        /// <summary>
        /// ContentType is 180; ContentTypeSimple at 321 is separate.
        /// </summary>
        ContentType,

        /// <summary>
        /// RequestType is 181, RequestHost 182 and RequestUrl 183.
        /// </summary>
        RequestType,
        RequestHost,
        RequestUrl,

        /// <summary>
        /// IsMssOversized 184, PathMtuIndex 185 and IsMtuReliable 186 are the values reused by the
        /// explicit block's IS_MSS_OVERSIZED, PATH_MTU_INDEX and IS_MTU_RELIABLE. Those aliases
        /// move with these members if this run is renumbered.
        /// </summary>
        IsMssOversized,
        PathMtuIndex,
        IsMtuReliable,

        /// <summary>
        /// SslCertificateIssuer is 187 and IsMssUndersized is 188, which IS_MSS_UNDERSIZED also
        /// names.
        /// </summary>
        SslCertificateIssuer,
        IsMssUndersized,

        /// <summary>
        /// IsLastRecord 189 through DnsRecordAddress 192 run in sequence; IsLastRecordReachable 225
        /// and IsLastRecordTraceRoute 452 are separate keys.
        /// </summary>
        IsLastRecord,
        TransactionCommandFailure,
        DnsRecordAsn,
        DnsRecordAddress,

        /// <summary>
        /// InternetServicesUsed is 193, Mpls 194, and the Slo keys take 195 to 197; MplsLabel 484
        /// is separate.
        /// </summary>
        InternetServicesUsed,
        Mpls,
        SloObjective,
        SloReport,
        SloGoal,

        /// <summary>
        /// SyntheticWaterfallFlags is 198, InternetServiceRegion 199 and InternetServiceType 200.
        /// </summary>
        SyntheticWaterfallFlags,
        InternetServiceRegion,
        InternetServiceType,

        /// <summary>
        /// ErrorTypeToInternetServicesMap 201 through OutageScoreStartTime 206 continue without
        /// gaps.
        /// </summary>
        ErrorTypeToInternetServicesMap,
        InternetServiceTypeAndRegionPair,
        AlertThresholdCritical,
        AlertRelatedOutageData,
        ContinuousFrequency,
        OutageScoreStartTime,

        /// <summary>
        /// StackMapLayer 207 and StackMapMappedService 208 come just before TransportLayerEcn 209,
        /// the value the explicit alias TransportLayerECN reuses.
        /// </summary>
        StackMapLayer,
        StackMapMappedService,

        /// <summary>
        /// Transport layer explicit congestion notification.
        /// </summary>
        TransportLayerEcn,

        /// <summary>
        /// The outage ISP keys come in triples of base, Destination and Predecessor for Address,
        /// Asn, City, Country and Region, taking 210 to 224. For example, OutageIspCity is 216,
        /// OutageIspCityDestination 217 and OutageIspCityPredecessor 218.
        /// </summary>
        OutageIspAddress,
        OutageIspAddressDestination,
        OutageIspAddressPredecessor,
        /// <summary>
        /// OutageIspAsn is 213; OutageIspAsnElsePredecessor 230 and OutageIspAsnStartTime 241 come
        /// later and sit outside the triple.
        /// </summary>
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
        /// IsLastRecordReachable is 225, HasDestinationPing 226 and OutageScoreVendorIncidentId
        /// 227.
        /// </summary>
        IsLastRecordReachable,
        HasDestinationPing,
        OutageScoreVendorIncidentId,

        /// <summary>
        /// CustomInternetServices 228 through IsSyntheticLocationPublic 233 run in sequence.
        /// </summary>
        CustomInternetServices,
        RootInternetServices,
        OutageIspAsnElsePredecessor,
        /// <summary>
        /// AddressFirstNonPrivateNetworkPrioritized is 231;
        /// HopHostAddressFirstNonPrivateNetworkPrioritized at 421 is separate.
        /// </summary>
        AddressFirstNonPrivateNetworkPrioritized,
        IsWebPageTestMedianRun,
        IsSyntheticLocationPublic,

        /// <summary>
        /// AsJson is 234, followed by the tracing keys TracingServiceName 235, TracingSystemId 236
        /// and TracingType 237.
        /// </summary>
        AsJson,
        TracingServiceName,
        TracingSystemId,
        TracingType,

        /// <summary>
        /// InteractionToNextPaintDebugInfo is 238.
        /// </summary>
        InteractionToNextPaintDebugInfo,

        /// <summary>
        /// AlertFilters is 239.
        /// </summary>
        AlertFilters,

        /// <summary>
        /// IsSLAPurged is 240 and OutageIspAsnStartTime 241, then the keys AppVersion 242 through
        /// MobileNetworkStatus 245. ApplicationVersion 296 and MobileNetwork 479 are separate.
        /// </summary>
        IsSLAPurged,
        OutageIspAsnStartTime,
        AppVersion,
        ScreenName,
        MobileNetworkType,
        MobileNetworkStatus,

        /// <summary>
        /// SourceSite is 246.
        /// </summary>
        SourceSite,

        /// <summary>
        /// BgpPeerStatus is 247 and BgpPeerLastChange 248.
        /// </summary>
        BgpPeerStatus,
        BgpPeerLastChange,

        /// <summary>
        /// ScreenViewId is 249, followed by HttpVersion 250.
        /// </summary>
        ScreenViewId,

        /// <summary>
        /// Http request protocol
        /// </summary>
        HttpVersion,

        /// <summary>
        /// HasSessionReplay is 251; HasReplay at 416 is separate.
        /// </summary>
        HasSessionReplay,

        /// <summary>
        /// UserSession is 252; KeyUserSession at 459 is separate.
        /// </summary>
        UserSession,

        /// <summary>
        /// AlertTriggerConsecutiveRuns is 253.
        /// </summary>
        AlertTriggerConsecutiveRuns,

        /// <summary>
        /// AlertGroupItemBitFlags is 254, distinct from AlertGroupItem 137.
        /// </summary>
        AlertGroupItemBitFlags,

        /// <summary>
        /// AlertThresholdNodeToNodeCorrelation is 255. Dscp 256 and Ecn 257, just after it, are the
        /// first values past the byte range, which the ushort backing allows.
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
        /// This formula key is 258, distinct from Formula 82.
        /// </summary>
        ClickHouseFormula,

        /// <summary>
        /// HttpRequestMethod is 259.
        /// </summary>
        HttpRequestMethod,

        /// <summary>
        /// AlertAnalyticsMetricTypeId is 260.
        /// </summary>
        AlertAnalyticsMetricTypeId,

        /// <summary>
        /// UserNetworkScore is 261; NetworkScore at 489 is separate.
        /// </summary>
        UserNetworkScore,

        /// <summary>
        /// WebPageTestDevice is 262, apart from WebPageTestDeviceType 163.
        /// </summary>
        WebPageTestDevice,
        /// <summary>
        /// ErrorDescription is 263, HopsRequestLevel 264, HopCity 265 and HopCountry 266.
        /// </summary>
        ErrorDescription,
        HopsRequestLevel,
        HopCity,
        HopCountry,
        /// <summary>
        /// DateAndGrouping is 267, not an alias of Date 17.
        /// </summary>
        DateAndGrouping,
        /// <summary>
        /// ASNExternal is 268, separate from ASN 15 and ASN_VALUE 271.
        /// </summary>
        ASNExternal,
        /// <summary>
        /// HostName is 269; Host 428 and HostCollection 4 are separate keys.
        /// </summary>
        HostName,
        /// <summary>
        /// IPv6 resolves to 270, the last implicit value. The explicit block that follows starts at
        /// 271, so a new implicit member placed after IPv6 would take 271 and silently become an
        /// alias of ASN_VALUE.
        /// </summary>
        IPv6,
        // members the BackEndDataObjects code (022/084) uses
        ASN_VALUE = 271,
        /// <summary>
        /// From ASN_VALUE at 271 onward, each member carries an explicit value that rises by one
        /// per new name, up to 655, so this block does not depend on position. A line naming
        /// another member, such as Asn = ASN, adds no value and leaves the count unchanged.
        /// </summary>
        Action_BrowserRequestName = 272,
        Action_ContentZone = 273,
        Action_ContentZoneName = 274,
        Action_Date = 275,
        Action_Hour_In_Loc = 276,
        Action_Hour_UTC = 277,
        Action_IpAddress = 278,
        Action_IpAddressString = 279,
        Action_Minute_In_Loc = 280,
        Action_Name = 281,
        Action_ProxyFlags = 282,
        Action_UserAgent = 283,
        ActiveSynthTestElements = 284,
        AddressNormalized = 285,
        Agent = 286,
        AgentIP = 287,
        AgentType = 288,
        /// <summary>
        /// AjaxRequestUrl is 289, separate from AjaxUrl 69.
        /// </summary>
        AjaxRequestUrl = 289,
        AlertCondition = 290,
        AlertDimension = 291,
        AlertSeverity = 292,
        AlertState = 293,
        ApplicationMachineName = 294,
        ApplicationName = 295,
        ApplicationVersion = 296,
        Asn = ASN,
        /// <summary>
        /// AsnNumberNormalized is 297, one past ApplicationVersion 296, because Asn above reuses
        /// ASN's 15 instead of taking a number. Enum.ToString on 15 may return either name, and
        /// parsing "Asn" or "ASN" both yield 15.
        /// </summary>
        AsnNumberNormalized = 297,
        AttemptUrlHashId = 298,
        Attribute6 = 299,
        AttributeValue = 300,
        BrowserType = 301,
        /// <summary>
        /// CITY_ID 302 and CityId 310 are different values, as are COUNTRY_ID 304 and CountryId
        /// 331, so the spelling chosen decides the key.
        /// </summary>
        CITY_ID = 302,
        CONTINENT_NAME = 303,
        COUNTRY_ID = 304,
        CategoryType = 305,
        CategoryVsCategoryType = 306,
        CdnCategory = 307,
        CdnDomain = 308,
        CertificateContentDataHash = 309,
        CityId = 310,
        ClientGroupId = 311,
        ClientUserId = 312,
        ColoHostName = 313,
        Company = 314,
        ConnectToCity = 315,
        ConnectToContinent = 316,
        ConnectToCountry = 317,
        ConnectToState = 318,
        ConnectionSpeed = 319,
        /// <summary>
        /// ConnectionType 320 differs from NetworkType 84, and ConnectionSpeed 319 differs from
        /// NetworkSpeed 14.
        /// </summary>
        ConnectionType = 320,
        ContentTypeSimple = 321,
        ContinentContinentISO2 = 322,
        ContinentContinentISO2Geonameid = 323,
        ContinentContinentISO2Hash = 324,
        ContinentCountryGeonameId = 325,
        ContinentCountryGeonameIdCityGeonameId = 326,
        ContinentCountryGeonameIdCityGeonameIdCityName = 327,
        ContinentGeonameId = 328,
        ContinentId = 329,
        CountryHash = 330,
        CountryId = 331,
        CountrySubdivision = 332,
        CrUX_DeviceClass = 333,
        CrUX_OverallGrade = 334,
        CustomData = 335,
        CustomDataElement = 336,
        CustomDataElementsAll = 337,
        CustomDataFlatDictionary = 338,
        CustomProperty = 339,
        DataPointSourceType = 340,
        DestinationAsn = 341,
        DeviceCategory = 342,
        DeviceFriendlyName = 343,
        DeviceType = 344,
        DeviceTypeName = 345,
        DimensionDetailsTransaction = 346,
        DimensionDetailsTransactionCommandFailure = 347,
        DimensionDetailsTransactionStep = 348,
        DimensionDetailsTransactionStepMax = 349,
        DimensionGeneralUserFilter = 350,
        DimensionGeneralUserSplit = 351,
        DisplayType = 352,
        DnsDomainHash = 353,
        DnsNameServerId = 354,
        DomainHost = 355,
        DomainUrl = 356,
        DomainUrlNoQuery = 357,
        DownInternetServiceDomain = 358,
        /// <summary>
        /// DscpValue 359 and EcnValue 360 are not aliases of Dscp 256 and Ecn 257.
        /// </summary>
        DscpValue = 359,
        EcnValue = 360,
        ErrorClassId = 361,
        ErrorClassName = 362,
        ErrorCount = 363,
        ErrorExists = 364,
        ErrorMessage = 365,
        ErrorMessageHashId = 366,
        ErrorMessageHashName = 367,
        ErrorUrl = 368,
        EventCustomKeyHash = 369,
        EventDefinitionId = 370,
        EventDescriptionHashId = 371,
        EventDescriptionHashValue = 372,
        EventErrorCode = 373,
        EventMessage = 374,
        EventSyntheticTags = 375,
        EventTracerouteErrorCode = 376,
        EventTypeId = 377,
        FailureType = 378,
        FlexApplicationName = 379,
        FlexApplicationVersion = 380,
        FlexMachineName = 381,
        FullTransaction = 382,
        GeoCountry = 383,
        GeoRegion = 384,
        GeographyCity = 385,
        GeographyLatitudeLongitudeAll = 386,
        GeographyLatitudeLongitudeBandwidth = 387,
        GffProcessName = 388,
        GlimpseEndpointAddress = 389,
        GlimpseEndpointConnectionType = 390,
        GlimpseEndpointDomain = 391,
        GlimpseEndpointIsWeb = 392,
        GlimpseEndpointProtocolType = 393,
        GlimpseEventDurationProcessTimeFirstByte = 394,
        GlimpseEventHasWaterfall = 395,
        GlimpseEventIPAddress = 396,
        GlimpseEventId = 397,
        GlimpseEventInternalTags = 398,
        GlimpseEventPageUserId = 399,
        GlimpseEventTimeLocal = 400,
        GlimpseEventTimeToFirstByte = 401,
        GlimpseEventTransactionId = 402,
        GlimpseInstantaneousId = 403,
        GlimpseMobileDeviceToken = 404,
        GlimpseMobileInsight = 405,
        GlimpseMobilePageGroupName = 406,
        GlimpseMobileRequestInsightTracepoints = 407,
        GlimpseMobileRum = 408,
        GlimpseMobileScreenName = 409,
        GlimpseSettingsId = 410,
        /// <summary>
        /// HOP_ASN_VALUE is 411, apart from ASN_VALUE 271.
        /// </summary>
        HOP_ASN_VALUE = 411,
        HOP_IP_ADDRESS = 412,
        HOP_IP_ADDRESSES = 413,
        HOP_IP_ADDRESS_NON_PRIVATE = 414,
        HasError = 415,
        HasReplay = 416,
        HeatIcon = 417,
        HeatOperation = 418,
        HeatSlot = 419,
        HopHostAddress = 420,
        HopHostAddressFirstNonPrivateNetworkPrioritized = 421,
        HopHostAsn = 422,
        HopHostHopName = 423,
        HopHostIsLastRecord = 424,
        HopHostMatchedPrefix = 425,
        HopMonitorName = 426,
        HopNetworkType = 427,
        /// <summary>
        /// Host is 428, while HostCollection 4 is the member whose Display label uses
        /// LocalizedStrings.Host, so a label lookup on Host finds no attribute.
        /// </summary>
        Host = 428,
        HostIPAddress = 429,
        HostNormalized = 430,
        HostingProvider = 431,
        HttpCustomKeyHash = 432,
        HttpDownloadUrlHashId = 433,
        HttpMeasurementsRecordDetailHeaderExtendedKeyValue = 434,
        HttpStatus = 435,
        HttpStatusCode = 436,
        HttpStatusGroup = 437,
        /// <summary>
        /// IPAddress 438, IPAddressRaw 440 and Ip 448 are three separate keys; none is aliased to
        /// Address 19, the member that carries the IP label.
        /// </summary>
        IPAddress = 438,
        IPAddressClass = 439,
        IPAddressRaw = 440,
        IS_MSS_OVERSIZED = IsMssOversized,
        IS_MSS_UNDERSIZED = IsMssUndersized,
        IS_MTU_RELIABLE = IsMtuReliable,
        /// <summary>
        /// ImageElementName is 441, one past IPAddressRaw 440, because IS_MSS_OVERSIZED,
        /// IS_MSS_UNDERSIZED and IS_MTU_RELIABLE above reuse 184, 188 and 186.
        /// </summary>
        ImageElementName = 441,
        InboundTimeForEachHopTraceRoute = 442,
        InsightTracepoint = 443,
        InternalTransactionId = 444,
        InternalUserId = 445,
        InternetServiceId = 446,
        InternetServiceProvider = 447,
        Ip = 448,
        IpWhoisAB = 449,
        IsEntityKey = 450,
        IsErrorResult = 451,
        IsLastRecordTraceRoute = 452,
        IsLastResult = 453,
        IsMedianRun = 454,
        IsResource = 455,
        Isp = ISP,
        /// <summary>
        /// JavascriptProviderVersion is 456, directly after IsResource 455, because Isp above
        /// reuses ISP's value of 3.
        /// </summary>
        JavascriptProviderVersion = 456,
        JsonData = 457,
        JsonPath = 458,
        KeyUserSession = 459,
        LABS_NODE_ID = 460,
        LOOP_HOP_IP_CITY_NAME = 461,
        LOOP_HOP_IP_COUNTRY_NAME = 462,
        Language = 463,
        LastMile_Billing_Provider = 464,
        LocalTimezone = 465,
        LocationGroups = 466,
        LocationId = 467,
        LocationIspCity = 468,
        LogGroup = 469,
        LoggerVersion = 470,
        LookupMethod = 471,
        MATCHED_PREFIX = 472,
        MachineName = 473,
        MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValue = 474,
        MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValues = 475,
        Metro = 476,
        MobileBrandType = 477,
        MobileDeviceType = 478,
        MobileNetwork = 479,
        MobileProvider = 480,
        /// <summary>
        /// MonitorID 481 and MonitorId 482 differ only in letter case but hold different values, so
        /// a case-insensitive name match cannot tell which is meant; MonitorType 44 is a third,
        /// separate key.
        /// </summary>
        MonitorID = 481,
        MonitorId = 482,
        MonitorTopUrlHashId = 483,
        MplsLabel = 484,
        NETWORK_DEVICE_ID = 485,
        NODE_TYPE_ID = 486,
        Network = 487,
        NetworkHealthIndex = 488,
        NetworkScore = 489,
        NewRelicTracingAppId = 490,
        NewRelicTracingStatusCode = 491,
        NewRelicTracingTransactionType = 492,
        NodeId = 493,
        OSFamily = 494,
        OSName = 495,
        OSType = 496,
        Object = 497,
        ObjectName = 498,
        OperatingSystem = 499,
        OperatingSystemFamily = 500,
        OperatingSystemVersion = 501,
        OrgIsp = 502,
        OtherFilter = 503,
        OutboundTimeForEachHopTraceRoute = 504,
        PATH_MTU_INDEX = PathMtuIndex,
        /// <summary>
        /// PageGroupIndex is 505, one past OutboundTimeForEachHopTraceRoute 504, because
        /// PATH_MTU_INDEX above reuses PathMtuIndex's 185.
        /// </summary>
        PageGroupIndex = 505,
        PageHash = 506,
        PageName = 507,
        ParamVersion = 508,
        ParentCity = 509,
        ParentContinent = 510,
        ParentCountry = 511,
        ParentState = 512,
        ParentVersionTestID = 513,
        PeerName = 514,
        PeeringPoint = 515,
        PingBottleneckMtuBounded = 516,
        PingBottleneckMtuIndex = 517,
        PingMask = 518,
        PingTestBufferSizeB = 519,
        PingTestNumberOfProbesPerTarget = 520,
        PingTestPacketDeliveryApdex = 521,
        PingTestSchedulingIntervalMs = 522,
        PostUrl = 523,
        ProviderTypeId = 524,
        RadioAccessTechnology = 525,
        RedirectUrl = 526,
        Referrer = 527,
        ReferrerDomain = 528,
        ReferrerType = 529,
        RegionCdnPop = 530,
        RegionId = 531,
        RegionOrjCtyr = 532,
        ResourcesDimension = 533,
        ResponseHostAddress = 534,
        RootDomainWithInternetServicesUsed = 535,
        RpkiStatus = 536,
        RumTest = 537,
        RunNumber = 538,
        RunType = 539,
        STATE_ID = 540,
        Screen = 541,
        /// <summary>
        /// ScreenDimension 542 and ScreenResolution 544 are not aliases of ScreenDimensions 32,
        /// even though that member's Display label is LocalizedStrings.ScreenResolution.
        /// </summary>
        ScreenDimension = 542,
        ScreenOrientation = 543,
        ScreenResolution = 544,
        ServicesInError = 545,
        ServicesNormalized = 546,
        SessionStatus = 547,
        Site = 548,
        SonarIdTag = 549,
        SonarIdTagUltimateParent = 550,
        SonarLocationDevice = 551,
        SonarLocationDeviceType = 552,
        SonarLocationId = 553,
        SourceAsn = 554,
        SourceIpAddr = 555,
        SourceIpCityId = 556,
        SourceIpCityName = 557,
        SourceIpHistoryHashId = 558,
        SourceIpHistoryHashValue = 559,
        SourceIpLatitude = 560,
        SourceIpLatitudeId = 561,
        SourceIpLongitude = 562,
        SourceIpLongitudeId = 563,
        SourceIpPostalCodeId = 564,
        SourceIpPostalCodeValue = 565,
        Ssl = 566,
        SslHost = 567,
        SslIssuer = 568,
        StackMapServiceId = 569,
        StackMapServicesNormalized = 570,
        State = 571,
        StepHash = 572,
        StepIndex = 573,
        StepIndexOrPageName = 574,
        /// <summary>
        /// StepName is 575, separate from TransactionStepName 22, whose Display label is
        /// LocalizedStrings.StepName.
        /// </summary>
        StepName = 575,
        StepNameWithIndex = 576,
        StepNumber = 577,
        SyntheticMonitorDestinationIP = 578,
        SyntheticMonitorPingReplyAddressFullDetail = 579,
        SyntheticMonitorPingReplySourceAddress = 580,
        SyntheticMonitorPingReplyStatus = 581,
        SyntheticMonitorResponderASN = 582,
        SyntheticMonitorResponderIP = 583,
        SyntheticMonitorResponderIpCityKeyAndContinentKey = 584,
        SyntheticMonitorResponderIpCountryKeyAndContinentKey = 585,
        SyntheticMonitorResponderIpInternetServiceKeyAndContinentKey = 586,
        SyntheticMqttNodeTransactionCommandFailure = 587,
        SyntheticNodeHostCollection = 588,
        SystemProcess = 589,
        SystemSection = 590,
        TRANSPORT_LAYER_ECN_ID = 591,
        TestName = 592,
        TestUrl = 593,
        Test_BrowserRequestID = 594,
        Test_BrowserRequestOrder = 595,
        Test_CloudName = 596,
        Test_ConnectCount = 597,
        Test_ContentZoneName = 598,
        Test_DateTime = 599,
        Test_DomainCategory = 600,
        Test_EndDateTime = 601,
        Test_HourInLocal = 602,
        Test_HourUTC = 603,
        Test_ISP = 604,
        Test_ISPName = 605,
        Test_ISPType = 606,
        Test_KeepAlive = 607,
        Test_LocationGroupName = 608,
        Test_MachineName = 609,
        Test_MachineType = 610,
        Test_MinuteInLocal = 611,
        Test_ProxyFlags = 612,
        Test_ResponseCode = 613,
        Test_Status = 614,
        Test_TestTypeName = 615,
        Test_UserAgent = 616,
        TimeWindow = 617,
        Timestamp = 618,
        TimestampActualAtRuntimeMinute = 619,
        TimestampUtc = 620,
        TraceRouteHopRouterHash = 621,
        TraceRoutePath_IP = 622,
        TracepointAll = 623,
        TracepointCustom = 624,
        TracepointSpecific = 625,
        TraceroutePagePath = 626,
        TraceroutePagePathSubdomain = 627,
        TransactionFailureObjectUrl = 628,
        TransactionMetricAvailableErrorKeys = 629,
        TransactionMetricAvailableProtocolKeys = 630,
        TransactionMetricAvailableTimingKeys = 631,
        /// <summary>
        /// TransactionStepIndex is 632, distinct from StepIndex 573 and from
        /// AlertTriggerTransactionStepIndex 133.
        /// </summary>
        TransactionStepIndex = 632,
        TransactionStepName1 = 633,
        TransactionStepNumber = 634,
        TransactionStepPageEventNameId = 635,
        TransactionUserAgentHashId = 636,
        TransportLayerECN = TransportLayerEcn,
        /// <summary>
        /// UIPageGroup is 637, right after TransactionUserAgentHashId 636, because
        /// TransportLayerECN above reuses TransportLayerEcn's 209 and differs from it only in case.
        /// </summary>
        UIPageGroup = 637,
        UIPageName = 638,
        URLLabel = 639,
        UrlBucket = 640,
        UserAgentFamily = 641,
        UserAgentHashSDBM = 642,
        UserAgentName = 643,
        UserId = 644,
        VariationIndex = 645,
        ViewName = 646,
        WaterfallId = 647,
        WebClientExternalScriptErrorLineNumber = 648,
        WebClientExternalScriptErrorMessage = 649,
        WebClientExternalScriptErrorUrl = 650,
        WebZone = 651,
        WifiMacAddress = 652,
        WifiSsid = 653,
        ZoneId = 654,
        /// <summary>
        /// This is the highest value in the type, at 655. A new explicit member needs an unused
        /// number, because the compiler accepts a repeated value without error and makes the new
        /// name an alias.
        /// </summary>
        _Static_Device_TestIP_City = 655
    }
}
