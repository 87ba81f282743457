/*
 * Enumerates the non-date report keys and gives most of them a DisplayAttribute whose Name is a
 * resource key on LocalizedStrings, so DisplayAttribute.GetName() returns the localized text for
 * that key rather than the key itself. No member sets an explicit value, so each takes the
 * previous value plus one, starting from None at 0.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportNonDateKey {
        /// <summary>
        /// None is 0, the default of an unset field, so a key that is never assigned reads as None.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        None,
        /// <summary>
        /// Location is labeled with the Node resource. Shown labels often differ from member names,
        /// as with Organization (Company) and ScreenDimensions (ScreenResolution), so search by
        /// resource key as well as by member name.
        /// </summary>
        [Display(Name = "Node", ResourceType = typeof(LocalizedStrings))]
        Location,
        [Display(Name = "City", ResourceType = typeof(LocalizedStrings))]
        City,
        [Display(Name = "ISP", ResourceType = typeof(LocalizedStrings))]
        ISP,
        [Display(Name = "Host", ResourceType = typeof(LocalizedStrings))]
        HostCollection,
        [Display(Name = "Zone", ResourceType = typeof(LocalizedStrings))]
        ContentZone,
        [Display(Name = "Step", ResourceType = typeof(LocalizedStrings))]
        TransactionStep,
        [Display(Name = "Country", ResourceType = typeof(LocalizedStrings))]
        Country,
        [Display(Name = "Region", ResourceType = typeof(LocalizedStrings))]
        Region,
        /// <summary>
        /// CityExternal reuses the City resource, as ISPExternal, ContinentExternal,
        /// CountryExternal and RegionExternal reuse theirs. Paired members therefore display the
        /// same text, and a label alone cannot tell them apart.
        /// </summary>
        [Display(Name = "City", ResourceType = typeof(LocalizedStrings))]
        CityExternal,
        /// <summary>
        /// PostalCode (10), AreaCode (11) and DMACode (12) have no Display attribute, so a
        /// DisplayAttribute lookup on them finds none.
        /// </summary>
        PostalCode,
        AreaCode,
        DMACode,
        [Display(Name = "ISP", ResourceType = typeof(LocalizedStrings))]
        ISPExternal,
        [Display(Name = "Bandwidth", ResourceType = typeof(LocalizedStrings))]
        NetworkSpeed,
        [Display(Name = "Asn", ResourceType = typeof(LocalizedStrings))]
        ASN,
        [Display(Name = "Test", ResourceType = typeof(LocalizedStrings))]
        Test,
        /// <summary>
        /// Date is 17 and is labeled with the Time resource.
        /// </summary>
        [Display(Name = "Time", ResourceType = typeof(LocalizedStrings))]
        Date,
        [Display(Name = "ErrorCode", ResourceType = typeof(LocalizedStrings))]
        ErrorCode,
        [Display(Name = "IP", ResourceType = typeof(LocalizedStrings))]
        Address,
        [Display(Name = "Tracepoint", ResourceType = typeof(LocalizedStrings))]
        Tracepoint,
        [Display(Name = "Continent", ResourceType = typeof(LocalizedStrings))]
        Continent,
        [Display(Name = "StepName", ResourceType = typeof(LocalizedStrings))]
        TransactionStepName,
        /// <summary>
        /// Product (23) and ProductId (67) both use the Product resource.
        /// </summary>
        [Display(Name = "Product", ResourceType = typeof(LocalizedStrings))]
        Product,
        /// <summary>
        /// NodeGroup (24) has no Display attribute; neither does UserAgent (38).
        /// </summary>
        NodeGroup,
        [Display(Name = "Browser", ResourceType = typeof(LocalizedStrings))]
        Browser,
        [Display(Name = "BrowserVersion", ResourceType = typeof(LocalizedStrings))]
        BrowserVersion,
        [Display(Name = "OS", ResourceType = typeof(LocalizedStrings))]
        OS,
        [Display(Name = "OSVersion", ResourceType = typeof(LocalizedStrings))]
        OSVersion,
        [Display(Name = "MobileDevice", ResourceType = typeof(LocalizedStrings))]
        MobileDevice,
        [Display(Name = "MobileDeviceVersion", ResourceType = typeof(LocalizedStrings))]
        MobileDeviceVersion,
        [Display(Name = "MobileBrand", ResourceType = typeof(LocalizedStrings))]
        MobileBrand,
        [Display(Name = "ScreenResolution", ResourceType = typeof(LocalizedStrings))]
        ScreenDimensions,
        [Display(Name = "PageGroup", ResourceType = typeof(LocalizedStrings))]
        PageGroup,
        [Display(Name = "Variation", ResourceType = typeof(LocalizedStrings))]
        Variation,
        [Display(Name = "Page", ResourceType = typeof(LocalizedStrings))]
        PageUrl,
        [Display(Name = "Domain", ResourceType = typeof(LocalizedStrings))]
        Domain,
        [Display(Name = "Company", ResourceType = typeof(LocalizedStrings))]
        Organization,
        UserAgent,
        [Display(Name = "Continent", ResourceType = typeof(LocalizedStrings))]
        ContinentExternal,
        [Display(Name = "Country", ResourceType = typeof(LocalizedStrings))]
        CountryExternal,
        [Display(Name = "Region", ResourceType = typeof(LocalizedStrings))]
        RegionExternal,
        [Display(Name = "LocationMachineName", ResourceType = typeof(LocalizedStrings))]
        LocationMachineName,
        [Display(Name = "ErrorType", ResourceType = typeof(LocalizedStrings))]
        ErrorType,
        [Display(Name = "Monitor", ResourceType = typeof(LocalizedStrings))]
        MonitorType,
        /// <summary>
        /// IsChildRequest (45) is shown through the ErrorLevel resource, DateRangeIndex through
        /// ComparativeTime and HistogramIntervalMax through Percentile.
        /// </summary>
        [Display(Name = "ErrorLevel", ResourceType = typeof(LocalizedStrings))]
        IsChildRequest,
        [Display(Name = "ComparativeTime", ResourceType = typeof(LocalizedStrings))]
        DateRangeIndex,
        [Display(Name = "Percentile", ResourceType = typeof(LocalizedStrings))]
        HistogramIntervalMax,
        /// <summary>
        /// ResponseCode (48) through IsAdditionalMonitorType (54) carry no Display attribute.
        /// </summary>
        ResponseCode,
        MimeType,
        ApdexLevel,
        ReportType,
        MobileCarrierNetwork,
        MobileRadioAccessTechnology,
        IsAdditionalMonitorType,
        [Display(Name = "DayOfWeek", ResourceType = typeof(LocalizedStrings))]
        DayOfWeek,
        [Display(Name = "HourOfDay", ResourceType = typeof(LocalizedStrings))]
        HourOfDay,
        [Display(Name = "MinuteOfHour", ResourceType = typeof(LocalizedStrings))]
        MinuteOfHour,
        [Display(Name = "Minute5OfHour", ResourceType = typeof(LocalizedStrings))]
        Minute5OfHour,
        [Display(Name = "Facility", ResourceType = typeof(LocalizedStrings))]
        Facility,
        [Display(Name = "DataView", ResourceType = typeof(LocalizedStrings))]
        DataView,
        /// <summary>
        /// LatitudeLongitude (61) through IsVerifyOnError (65) carry no Display attribute.
        /// </summary>
        LatitudeLongitude,
        ScriptMessage,
        ScriptLineNumber,
        ScriptUrl,
        IsVerifyOnError,
        [Display(Name = "Provider", ResourceType = typeof(LocalizedStrings))]
        ProviderId,
        [Display(Name = "Product", ResourceType = typeof(LocalizedStrings))]
        ProductId,
        /// <summary>
        /// ProductType is labeled with the ProviderType resource, the same wording used for
        /// ProviderId just above.
        /// </summary>
        [Display(Name = "ProviderType", ResourceType = typeof(LocalizedStrings))]
        ProductType,
        [Display(Name = "AjaxUrl", ResourceType = typeof(LocalizedStrings))]
        AjaxUrl,
        [Display(Name = "Folder", ResourceType = typeof(LocalizedStrings))]
        Folder,
        /// <summary>
        /// FinalAddress (71) through the last member carry no Display attribute, so every key from
        /// here on has no localized label.
        /// </summary>
        FinalAddress,
        GlimpseKey,
        HasWaterfall,
        GlimpseEvent,
        GlimpseEventTimestamp,
        GlimpseEventMessage,
        ViewUrl,
        MonitorVersion,
        SubjectAlternativeName,
        MacAddress,
        Ssid,
        Formula,
        ReturnCode,
        NetworkType,
        GlimpseEventSyntheticTags,
        TraceRouteHopNetworkType,
        Url,
        SonarLocation,
        User,
        TransactionId,
        SonarNetworkDevice,
        GlimpseEventDurationStatus,
        TraceRoutePath,
        Label,
        IsDebugOnError,
        AlertType,
        AlertSubType,
        AlertMetricType,
        AlertDimensionType,
        AlertNotificationLevel,
        /// <summary>
        /// IsAlertItemCritical is last, at 101. Appending after it keeps every existing value,
        /// while inserting earlier shifts each later member by one.
        /// </summary>
        IsAlertItemCritical
    }
}
