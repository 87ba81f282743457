/*
 * Holds a version number for each serialized entity, keyed by entity name. The name is what
 * identifies an entry, because many entries share a value: FeederAuthentication,
 * FeederCustomTestDataElementFlyweight and FeederFileReference are all 3, and ToString on such a
 * number may return any of them.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum HawkEntityVersions
    {
        // Feeder
        FeederAssociatedApplicationVersion = 2,
        FeederAuthentication = 3,
        FeederAlertGroupItem = 30,
        FeederAssociatedRequestHeaderFlyweight = 4,
        FeederCustomTestDataElementFlyweight = 3,
        FeederFileReference = 3,
        FeederBandwidthThrottleSettings = 2,
        FeederSyntheticMonitorSet = 3,
        SyntheticAgentLicenseRequestData = 1,
        SyntheticAgentLicenseResponseData = 1,
        SyntheticNodeConfigurationApplicationTypeVersionsData = 1,
        FileReferenceData = 2,
        /// <summary>
        /// Several entries are -1, while the Version properties on the interfaces here are byte;
        /// converting -1 to byte wraps to 255 in an unchecked context and fails in a checked one.
        /// </summary>
        FeederContentZoneDataContract = -1,
        FeederContentZoneRuleDataContract = -1,
        DivisionGlobalVariableDataContract = -1,
        GlobalVariableDataContract = -1,
        FeederHostCollectionBlacklistDataContract = -1,
        FeederRouterHostContainerDataContract = -1,
        FeederRouterHostDataContract = -1,
        IpRangeRouterHostIndexDataContract = -1,
        FeederRouterHostPatternDataContract = -1,
        FeederLabel = 2,
        FeederLabelValue = 1,
        MiniHarEntry = 2,
        MiniHarLog = 2,
        NodeToNodeInfo = -1,
        WebPageTestRunData = 4,
        WebPageTestQueueOld = 2,
        WebPageTestMachineDiagnostics = 1,
        ScheduleServerResponseData = 4,

        // Hawk Agent
        PrimaryBaseSyntheticNodeTestResultsData = 17,
        SyntheticNodeTriggeredAlertGroupItemData = 9,
        SyntheticNodeTriggeredAlertBottleneckData = 1,
        BaseZoneData = 5,
        UrlCompact = 1,
        HostFailureData = 1,
        HostFailureDataItem = 1,
        BaseSyntheticNodeTestResultsData = 1,
        PingData = 15,
        WifiData = 3,
        TraceRouteData = 11,
        DnsTraceData = 8,
        DnsTraceDataLevel = 6,
        DnsTraceDataLevelGroup = 2,
        DnsTraceDataLevelGroupStats = 6,
        DnsTraceDataLevelGroupItem = 3,
        DnsTraceResponseData = 1,
        DnsTraceResponseRecordQuery = 1,
        DnsTraceResponseRecordAnswer = 3,
        BaseWaterfallMetric = 1,
        SyntheticNodeWaterfallMetric = 10,
        SyntheticNodeCookieDictionaryFlyweight = 1,
        SyntheticNodeCookieMetricFlyweight = 1,
        SyntheticNodeCookieMetric = 1,
        SyntheticNodeCookieDictionary = 1,
        SyntheticNodeCustomTestDataElementDimension = 2,
        SyntheticNodeCustomTestDataElementMetric = 2,
        SyntheticNodeCustomTestDataElementContainer = 1,
        SyntheticNodeContentZoneData = 2,
        SyntheticNodeContentZoneDictionary = 1,
        SyntheticNodeHostCollectionData = 3,
        SyntheticNodeHostCollectionDictionary = 1,
        SyntheticNodeSingleObjectTestResultsData = 5,
        Results = 6,
        IResultsData = -1,
        /// <summary>
        /// SyntheticNodeTest at 62 is the largest number; all values fit in a byte except the -1
        /// entries.
        /// </summary>
        SyntheticNodeTest = 62,
        SyntheticNodeConfigurationData = 17,
        PingProbeFailureData = 2,
        PingProbeGroupData = 3,
        PingProbeData = 6,
        PingProbeContainer = 2,
        FeederProxyConfig = 1,
    }
}
