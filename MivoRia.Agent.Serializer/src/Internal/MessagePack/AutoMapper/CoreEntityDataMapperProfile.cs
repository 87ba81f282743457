/*
 * Registers AutoMapper conversions from an untyped object source into the agent's Hawk domain
 * interfaces and enumerations. Each interface destination is handed to its own converter class,
 * which is left to build the concrete instance. Each enumeration destination is produced inline by
 * reinterpreting the source's numeric value as that enum. Every map uses object as its source
 * type, so the destination type requested by the caller picks the conversion, not the source's
 * runtime shape. The constructor only records the maps and converts nothing itself; they take
 * effect once this profile is part of a built AutoMapper configuration.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Linq.Expressions;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// A Profile subclass is a bundle of map definitions that AutoMapper reads when a configuration
    /// is built. Being internal, it can only be named from inside this serializer assembly,
    /// although AutoMapper can still create it by type when profiles are added by type or by
    /// assembly scan.
    /// </summary>
    internal class CoreEntityDataMapperProfile : Profile
    {
        /// <summary>
        /// All registration happens in this constructor. The order of the calls below carries no
        /// meaning, because each one pairs the same object source with a different destination
        /// type, so no entry overrides or depends on the position of another.
        /// </summary>
        public CoreEntityDataMapperProfile()
        {
            // ConvertUsing with a converter type hands the whole conversion to that class, and
            // member-by-member mapping is skipped for this pair. Anything the destination needs
            // must therefore be set by the converter. The generic constraint requires the class to
            // implement ITypeConverter of object to this interface, so a converter registered
            // against the wrong destination fails to compile instead of failing at run time.
            // AutoMapper creates the converter instance through its configured service constructor
            // when the map is used.
            CreateMap<object, IBaseSyntheticNodeTestResultsData>().ConvertUsing<BaseSyntheticNodeTestResultsDataConverter>();
            CreateMap<object, IBaseWaterfallMetric>().ConvertUsing<BaseWaterfallMetricConverter>();
            CreateMap<object, IBaseZoneData>().ConvertUsing<BaseZoneDataConverter>();
            CreateMap<object, IDivisionGlobalVariableDataContract>().ConvertUsing<DivisionGlobalVariableDataContractConverter>();
            // The DNS trace shapes are registered one per level, from the trace itself through
            // level, group, item and stats, followed by the response and its answer and query
            // records. A converter for an outer shape that maps its nested parts through the
            // mapper resolves those calls to these neighbouring entries. Removing one of them
            // therefore breaks the nested conversion while the outer entry stays in place.
            CreateMap<object, IDnsTraceData>().ConvertUsing<DnsTraceDataConverter>();
            CreateMap<object, IDnsTraceDataLevel>().ConvertUsing<DnsTraceDataLevelConverter>();
            CreateMap<object, IDnsTraceDataLevelGroup>().ConvertUsing<DnsTraceDataLevelGroupConverter>();
            CreateMap<object, IDnsTraceDataLevelGroupItem>().ConvertUsing<DnsTraceDataLevelGroupItemConverter>();
            CreateMap<object, IDnsTraceDataLevelGroupStats>().ConvertUsing<DnsTraceDataLevelGroupStatsConverter>();
            CreateMap<object, IDnsTraceResponseData>().ConvertUsing<DnsTraceResponseDataConverter>();
            CreateMap<object, IDnsTraceResponseRecordAnswer>().ConvertUsing<DnsTraceResponseRecordAnswerConverter>();
            CreateMap<object, IDnsTraceResponseRecordQuery>().ConvertUsing<DnsTraceResponseRecordQueryConverter>();
            CreateMap<object, IFeederAlertGroupItem>().ConvertUsing<FeederAlertGroupItemConverter>();
            CreateMap<object, IFeederAssociatedApplicationVersion>().ConvertUsing<FeederAssociatedApplicationVersionConverter>();
            // Flyweight interfaces get their own entries, separate from the non-flyweight shapes,
            // so each side has its own converter. Changing one converter does not change how the
            // other destination is built.
            CreateMap<object, IFeederAssociatedRequestHeaderFlyweight>().ConvertUsing<FeederAssociatedRequestHeaderFlyweightConverter>();
            CreateMap<object, IFeederAuthentication>().ConvertUsing<FeederAuthenticationConverter>();
            CreateMap<object, IFeederBandwidthThrottleSettings>().ConvertUsing<FeederBandwidthThrottleSettingsConverter>();
            CreateMap<object, IFeederContentZoneDataContract>().ConvertUsing<FeederContentZoneDataContractConverter>();
            CreateMap<object, IFeederContentZoneRuleDataContract>().ConvertUsing<FeederContentZoneRuleDataContractConverter>();
            CreateMap<object, IFeederCustomTestDataElementFlyweight>().ConvertUsing<FeederCustomTestDataElementFlyweightConverter>();
            CreateMap<object, IFeederFileReference>().ConvertUsing<FeederFileReferenceConverter>();
            CreateMap<object, IFeederHostCollectionBlacklistDataContract>().ConvertUsing<FeederHostCollectionBlacklistDataContractConverter>();
            CreateMap<object, IFeederLabel>().ConvertUsing<FeederLabelConverter>();
            CreateMap<object, IFeederLabelValue>().ConvertUsing<FeederLabelValueConverter>();
            CreateMap<object, IFeederProxyConfig>().ConvertUsing<FeederProxyConfigConverter>();
            CreateMap<object, IFeederRouterHostContainerDataContract>().ConvertUsing<FeederRouterHostContainerDataContractConverter>();
            CreateMap<object, IFeederRouterHostDataContract>().ConvertUsing<FeederRouterHostDataContractConverter>();
            CreateMap<object, IFeederRouterHostPatternDataContract>().ConvertUsing<FeederRouterHostPatternDataContractConverter>();
            CreateMap<object, IFeederSyntheticMonitorSet>().ConvertUsing<FeederSyntheticMonitorSetConverter>();
            CreateMap<object, IFileReferenceData>().ConvertUsing<FileReferenceDataConverter>();
            CreateMap<object, IGlobalVariableDataContract>().ConvertUsing<GlobalVariableDataContractConverter>();
            CreateMap<object, IHostFailureData>().ConvertUsing<HostFailureDataConverter>();
            CreateMap<object, IHostFailureDataItem>().ConvertUsing<HostFailureDataItemConverter>();
            CreateMap<object, IIpRangeRouterHostIndexDataContract>().ConvertUsing<IpRangeRouterHostIndexDataContractConverter>();
            CreateMap<object, IIResultsData>().ConvertUsing<IResultsDataConverter>();
            CreateMap<object, IMiniHarEntry>().ConvertUsing<MiniHarEntryConverter>();
            CreateMap<object, IMiniHarLog>().ConvertUsing<MiniHarLogConverter>();
            CreateMap<object, INodeToNodeInfo>().ConvertUsing<NodeToNodeInfoConverter>();
            CreateMap<object, IPingData>().ConvertUsing<PingDataConverter>();
            CreateMap<object, IPingProbeContainer>().ConvertUsing<PingProbeContainerConverter>();
            CreateMap<object, IPingProbeData>().ConvertUsing<PingProbeDataConverter>();
            CreateMap<object, IPingProbeFailureData>().ConvertUsing<PingProbeFailureDataConverter>();
            CreateMap<object, IPingProbeGroupData>().ConvertUsing<PingProbeGroupDataConverter>();
            CreateMap<object,IPrimaryBaseSyntheticNodeTestResultsData>().ConvertUsing<PrimaryBaseSyntheticNodeTestResultsDataConverter>();
            // IResults is a separate destination from IIResultsData above, with its own converter.
            // Asking the mapper for one never goes through the other's entry.
            CreateMap<object, IResults>().ConvertUsing<ResultsConverter>();
            CreateMap<object, IScheduleServerResponseData>().ConvertUsing<ScheduleServerResponseDataConverter>();
            CreateMap<object, ISyntheticAgentLicenseRequestData>().ConvertUsing<SyntheticAgentLicenseRequestDataConverter>();
            CreateMap<object, ISyntheticAgentLicenseResponseData>().ConvertUsing<SyntheticAgentLicenseResponseDataConverter>();
            CreateMap<object, ISyntheticNodeConfigurationApplicationTypeVersionsData>().ConvertUsing<SyntheticNodeConfigurationApplicationTypeVersionsDataConverter>();
            CreateMap<object, ISyntheticNodeConfigurationData>().ConvertUsing<SyntheticNodeConfigurationDataConverter>();
            CreateMap<object, ISyntheticNodeContentZoneData>().ConvertUsing<SyntheticNodeContentZoneDataConverter>();
            // The dictionary-shaped destinations, for content zones, cookies and host collections,
            // are registered like every other interface here. Any handling of keys or entries
            // happens inside their converters, not in this profile.
            CreateMap<object, ISyntheticNodeContentZoneDictionary>().ConvertUsing<SyntheticNodeContentZoneDictionaryConverter>();
            CreateMap<object, ISyntheticNodeCookieDictionary>().ConvertUsing<SyntheticNodeCookieDictionaryConverter>();
            CreateMap<object, ISyntheticNodeCookieDictionaryFlyweight>().ConvertUsing<SyntheticNodeCookieDictionaryFlyweightConverter>();
            CreateMap<object, ISyntheticNodeCookieMetric>().ConvertUsing<SyntheticNodeCookieMetricConverter>();
            CreateMap<object, ISyntheticNodeCookieMetricFlyweight>().ConvertUsing<SyntheticNodeCookieMetricFlyweightConverter>();
            CreateMap<object, ISyntheticNodeCustomTestDataElementContainer>().ConvertUsing<SyntheticNodeCustomTestDataElementContainerConverter>();
            CreateMap<object, ISyntheticNodeCustomTestDataElementDimension>().ConvertUsing<SyntheticNodeCustomTestDataElementDimensionConverter>();
            CreateMap<object, ISyntheticNodeCustomTestDataElementMetric>().ConvertUsing<SyntheticNodeCustomTestDataElementMetricConverter>();
            CreateMap<object, ISyntheticNodeHostCollectionData>().ConvertUsing<SyntheticNodeHostCollectionDataConverter>();
            CreateMap<object, ISyntheticNodeHostCollectionDictionary>().ConvertUsing<SyntheticNodeHostCollectionDictionaryConverter>();
            CreateMap<object, ISyntheticNodeSingleObjectTestResultsData>().ConvertUsing<SyntheticNodeSingleObjectTestResultsDataConverter>();
            CreateMap<object, ISyntheticNodeTest>().ConvertUsing<SyntheticNodeTestConverter>();
            CreateMap<object, ISyntheticNodeTriggeredAlertBottleneckData>().ConvertUsing<SyntheticNodeTriggeredAlertBottleneckDataConverter>();
            CreateMap<object, ISyntheticNodeTriggeredAlertGroupItemData>().ConvertUsing<SyntheticNodeTriggeredAlertGroupItemDataConverter>();
            CreateMap<object, ISyntheticNodeWaterfallMetric>().ConvertUsing<SyntheticNodeWaterfallMetricConverter>();
            CreateMap<object, ITraceRouteData>().ConvertUsing<TraceRouteDataConverter>();
            CreateMap<object, IUrlCompact>().ConvertUsing<UrlCompactConverter>();
            CreateMap<object, IWebPageTestMachineDiagnostics>().ConvertUsing<WebPageTestMachineDiagnosticsConverter>();
            CreateMap<object, IWebPageTestQueueOld>().ConvertUsing<WebPageTestQueueOldConverter>();
            CreateMap<object, IWebPageTestRunData>().ConvertUsing<WebPageTestRunDataConverter>();
            CreateMap<object, IWifiData>().ConvertUsing<WifiDataConverter>();
            // Enum destinations use the lambda form of ConvertUsing. Enum.ToObject turns the boxed
            // source number into a boxed value of the named enum, and the cast unboxes it. The
            // source must be an integral number or an enum value: a null source makes
            // Enum.ToObject throw ArgumentNullException, and a string or floating-point source
            // makes it throw ArgumentException. The number does not have to match a declared
            // member, so a source of 42 becomes this enum holding 42 even if no member has that
            // value.
            CreateMap<object, AvailableAlertGroupItemFilterType>().ConvertUsing(src_ =>  (AvailableAlertGroupItemFilterType)Enum.ToObject(typeof(AvailableAlertGroupItemFilterType), src_) );
            // Enums named as flags go through the same call, which keeps every bit of the source.
            // For example, a source of 5 comes back with both the 1 bit and the 4 bit set, whether
            // or not a member names that combination.
            CreateMap<object, AvailableAlertGroupItemFlags>().ConvertUsing(src_ =>  (AvailableAlertGroupItemFlags)Enum.ToObject(typeof(AvailableAlertGroupItemFlags), src_) );
            CreateMap<object, AvailableAlertSubtype>().ConvertUsing(src_ =>  (AvailableAlertSubtype)Enum.ToObject(typeof(AvailableAlertSubtype), src_) );
            CreateMap<object, AvailableAlertTriggerLevel>().ConvertUsing(src_ =>  (AvailableAlertTriggerLevel)Enum.ToObject(typeof(AvailableAlertTriggerLevel), src_) );
            CreateMap<object, AvailableAlertTriggerType>().ConvertUsing(src_ =>  (AvailableAlertTriggerType)Enum.ToObject(typeof(AvailableAlertTriggerType), src_) );
            CreateMap<object, AvailableAlertType>().ConvertUsing(src_ =>  (AvailableAlertType)Enum.ToObject(typeof(AvailableAlertType), src_) );
            CreateMap<object, AvailableApiPostFormatType>().ConvertUsing(src_ =>  (AvailableApiPostFormatType)Enum.ToObject(typeof(AvailableApiPostFormatType), src_) );
            CreateMap<object, AvailableApiTransactionScriptType>().ConvertUsing(src_ =>  (AvailableApiTransactionScriptType)Enum.ToObject(typeof(AvailableApiTransactionScriptType), src_) );
            CreateMap<object, AvailableApplicationBuildType>().ConvertUsing(src_ =>  (AvailableApplicationBuildType)Enum.ToObject(typeof(AvailableApplicationBuildType), src_) );
            CreateMap<object, AvailableApplicationConfigurationType>().ConvertUsing(src_ =>  (AvailableApplicationConfigurationType)Enum.ToObject(typeof(AvailableApplicationConfigurationType), src_) );
            CreateMap<object, AvailableApplicationType>().ConvertUsing(src_ =>  (AvailableApplicationType)Enum.ToObject(typeof(AvailableApplicationType), src_) );
            CreateMap<object, AvailableApplicationVersionType>().ConvertUsing(src_ =>  (AvailableApplicationVersionType)Enum.ToObject(typeof(AvailableApplicationVersionType), src_) );
            CreateMap<object, AvailableAuthenticationMethodType>().ConvertUsing(src_ =>  (AvailableAuthenticationMethodType)Enum.ToObject(typeof(AvailableAuthenticationMethodType), src_) );
            // The content-zone rule flags and rule type are two separate destinations, even though
            // their names are close. Each is rebuilt from its own source number, so a number meant
            // for one is never checked against the other.
            CreateMap<object, AvailableContentZoneRuleFlags>().ConvertUsing(src_ =>  (AvailableContentZoneRuleFlags)Enum.ToObject(typeof(AvailableContentZoneRuleFlags), src_) );
            CreateMap<object, AvailableContentZoneRuleType>().ConvertUsing(src_ =>  (AvailableContentZoneRuleType)Enum.ToObject(typeof(AvailableContentZoneRuleType), src_) );
            CreateMap<object, AvailableCustomTestDataFlags>().ConvertUsing(src_ =>  (AvailableCustomTestDataFlags)Enum.ToObject(typeof(AvailableCustomTestDataFlags), src_) );
            CreateMap<object, AvailableCustomTestDataSourceType>().ConvertUsing(src_ =>  (AvailableCustomTestDataSourceType)Enum.ToObject(typeof(AvailableCustomTestDataSourceType), src_) );
            CreateMap<object, AvailableCustomTestDataType>().ConvertUsing(src_ =>  (AvailableCustomTestDataType)Enum.ToObject(typeof(AvailableCustomTestDataType), src_) );
            // The DNS query and trace enums are all converted purely by number. The class, error
            // and response-code values stay as the raw numbers they arrived as, even when no
            // member is declared for them.
            CreateMap<object, AvailableDnsQueryType>().ConvertUsing(src_ =>  (AvailableDnsQueryType)Enum.ToObject(typeof(AvailableDnsQueryType), src_) );
            CreateMap<object, AvailableDnsTraceClass>().ConvertUsing(src_ =>  (AvailableDnsTraceClass)Enum.ToObject(typeof(AvailableDnsTraceClass), src_) );
            CreateMap<object, AvailableDnsTraceErrorCode>().ConvertUsing(src_ =>  (AvailableDnsTraceErrorCode)Enum.ToObject(typeof(AvailableDnsTraceErrorCode), src_) );
            CreateMap<object, AvailableDnsTraceRCode>().ConvertUsing(src_ =>  (AvailableDnsTraceRCode)Enum.ToObject(typeof(AvailableDnsTraceRCode), src_) );
            CreateMap<object, AvailableDnsTraceType>().ConvertUsing(src_ =>  (AvailableDnsTraceType)Enum.ToObject(typeof(AvailableDnsTraceType), src_) );
            CreateMap<object, AvailableFtpTestFlag>().ConvertUsing(src_ =>  (AvailableFtpTestFlag)Enum.ToObject(typeof(AvailableFtpTestFlag), src_) );
            CreateMap<object, AvailableGlimpseSonarNetworkDeviceType>().ConvertUsing(src_ =>  (AvailableGlimpseSonarNetworkDeviceType)Enum.ToObject(typeof(AvailableGlimpseSonarNetworkDeviceType), src_) );
            // The same reinterpretation applies to settings-like enums. An unknown bit in the
            // source survives the conversion and reaches the caller without any check.
            CreateMap<object, AvailableHttpTestSettings>().ConvertUsing(src_ =>  (AvailableHttpTestSettings)Enum.ToObject(typeof(AvailableHttpTestSettings), src_) );
            CreateMap<object, AvailableInsightModuleDataType>().ConvertUsing(src_ =>  (AvailableInsightModuleDataType)Enum.ToObject(typeof(AvailableInsightModuleDataType), src_) );
            CreateMap<object, AvailableMonitorType>().ConvertUsing(src_ =>  (AvailableMonitorType)Enum.ToObject(typeof(AvailableMonitorType), src_) );
            CreateMap<object, AvailableMonitorTypeFlags>().ConvertUsing(src_ =>  (AvailableMonitorTypeFlags)Enum.ToObject(typeof(AvailableMonitorTypeFlags), src_) );
            CreateMap<object, AvailableNodeThresholdType>().ConvertUsing(src_ =>  (AvailableNodeThresholdType)Enum.ToObject(typeof(AvailableNodeThresholdType), src_) );
            CreateMap<object, AvailableNotificationType>().ConvertUsing(src_ =>  (AvailableNotificationType)Enum.ToObject(typeof(AvailableNotificationType), src_) );
            CreateMap<object, AvailableObjectType>().ConvertUsing(src_ =>  (AvailableObjectType)Enum.ToObject(typeof(AvailableObjectType), src_) );
            CreateMap<object, AvailableOperatorType>().ConvertUsing(src_ =>  (AvailableOperatorType)Enum.ToObject(typeof(AvailableOperatorType), src_) );
            CreateMap<object, AvailablePartitionTestReportMetricType>().ConvertUsing(src_ =>  (AvailablePartitionTestReportMetricType)Enum.ToObject(typeof(AvailablePartitionTestReportMetricType), src_) );
            CreateMap<object, AvailablePartitionTestReportType>().ConvertUsing(src_ =>  (AvailablePartitionTestReportType)Enum.ToObject(typeof(AvailablePartitionTestReportType), src_) );
            // The ping error and destination-unreachable codes work like every other enum here:
            // numbers outside the declared members are kept rather than rejected or replaced by a
            // default.
            CreateMap<object, AvailablePingErrorCode>().ConvertUsing(src_ =>  (AvailablePingErrorCode)Enum.ToObject(typeof(AvailablePingErrorCode), src_) );
            CreateMap<object, AvailablePingProbeDestinationUnreachableCode>().ConvertUsing(src_ =>  (AvailablePingProbeDestinationUnreachableCode)Enum.ToObject(typeof(AvailablePingProbeDestinationUnreachableCode), src_) );
            CreateMap<object, AvailableProxyConfigType>().ConvertUsing(src_ =>  (AvailableProxyConfigType)Enum.ToObject(typeof(AvailableProxyConfigType), src_) );
            CreateMap<object, AvailableRegexFlag>().ConvertUsing(src_ =>  (AvailableRegexFlag)Enum.ToObject(typeof(AvailableRegexFlag), src_) );
            CreateMap<object, AvailableReportPriority>().ConvertUsing(src_ =>  (AvailableReportPriority)Enum.ToObject(typeof(AvailableReportPriority), src_) );
            CreateMap<object, AvailableRequestHeaderType>().ConvertUsing(src_ =>  (AvailableRequestHeaderType)Enum.ToObject(typeof(AvailableRequestHeaderType), src_) );
            CreateMap<object, AvailableSchedulerStatusCode>().ConvertUsing(src_ =>  (AvailableSchedulerStatusCode)Enum.ToObject(typeof(AvailableSchedulerStatusCode), src_) );
            // This is another flags-named destination. Combined bit values pass through unchanged,
            // as described for the alert group item flags above.
            CreateMap<object, AvailableSyntheticErrorTypeFlags>().ConvertUsing(src_ =>  (AvailableSyntheticErrorTypeFlags)Enum.ToObject(typeof(AvailableSyntheticErrorTypeFlags), src_) );
            CreateMap<object, AvailableSyntheticLocationFlags>().ConvertUsing(src_ =>  (AvailableSyntheticLocationFlags)Enum.ToObject(typeof(AvailableSyntheticLocationFlags), src_) );
            CreateMap<object, AvailableSyntheticMonitorSetFlags>().ConvertUsing(src_ =>  (AvailableSyntheticMonitorSetFlags)Enum.ToObject(typeof(AvailableSyntheticMonitorSetFlags), src_) );
            CreateMap<object, AvailableSyntheticNetworkType>().ConvertUsing(src_ =>  (AvailableSyntheticNetworkType)Enum.ToObject(typeof(AvailableSyntheticNetworkType), src_) );
            CreateMap<object, AvailableSyntheticNodeCaptureDataFlags>().ConvertUsing(src_ =>  (AvailableSyntheticNodeCaptureDataFlags)Enum.ToObject(typeof(AvailableSyntheticNodeCaptureDataFlags), src_) );
            // A return code outside the declared members still converts without error. Any check
            // for unknown codes has to be made by the code that receives the value, not here.
            CreateMap<object, AvailableSyntheticNodeReturnCode>().ConvertUsing(src_ =>  (AvailableSyntheticNodeReturnCode)Enum.ToObject(typeof(AvailableSyntheticNodeReturnCode), src_) );
            CreateMap<object, AvailableSyntheticNodeTagWaterfallMetricFlags>().ConvertUsing(src_ =>  (AvailableSyntheticNodeTagWaterfallMetricFlags)Enum.ToObject(typeof(AvailableSyntheticNodeTagWaterfallMetricFlags), src_) );
            CreateMap<object, AvailableTestFlag>().ConvertUsing(src_ =>  (AvailableTestFlag)Enum.ToObject(typeof(AvailableTestFlag), src_) );
            CreateMap<object, AvailableTestHttpMethod>().ConvertUsing(src_ =>  (AvailableTestHttpMethod)Enum.ToObject(typeof(AvailableTestHttpMethod), src_) );
            // The test type is rebuilt from its number alone, with no lookup by name. A source
            // given as text such as a member name is not accepted by Enum.ToObject and throws
            // instead.
            CreateMap<object, AvailableTestType>().ConvertUsing(src_ =>  (AvailableTestType)Enum.ToObject(typeof(AvailableTestType), src_) );
            CreateMap<object, AvailableTextFormatType>().ConvertUsing(src_ =>  (AvailableTextFormatType)Enum.ToObject(typeof(AvailableTextFormatType), src_) );
            CreateMap<object, AvailableTraceRouteErrorCode>().ConvertUsing(src_ =>  (AvailableTraceRouteErrorCode)Enum.ToObject(typeof(AvailableTraceRouteErrorCode), src_) );
            CreateMap<object, AvailableUserAgentType>().ConvertUsing(src_ =>  (AvailableUserAgentType)Enum.ToObject(typeof(AvailableUserAgentType), src_) );
            CreateMap<object, AvailableWifiErrorCode>().ConvertUsing(src_ =>  (AvailableWifiErrorCode)Enum.ToObject(typeof(AvailableWifiErrorCode), src_) );
            CreateMap<object, AvailableWifiModeType>().ConvertUsing(src_ =>  (AvailableWifiModeType)Enum.ToObject(typeof(AvailableWifiModeType), src_) );
            CreateMap<object, AvailableWifiSecurityType>().ConvertUsing(src_ =>  (AvailableWifiSecurityType)Enum.ToObject(typeof(AvailableWifiSecurityType), src_) );
            // The enums from here to the end are the ones without the Available prefix. They
            // follow exactly the same pattern, and the prefix makes no difference to how they are
            // converted.
            CreateMap<object, DnsFlags>().ConvertUsing(src_ =>  (DnsFlags)Enum.ToObject(typeof(DnsFlags), src_) );
            CreateMap<object, MiniHarEntryFlags>().ConvertUsing(src_ =>  (MiniHarEntryFlags)Enum.ToObject(typeof(MiniHarEntryFlags), src_) );
            // If the source is a value of some other enum type rather than a plain number,
            // Enum.ToObject uses its underlying number. So a value from a different enum is
            // reinterpreted by number, not matched by member name.
            CreateMap<object, ScheduleSlippage>().ConvertUsing(src_ =>  (ScheduleSlippage)Enum.ToObject(typeof(ScheduleSlippage), src_) );
            CreateMap<object, SchemeType>().ConvertUsing(src_ =>  (SchemeType)Enum.ToObject(typeof(SchemeType), src_) );
            CreateMap<object, TraceRouteFallbackReason>().ConvertUsing(src_ =>  (TraceRouteFallbackReason)Enum.ToObject(typeof(TraceRouteFallbackReason), src_) );
            CreateMap<object, TraceRouteFlags>().ConvertUsing(src_ =>  (TraceRouteFlags)Enum.ToObject(typeof(TraceRouteFlags), src_) );
            // Error codes are kept as the numbers they came in with. Casting the result back to an
            // integer of the enum's underlying type gives the original source number again.
            CreateMap<object, WinHttpErrorCode>().ConvertUsing(src_ =>  (WinHttpErrorCode)Enum.ToObject(typeof(WinHttpErrorCode), src_) );
            // This is the last registration. A destination enum or interface with no line in this
            // constructor has no object-sourced map from this profile, so it would need its own
            // entry added in the same pattern.
            CreateMap<object, WinHttpMethod>().ConvertUsing(src_ =>  (WinHttpMethod)Enum.ToObject(typeof(WinHttpMethod), src_) );
        }
    }
}
