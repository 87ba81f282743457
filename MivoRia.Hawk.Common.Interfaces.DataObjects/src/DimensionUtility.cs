/*
 * Classifies every named value of AvailableLightCustomReportNonDateKey twice: once into a value
 * kind such as integer, text, address or date, and once into single- or multi-valued. The static
 * constructor runs two switch passes over Enum.GetValues and writes each result into a private
 * array slot indexed by the enum's numeric value. The field initializers that size those arrays
 * run before the constructor body, so every slot exists when the loops write to it. Each public
 * lookup then reads one slot directly, and the boolean helpers compare that slot against one or
 * two enum members. IsDimensionBitFlagFilterZeroBased is the exception: it keeps its own case list
 * and never reads the tables. The runtime finishes the static constructor before any member is
 * used, so callers need no setup call.
 */
using System;
using System.Linq;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Static lookup tables that map each report dimension to its value kind and to single- or
    /// multi-valued. Both tables are filled once by the static constructor and are only read
    /// afterwards.
    /// </summary>
    public static class DimensionUtility
    {
        /// <summary>
        /// Shared placeholder text for a missing dimension value.
        /// </summary>
        public const string NA = "NA";
        /// <summary>
        /// Indexed directly by the enum's numeric value, so it needs the highest value plus one
        /// slot. For example, a highest value of 250 gives 251 entries. Cast&lt;ushort&gt;() only
        /// works if the enum's underlying type is ushort. With any other underlying type, the cast
        /// throws while the type is initialising and every member of this class becomes unusable.
        /// </summary>
        private static readonly AvailableDimensionDataType[] DimensionDataTypes =
            new AvailableDimensionDataType[Enum.GetValues(typeof (AvailableLightCustomReportNonDateKey)).Cast<ushort>().Max() + 1];
        
        /// <summary>
        /// Same size and indexing as DimensionDataTypes. Numbers skipped by the enum leave
        /// zero-valued slots that no loop below writes.
        /// </summary>
        private static readonly AvailableDimensionKeyType[] DimensionKeyTypes =
           new AvailableDimensionKeyType[Enum.GetValues(typeof(AvailableLightCustomReportNonDateKey)).Cast<ushort>().Max() + 1];

        /// <summary>
        /// Runs once before first use. An exception here surfaces as TypeInitializationException on
        /// every later call to this class.
        /// </summary>
        static DimensionUtility()
        {
            // Enum.GetValues yields every named value, so every defined dimension gets a slot
            // written, even ones missing from the switch.
            foreach (AvailableLightCustomReportNonDateKey dimensionType in Enum.GetValues(typeof (AvailableLightCustomReportNonDateKey)))
            {
                // The starting value is 0, which is not a member of AvailableDimensionDataType
                // because the members start at 1. Any dimension not listed in a case below keeps
                // 0, so it matches no data type and IsDimensionTypeNumeric returns false for it.
                // New enum members must be added to one of these groups.
                AvailableDimensionDataType dimensionDataType = default(AvailableDimensionDataType);
                // This switch has no default branch, so a value that matches no case leaves
                // dimensionDataType unchanged. C# rejects two case labels with the same constant
                // value. Listing a dimension in a second group, or listing two names that share
                // one number, is therefore a compile error rather than a silent override of the
                // first group.
                switch (dimensionType)
                {
                    // Ten address dimensions are grouped here. BgpNextHopAddress and
                    // DnsRecordAddress are also listed in the second pass, so for them
                    // GetDimensionDataType returns Address and IsDimensionMultiValued returns true
                    // at the same time.
                    case AvailableLightCustomReportNonDateKey.Address:
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                    case AvailableLightCustomReportNonDateKey.NodeAddress:
                    case AvailableLightCustomReportNonDateKey.AddressOfTest:
                    case AvailableLightCustomReportNonDateKey.BgpNextHopAddress:
                    case AvailableLightCustomReportNonDateKey.DnsRecordAddress:
                    case AvailableLightCustomReportNonDateKey.OutageIspAddress:
                    case AvailableLightCustomReportNonDateKey.OutageIspAddressDestination:
                    case AvailableLightCustomReportNonDateKey.OutageIspAddressPredecessor:
                    case AvailableLightCustomReportNonDateKey.AddressFirstNonPrivateNetworkPrioritized:
                        {
                            // The alias Ip has the same number as Address.
                            // IsDimensionDataTypeMatch(dimension, Ip) is therefore true for each
                            // of the ten dimensions above.
                            dimensionDataType = AvailableDimensionDataType.Address;
                            break;
                        }
                    // Both label dimensions are also listed as multi-valued in the second pass. A
                    // Label result from GetDimensionDataType therefore always comes with
                    // MultiValued from GetDimensionKeyType.
                    case AvailableLightCustomReportNonDateKey.Label:
                    case AvailableLightCustomReportNonDateKey.DeviceLabel:
                        {
                            dimensionDataType = AvailableDimensionDataType.Label;
                            break;
                        }
                    // The only key-value dimension. It is also listed as multi-valued in the
                    // second loop.
                    case AvailableLightCustomReportNonDateKey.ErrorTypeToInternetServicesMap:
                        // KeyValue is neither Integer nor Double, so IsDimensionTypeNumeric
                        // returns false for this dimension even though it is multi-valued.
                        dimensionDataType = AvailableDimensionDataType.KeyValue;
                        break;
                    // None is treated as text, not as unassigned, so it never keeps the 0 default.
                    case AvailableLightCustomReportNonDateKey.None:
                    // Membership in this group, not the name, decides the kind. LatitudeLongitude,
                    // ScreenDimensions and AlertTriggerContentMatchRegexNumericCheckValue are all
                    // Text, so IsDimensionTypeNumeric returns false for them.
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                    case AvailableLightCustomReportNonDateKey.PostalCode:
                    case AvailableLightCustomReportNonDateKey.AreaCode:
                    case AvailableLightCustomReportNonDateKey.ErrorCode:
                    case AvailableLightCustomReportNonDateKey.Tracepoint:
                    case AvailableLightCustomReportNonDateKey.TransactionStepName:
                    case AvailableLightCustomReportNonDateKey.BrowserVersion:
                    case AvailableLightCustomReportNonDateKey.OSVersion:
                    case AvailableLightCustomReportNonDateKey.MobileDeviceVersion:
                    case AvailableLightCustomReportNonDateKey.ScreenDimensions:
                    case AvailableLightCustomReportNonDateKey.PageUrl:
                    case AvailableLightCustomReportNonDateKey.UserAgent:
                    case AvailableLightCustomReportNonDateKey.LocationMachineName:
                    case AvailableLightCustomReportNonDateKey.MimeType:
                    case AvailableLightCustomReportNonDateKey.LatitudeLongitude:
                    case AvailableLightCustomReportNonDateKey.ScriptMessage:
                    case AvailableLightCustomReportNonDateKey.ScriptUrl:
                    case AvailableLightCustomReportNonDateKey.AjaxUrl:
                    case AvailableLightCustomReportNonDateKey.GlimpseKey:
                    case AvailableLightCustomReportNonDateKey.GlimpseEventMessage:
                    case AvailableLightCustomReportNonDateKey.ViewUrl:
                    case AvailableLightCustomReportNonDateKey.MonitorVersion:
                    case AvailableLightCustomReportNonDateKey.SubjectAlternativeName:
                    case AvailableLightCustomReportNonDateKey.MacAddress:
                    case AvailableLightCustomReportNonDateKey.Formula:
                    case AvailableLightCustomReportNonDateKey.GlimpseEventSyntheticTags:
                    case AvailableLightCustomReportNonDateKey.Url:
                    case AvailableLightCustomReportNonDateKey.TraceRoutePath:
                    case AvailableLightCustomReportNonDateKey.BgpPrefix:
                    case AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex:
                    case AvailableLightCustomReportNonDateKey.TraceRoutePathASN:
                    case AvailableLightCustomReportNonDateKey.TraceRoutePathSonarNetworkDevice:
                    case AvailableLightCustomReportNonDateKey.AllTracepoints:
                    case AvailableLightCustomReportNonDateKey.BandwidthSite:
                    case AvailableLightCustomReportNonDateKey.SonarNetworkDeviceName:
                    // ContentDataHashCode is classed as Text here, so it does not count as numeric
                    // and only matches Text or its aliases.
                    case AvailableLightCustomReportNonDateKey.ContentDataHashCode:
                    case AvailableLightCustomReportNonDateKey.BgpPrefixQuery:
                    case AvailableLightCustomReportNonDateKey.BgpCommunities:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerContentMatchRegexNumericCheckValue:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerRegex:
                    case AvailableLightCustomReportNonDateKey.AlertStepTypeValue:
                    case AvailableLightCustomReportNonDateKey.DomainNameServerId:
                    case AvailableLightCustomReportNonDateKey.NetworkBssid:
                    // NetworkSsid is Text, while Ssid further down is Integer. The two therefore
                    // give different answers from IsDimensionTypeNumeric and
                    // IsDimensionDataTypeMatch.
                    case AvailableLightCustomReportNonDateKey.NetworkSsid:
                    case AvailableLightCustomReportNonDateKey.ProcessName:
                    case AvailableLightCustomReportNonDateKey.WebPageTestWaterfallId:
                    case AvailableLightCustomReportNonDateKey.BgpAggregator:
                    case AvailableLightCustomReportNonDateKey.BgpAtomicAggregate:
                    case AvailableLightCustomReportNonDateKey.RequestHost:
                    case AvailableLightCustomReportNonDateKey.RequestUrl:
                    case AvailableLightCustomReportNonDateKey.SslCertificateIssuer:
                    case AvailableLightCustomReportNonDateKey.TransactionCommandFailure:
                    case AvailableLightCustomReportNonDateKey.Mpls:
                    case AvailableLightCustomReportNonDateKey.AlertRelatedOutageData:
                    case AvailableLightCustomReportNonDateKey.AsJson:
                    case AvailableLightCustomReportNonDateKey.TracingServiceName:
                    case AvailableLightCustomReportNonDateKey.TracingSystemId:
                    case AvailableLightCustomReportNonDateKey.TracingType:
                    case AvailableLightCustomReportNonDateKey.InteractionToNextPaintDebugInfo:
                    case AvailableLightCustomReportNonDateKey.AlertFilters:
                    case AvailableLightCustomReportNonDateKey.AppVersion:
                    case AvailableLightCustomReportNonDateKey.ScreenName:
                    case AvailableLightCustomReportNonDateKey.MobileNetworkType:
                    case AvailableLightCustomReportNonDateKey.MobileNetworkStatus:
                    case AvailableLightCustomReportNonDateKey.ScreenViewId:
                    case AvailableLightCustomReportNonDateKey.HttpVersion:
                    case AvailableLightCustomReportNonDateKey.UserSession:
                    case AvailableLightCustomReportNonDateKey.ClickHouseFormula:
                        {
                            // The aliases String and Regular share Text's number. Matching against
                            // either alias gives the same result as matching against Text.
                            dimensionDataType = AvailableDimensionDataType.Text;
                            break;
                        }
                    // Membership in this Integer group does not follow naming patterns.
                    // DateRangeIndex is Integer rather than Date, and AlertThreshold is Integer
                    // while AlertThresholdPercentage is Double. Eight of these dimensions are also
                    // multi-valued in the second pass: TargetedNodeGroup, DnsRecordAsn,
                    // InternetServicesUsed, StackMapLayer, StackMapMappedService,
                    // OutageScoreVendorIncidentId, CustomInternetServices and
                    // RootInternetServices.
                    case AvailableLightCustomReportNonDateKey.Location:
                    case AvailableLightCustomReportNonDateKey.City:
                    case AvailableLightCustomReportNonDateKey.ISP:
                    case AvailableLightCustomReportNonDateKey.ContentZone:
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                    case AvailableLightCustomReportNonDateKey.Country:
                    case AvailableLightCustomReportNonDateKey.Region:
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                    case AvailableLightCustomReportNonDateKey.DMACode:
                    case AvailableLightCustomReportNonDateKey.ISPExternal:
                    case AvailableLightCustomReportNonDateKey.NetworkSpeed:
                    case AvailableLightCustomReportNonDateKey.ASN:
                    case AvailableLightCustomReportNonDateKey.Test:
                    case AvailableLightCustomReportNonDateKey.Continent:
                    case AvailableLightCustomReportNonDateKey.Product:
                    case AvailableLightCustomReportNonDateKey.NodeGroup:
                    case AvailableLightCustomReportNonDateKey.Browser:
                    case AvailableLightCustomReportNonDateKey.OS:
                    case AvailableLightCustomReportNonDateKey.MobileDevice:
                    case AvailableLightCustomReportNonDateKey.MobileBrand:
                    case AvailableLightCustomReportNonDateKey.PageGroup:
                    case AvailableLightCustomReportNonDateKey.Variation:
                    case AvailableLightCustomReportNonDateKey.Domain:
                    case AvailableLightCustomReportNonDateKey.Organization:
                    case AvailableLightCustomReportNonDateKey.ContinentExternal:
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                    case AvailableLightCustomReportNonDateKey.RegionExternal:
                    case AvailableLightCustomReportNonDateKey.DateRangeIndex:
                    case AvailableLightCustomReportNonDateKey.ResponseCode:
                    case AvailableLightCustomReportNonDateKey.ReportType:
                    case AvailableLightCustomReportNonDateKey.MobileCarrierNetwork:
                    case AvailableLightCustomReportNonDateKey.MobileRadioAccessTechnology:
                    case AvailableLightCustomReportNonDateKey.Facility:
                    case AvailableLightCustomReportNonDateKey.DataView:
                    case AvailableLightCustomReportNonDateKey.ScriptLineNumber:
                    case AvailableLightCustomReportNonDateKey.ProviderId:
                    case AvailableLightCustomReportNonDateKey.ProductId:
                    case AvailableLightCustomReportNonDateKey.ProductType:
                    case AvailableLightCustomReportNonDateKey.Folder:
                    case AvailableLightCustomReportNonDateKey.GlimpseEvent:
                    // Ssid is Integer here, while NetworkSsid is Text in the group above. A check
                    // for one kind never covers both.
                    case AvailableLightCustomReportNonDateKey.Ssid:
                    case AvailableLightCustomReportNonDateKey.ReturnCode:
                    case AvailableLightCustomReportNonDateKey.NetworkType:
                    case AvailableLightCustomReportNonDateKey.TraceRouteHopNetworkType:
                    case AvailableLightCustomReportNonDateKey.SonarLocation:
                    case AvailableLightCustomReportNonDateKey.User:
                    case AvailableLightCustomReportNonDateKey.TransactionId:
                    case AvailableLightCustomReportNonDateKey.SonarNetworkDevice:
                    case AvailableLightCustomReportNonDateKey.GlimpseEventDurationStatus:
                    case AvailableLightCustomReportNonDateKey.AlertType:
                    case AvailableLightCustomReportNonDateKey.AlertSubType:
                    case AvailableLightCustomReportNonDateKey.AlertMetricType:
                    case AvailableLightCustomReportNonDateKey.AlertDimensionType:
                    case AvailableLightCustomReportNonDateKey.AlertNotificationLevel:
                    case AvailableLightCustomReportNonDateKey.BgpPeerRegistry:
                    case AvailableLightCustomReportNonDateKey.BgpPeerCollector:
                    case AvailableLightCustomReportNonDateKey.BgpPeerASN:
                    case AvailableLightCustomReportNonDateKey.BgpPeer:
                    case AvailableLightCustomReportNonDateKey.AsnNeighbor:
                    case AvailableLightCustomReportNonDateKey.DisplayTestType:
                    case AvailableLightCustomReportNonDateKey.Client:
                    case AvailableLightCustomReportNonDateKey.Division:
                    case AvailableLightCustomReportNonDateKey.PageGroupId:
                    case AvailableLightCustomReportNonDateKey.VariationId:
                    case AvailableLightCustomReportNonDateKey.InstantaneousId:
                    case AvailableLightCustomReportNonDateKey.SonarNetworkDeviceType:
                    case AvailableLightCustomReportNonDateKey.ServerCity:
                    case AvailableLightCustomReportNonDateKey.ServerRegion:
                    case AvailableLightCustomReportNonDateKey.ServerCountry:
                    case AvailableLightCustomReportNonDateKey.ServerContinent:
                    case AvailableLightCustomReportNonDateKey.LocationDestination:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerTransactionStepIndex:
                    // TargetedNodeGroup is Integer and is also MultiValued in the second pass.
                    // Both IsDimensionTypeNumeric and IsDimensionMultiValued return true for it.
                    case AvailableLightCustomReportNonDateKey.TargetedNodeGroup:
                    case AvailableLightCustomReportNonDateKey.ObjectType:
                    case AvailableLightCustomReportNonDateKey.AlertGroupItem:
                    case AvailableLightCustomReportNonDateKey.AlertNotificationLevelInitial:
                    case AvailableLightCustomReportNonDateKey.AlertNodeThresholdType:
                    case AvailableLightCustomReportNonDateKey.AlertThreshold:
                    case AvailableLightCustomReportNonDateKey.AlertThresholdReportTimeIntervalCount:
                    case AvailableLightCustomReportNonDateKey.AlertHistoricalReportTimeIntervalCount:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerOperatorType:
                    case AvailableLightCustomReportNonDateKey.AlertDataType:
                    case AvailableLightCustomReportNonDateKey.AlertDerivativeType:
                    case AvailableLightCustomReportNonDateKey.AlertStepType:
                    case AvailableLightCustomReportNonDateKey.AlertThresholdUniqueUsers:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerType:
                    case AvailableLightCustomReportNonDateKey.GlimpseSiteType:
                    case AvailableLightCustomReportNonDateKey.WifiChannel:
                    case AvailableLightCustomReportNonDateKey.WebPageTestDeviceType:
                    case AvailableLightCustomReportNonDateKey.WebPageTestDevicePlatformType:
                    case AvailableLightCustomReportNonDateKey.WebPageTestRun:
                    case AvailableLightCustomReportNonDateKey.WebPageTestRunType:
                    case AvailableLightCustomReportNonDateKey.SonarContract:
                    case AvailableLightCustomReportNonDateKey.WebPageTestConnectionType:
                    case AvailableLightCustomReportNonDateKey.WebPageTestBrowserType:
                    case AvailableLightCustomReportNonDateKey.BgpRpkiStatus:
                    case AvailableLightCustomReportNonDateKey.BgpOrigin:
                    case AvailableLightCustomReportNonDateKey.ContentType:
                    case AvailableLightCustomReportNonDateKey.RequestType:
                    case AvailableLightCustomReportNonDateKey.PathMtuIndex:
                    case AvailableLightCustomReportNonDateKey.DnsRecordAsn:
                    case AvailableLightCustomReportNonDateKey.InternetServicesUsed:
                    case AvailableLightCustomReportNonDateKey.SloObjective:
                    case AvailableLightCustomReportNonDateKey.SloReport:
                    case AvailableLightCustomReportNonDateKey.SloGoal:
                    case AvailableLightCustomReportNonDateKey.InternetServiceRegion:
                    case AvailableLightCustomReportNonDateKey.InternetServiceType:
                    case AvailableLightCustomReportNonDateKey.InternetServiceTypeAndRegionPair:
                    case AvailableLightCustomReportNonDateKey.AlertThresholdCritical:
                    case AvailableLightCustomReportNonDateKey.ContinuousFrequency:
                    case AvailableLightCustomReportNonDateKey.StackMapLayer:
                    case AvailableLightCustomReportNonDateKey.StackMapMappedService:
                    case AvailableLightCustomReportNonDateKey.TransportLayerEcn:
                    // The outage ISP ASN, city, country and region dimensions come in plain,
                    // Destination and Predecessor forms, and all of them are Integer. The matching
                    // address forms are in the Address group, and OutageIspAsnStartTime is in the
                    // Date group.
                    case AvailableLightCustomReportNonDateKey.OutageIspAsn:
                    case AvailableLightCustomReportNonDateKey.OutageIspAsnDestination:
                    case AvailableLightCustomReportNonDateKey.OutageIspAsnPredecessor:
                    case AvailableLightCustomReportNonDateKey.OutageIspCity:
                    case AvailableLightCustomReportNonDateKey.OutageIspCityDestination:
                    case AvailableLightCustomReportNonDateKey.OutageIspCityPredecessor:
                    case AvailableLightCustomReportNonDateKey.OutageIspCountry:
                    case AvailableLightCustomReportNonDateKey.OutageIspCountryDestination:
                    case AvailableLightCustomReportNonDateKey.OutageIspCountryPredecessor:
                    case AvailableLightCustomReportNonDateKey.OutageIspRegion:
                    case AvailableLightCustomReportNonDateKey.OutageIspRegionDestination:
                    case AvailableLightCustomReportNonDateKey.OutageIspRegionPredecessor:
                    case AvailableLightCustomReportNonDateKey.OutageScoreVendorIncidentId:
                    case AvailableLightCustomReportNonDateKey.CustomInternetServices:
                    case AvailableLightCustomReportNonDateKey.RootInternetServices:
                    case AvailableLightCustomReportNonDateKey.OutageIspAsnElsePredecessor:
                    case AvailableLightCustomReportNonDateKey.SourceSite:
                    case AvailableLightCustomReportNonDateKey.BgpPeerStatus:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerConsecutiveRuns:
                    case AvailableLightCustomReportNonDateKey.AlertGroupItemBitFlags:
                    case AvailableLightCustomReportNonDateKey.AlertThresholdNodeToNodeCorrelation:
                    case AvailableLightCustomReportNonDateKey.Dscp:
                    case AvailableLightCustomReportNonDateKey.Ecn:
                    case AvailableLightCustomReportNonDateKey.HttpRequestMethod:
                    case AvailableLightCustomReportNonDateKey.AlertAnalyticsMetricTypeId:
                    case AvailableLightCustomReportNonDateKey.UserNetworkScore:
                    case AvailableLightCustomReportNonDateKey.WebPageTestDevice:
                        {
                            // The alias Numerical shares Integer's number. IsDimensionTypeNumeric
                            // returns true for every dimension in this group.
                            dimensionDataType = AvailableDimensionDataType.Integer;
                            break;
                        }
                    // These are integer IDs that can also be filtered as bit flags. Most of them
                    // are listed again in IsDimensionBitFlagFilterZeroBased, but
                    // SyntheticWaterfallFlags is not.
                    case AvailableLightCustomReportNonDateKey.ErrorType:
                    case AvailableLightCustomReportNonDateKey.MonitorType:
                    case AvailableLightCustomReportNonDateKey.ApdexLevel:
                    case AvailableLightCustomReportNonDateKey.DayOfWeek:
                    // The time-part dimensions DayOfWeek, HourOfDay, MinuteOfHour and
                    // Minute5OfHour are IdWithBitFlagFilter, not Integer or Date. For all four,
                    // IsDimensionTypeNumeric returns false and IsDimensionBitFlagFilterZeroBased
                    // returns true.
                    case AvailableLightCustomReportNonDateKey.HourOfDay:
                    case AvailableLightCustomReportNonDateKey.MinuteOfHour:
                    case AvailableLightCustomReportNonDateKey.Minute5OfHour:
                    case AvailableLightCustomReportNonDateKey.SyntheticWaterfallFlags:
                        {
                            // The alias Binary shares this number. IsDimensionTypeNumeric returns
                            // false for these dimensions because it accepts only Integer and
                            // Double. Whether one of them is zero-based is decided separately by
                            // IsDimensionBitFlagFilterZeroBased.
                            dimensionDataType = AvailableDimensionDataType.IdWithBitFlagFilter;
                            break;
                        }
                    // Date dimensions are not numeric according to IsDimensionTypeNumeric. For
                    // example, OutageScoreStartTime returns false there, while
                    // OutageScoreVendorIncidentId, an Integer dimension, returns true.
                    case AvailableLightCustomReportNonDateKey.Date:
                    case AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp:
                    case AvailableLightCustomReportNonDateKey.ScheduleWindow:
                    case AvailableLightCustomReportNonDateKey.ActualRuntime:
                    case AvailableLightCustomReportNonDateKey.AlertProcessingTimestampInitial:
                    case AvailableLightCustomReportNonDateKey.AlertReportDate:
                    case AvailableLightCustomReportNonDateKey.BgpLastModifiedTimestamp:
                    case AvailableLightCustomReportNonDateKey.OutageScoreStartTime:
                    case AvailableLightCustomReportNonDateKey.OutageIspAsnStartTime:
                    case AvailableLightCustomReportNonDateKey.BgpPeerLastChange:
                        {
                            dimensionDataType = AvailableDimensionDataType.Date;
                            break;
                        }
                    // The alias Boolean shares Bool's number. None of these dimensions appears in
                    // the second pass, so each one is SingleValued and not numeric.
                    case AvailableLightCustomReportNonDateKey.IsChildRequest:
                    case AvailableLightCustomReportNonDateKey.IsAdditionalMonitorType:
                    case AvailableLightCustomReportNonDateKey.IsVerifyOnError:
                    case AvailableLightCustomReportNonDateKey.HasWaterfall:
                    case AvailableLightCustomReportNonDateKey.IsDebugOnError:
                    case AvailableLightCustomReportNonDateKey.IsAlertItemCritical:
                    case AvailableLightCustomReportNonDateKey.IsDestinationPing:
                    case AvailableLightCustomReportNonDateKey.BgpIsPrefixPrimary:
                    case AvailableLightCustomReportNonDateKey.IsMssOversized:
                    case AvailableLightCustomReportNonDateKey.IsMtuReliable:
                    case AvailableLightCustomReportNonDateKey.IsMssUndersized:
                    case AvailableLightCustomReportNonDateKey.IsLastRecord:
                    case AvailableLightCustomReportNonDateKey.IsLastRecordReachable:
                    case AvailableLightCustomReportNonDateKey.HasDestinationPing:
                    case AvailableLightCustomReportNonDateKey.IsWebPageTestMedianRun:
                    case AvailableLightCustomReportNonDateKey.IsSyntheticLocationPublic:
                    case AvailableLightCustomReportNonDateKey.IsSLAPurged:
                    case AvailableLightCustomReportNonDateKey.HasSessionReplay:
                        {
                            dimensionDataType = AvailableDimensionDataType.Bool;
                            break;
                        }
                    // Double is the only kind besides Integer that IsDimensionTypeNumeric accepts.
                    // WifiFrequencyBand is Double while WifiChannel is Integer. Both count as
                    // numeric, but IsDimensionDataTypeMatch tells them apart.
                    case AvailableLightCustomReportNonDateKey.HistogramIntervalMax:
                    case AvailableLightCustomReportNonDateKey.AlertThresholdPercentage:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerRangeStart:
                    case AvailableLightCustomReportNonDateKey.AlertTriggerRangeEnd:
                    case AvailableLightCustomReportNonDateKey.WifiFrequencyBand:
                        {
                            dimensionDataType = AvailableDimensionDataType.Double;
                            break;
                        }
                }
                // Overwrites the slot for this value. Two enum names that share a number would
                // write to the same slot.
                DimensionDataTypes[(ushort) dimensionType] = dimensionDataType;
            }
            // A second pass, kept separate from the data-type switch, because multi-valued cuts
            // across data types. Address, Label, Integer, Text and KeyValue dimensions all appear
            // in it.
            foreach (AvailableLightCustomReportNonDateKey dimensionType in Enum.GetValues(typeof(AvailableLightCustomReportNonDateKey)))
            {
                // Every defined dimension is single-valued unless it is listed below. Unlike the
                // data-type loop, there is no unassigned default here for defined values.
                var dimensionKeyType = AvailableDimensionKeyType.SingleValued;
                // This switch has the same shape as the first one but only one group and no
                // default. A defined dimension that is not listed keeps SingleValued. Each switch
                // classifies independently, so adding a dimension to the first switch does not add
                // it here.
                switch (dimensionType)
                {
                    // Thirteen dimensions are multi-valued. In the first switch, two of them map
                    // to Label (Label and DeviceLabel), two to Address (BgpNextHopAddress and
                    // DnsRecordAddress), one to KeyValue (ErrorTypeToInternetServicesMap) and the
                    // other eight to Integer. Multi-valued status must be checked alongside the
                    // data kind; it cannot be inferred from it.
                    case AvailableLightCustomReportNonDateKey.Label:
                    case AvailableLightCustomReportNonDateKey.TargetedNodeGroup:
                    case AvailableLightCustomReportNonDateKey.DeviceLabel:
                    case AvailableLightCustomReportNonDateKey.BgpNextHopAddress:
                    case AvailableLightCustomReportNonDateKey.DnsRecordAsn:
                    case AvailableLightCustomReportNonDateKey.DnsRecordAddress:
                    case AvailableLightCustomReportNonDateKey.InternetServicesUsed:
                    case AvailableLightCustomReportNonDateKey.ErrorTypeToInternetServicesMap:
                    case AvailableLightCustomReportNonDateKey.StackMapLayer:
                    case AvailableLightCustomReportNonDateKey.StackMapMappedService:
                    case AvailableLightCustomReportNonDateKey.OutageScoreVendorIncidentId:
                    case AvailableLightCustomReportNonDateKey.CustomInternetServices:
                    case AvailableLightCustomReportNonDateKey.RootInternetServices:
                        {
                            // This is the only assignment in the switch. A listed dimension
                            // overwrites the SingleValued starting value before it is stored.
                            dimensionKeyType = AvailableDimensionKeyType.MultiValued;
                            break;
                        }
                }
                // This uses the same ushort cast and slot rule as the data-type table, which keeps
                // the two tables aligned: slot n in each describes the dimension whose number is
                // n.
                DimensionKeyTypes[(ushort) dimensionType] = dimensionKeyType;
            }
        }

        /// <summary>
        /// Returns the kind filled in by the static constructor. It returns 0 for a dimension that
        /// no case covers or for a skipped enum number. A value above the enum's highest defined
        /// value throws IndexOutOfRangeException.
        /// </summary>
        public static AvailableDimensionDataType GetDimensionDataType(AvailableLightCustomReportNonDateKey dimensionType)
        {
            // The result is a single array read with no switch at call time. The ushort cast
            // relies on the enum's underlying type being ushort, which the array sizing already
            // requires. For example, a dimension whose number is 12 returns
            // DimensionDataTypes[12], as written by the first pass.
            return DimensionDataTypes[(ushort) dimensionType];
        }

        /// <summary>
        /// True only for the seven listed bit-flag dimensions. SyntheticWaterfallFlags is also
        /// IdWithBitFlagFilter but returns false here, as does every dimension of another kind.
        /// Changing this list changes how those flag dimensions count, so it must stay consistent
        /// with the IdWithBitFlagFilter group above.
        /// </summary>
        public static bool IsDimensionBitFlagFilterZeroBased(AvailableLightCustomReportNonDateKey dimensionType)
        {
            // This method keeps its own case list and does not read DimensionDataTypes. Moving a
            // dimension in or out of the IdWithBitFlagFilter group in the static constructor
            // therefore leaves this result unchanged.
            switch (dimensionType)
            {
                case AvailableLightCustomReportNonDateKey.ErrorType:
                case AvailableLightCustomReportNonDateKey.MonitorType:
                case AvailableLightCustomReportNonDateKey.ApdexLevel:
                case AvailableLightCustomReportNonDateKey.DayOfWeek:
                case AvailableLightCustomReportNonDateKey.HourOfDay:
                case AvailableLightCustomReportNonDateKey.MinuteOfHour:
                case AvailableLightCustomReportNonDateKey.Minute5OfHour:
                    // Each of the seven listed dimensions ends here, and all seven are also
                    // IdWithBitFlagFilter in the data-type table.
                    return true;
            }
            // Every other value reaches this line, including unnamed numbers and numbers beyond
            // the tables' length. Because nothing is indexed, this method never throws
            // IndexOutOfRangeException, unlike the table lookups.
            return false;
        }

        /// <summary>
        /// Only Integer and Double count as numeric. IdWithBitFlagFilter, Bool and Date dimensions
        /// return false even though their values may be stored as numbers.
        /// </summary>
        public static bool IsDimensionTypeNumeric(AvailableLightCustomReportNonDateKey dimensionType)
        {
            // The kind comes from GetDimensionDataType, so an out-of-range value throws here too.
            // The 0 default for an unclassified dimension compares unequal to both Integer and
            // Double, which gives false.
            var dimensionDataType = GetDimensionDataType(dimensionType);
            return dimensionDataType == AvailableDimensionDataType.Integer
                   || dimensionDataType == AvailableDimensionDataType.Double;
        }

        /// <summary>
        /// Exact comparison. A dimension left at the 0 default never matches any defined member.
        /// </summary>
        public static bool IsDimensionDataTypeMatch(this AvailableLightCustomReportNonDateKey dimensionType, AvailableDimensionDataType dimensionDataType)
        {
            // The method is called as an extension, for example
            // AvailableLightCustomReportNonDateKey.PageUrl.IsDimensionDataTypeMatch(AvailableDimensionDataType.String).
            // PageUrl's slot holds Text, and String has Text's number, so that call returns true.
            return GetDimensionDataType(dimensionType) == dimensionDataType;
        }

        /// <summary>
        /// Same indexing and out-of-range behaviour as GetDimensionDataType. A skipped enum number
        /// yields 0 rather than SingleValued.
        /// </summary>
        public static AvailableDimensionKeyType GetDimensionKeyType(AvailableLightCustomReportNonDateKey dimensionType)
        {
            // This reads the second table. Both arrays have the same length, so the index and the
            // exception behaviour match GetDimensionDataType.
            return DimensionKeyTypes[(ushort)dimensionType];
        }

        /// <summary>
        /// True only for the dimensions listed in the second loop of the static constructor.
        /// </summary>
        public static bool IsDimensionMultiValued(AvailableLightCustomReportNonDateKey dimensionType)
        {
            // Only an exact match with MultiValued gives true. SingleValued and the 0 of an
            // unnamed number both give false.
            return GetDimensionKeyType(dimensionType) == AvailableDimensionKeyType.MultiValued;
        }

        /// <summary>
        /// Numbering starts at 1, so 0 in DimensionDataTypes means that no kind was assigned.
        /// </summary>
        public enum AvailableDimensionDataType
        {
            /// <summary>
            /// Explicit numbering from 1 leaves 0 free as the marker for an unclassified dimension.
            /// A member numbered 0 could not be told apart from a dimension that no case covers.
            /// </summary>
            Integer = 1,
            Text = 2,
            Address = 3,
            Bool = 4,
            IdWithBitFlagFilter = 5,
            Date = 6,
            Double = 7,
            Label = 8,
            /// <summary>
            /// KeyValue, Label, Double and Date have no alias. For a member that does have one,
            /// Enum.GetName and ToString may return either name because the names share a number.
            /// Comparisons by value are not affected.
            /// </summary>
            KeyValue = 9,
            // names used by the back-end data objects
            String = Text, Regular = Text, Numerical = Integer, Boolean = Bool, Ip = Address, Binary = IdWithBitFlagFilter,
        }

        /// <summary>
        /// Numbering starts at 1, so a 0 entry in DimensionKeyTypes can only come from an enum
        /// number that has no name.
        /// </summary>
        public enum AvailableDimensionKeyType
        {
            /// <summary>
            /// Every named dimension receives SingleValued or MultiValued from the second pass, so
            /// a 0 from GetDimensionKeyType identifies an unnamed number. GetDimensionDataType
            /// cannot make that distinction, because unclassified named dimensions also read 0
            /// there.
            /// </summary>
            SingleValued = 1,
            MultiValued = 2
        }
    }
}
