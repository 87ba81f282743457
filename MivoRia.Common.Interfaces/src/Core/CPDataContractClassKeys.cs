/*
 * Collects named numeric keys in one static class: two string context labels and a run of ushort
 * constants that climb one by one from 1 to 82 with no gaps or repeats, so each number maps back
 * to exactly one name. Because they are const fields, code compiled against them embeds the
 * numbers themselves, and a changed value reaches other assemblies only when they are rebuilt. A
 * new key keeps the run unique by taking the next number, 83.
 */
namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Static and made only of constants, so nothing is instantiated and there is no state to share
    /// or initialise.
    /// </summary>
    public static class CPDataContractClassKeys
    {
        /// <summary>
        /// The two strings are separate labels, not keys; they sit outside the numeric run and no
        /// ushort constant refers to them.
        /// </summary>
        public const string AgentContext = "Agent";
        public const string InternalContext = "Internal";
        /// <summary>
        /// ushort limits every key to 0 through 65535, and 0 is not used, so the lowest key is 1.
        /// </summary>
        public const ushort FeederAssociatedApplicationVersionClassKey = 1;
        public const ushort FeederAuthenticationClassKey = 2;
        public const ushort FeederAlertGroupItemClassKey = 3;
        public const ushort FeederAssociatedRequestHeaderFlyweightClassKey = 4;
        public const ushort FeederCustomTestDataElementFlyweightClassKey = 5;
        public const ushort FeederFileReferenceClassKey = 6;
        public const ushort FeederBandwidthThrottleSettingsClassKey = 7;
        public const ushort FeederSyntheticMonitorSetClassKey = 8;
        /// <summary>
        /// SyntehticNodeTestClassKey is spelled as it stands, and references must use that exact
        /// identifier.
        /// </summary>
        public const ushort SyntehticNodeTestClassKey = 9;
        public const ushort SyntheticNodeConfigurationDataClassKey = 10;
        public const ushort HostFailureDataClassKey = 11;
        public const ushort HostFailureDataItemClassKey = 12;

        /// <summary>
        /// Blank lines only group related keys; the numbering continues across the groups without
        /// restarting.
        /// </summary>
        public const ushort SyntheticAgentLicenseRequestDataClassKey = 13;
        public const ushort SyntheticAgentLicenseResponseDataClassKey = 14;

        public const ushort SyntheticNodeConfigurationApplicationTypeVersionsDataClassKey = 15;

        public const ushort SyntheticNodeFileReferenceData = 16;

        public const ushort FeederContentZoneClassKey = 17;
        public const ushort FeederContentZoneRuleFlyweightClassKey = 18;

        public const ushort DivisionGlobalVariableDataClassKey = 19;
        public const ushort GlobalVariableDataClassKey = 20;
        public const ushort FeederHostCollectionBlacklistClassKey = 21;
        public const ushort FeederRouterHostContainerClassKey = 22;
        public const ushort FeederRouterHostClassKey = 23;
        public const ushort IpRangeRouterHostIndexClassKey = 24;
        public const ushort FeederRouterHostPatternClassKey = 25;
        public const ushort FeederLabelClassKey = 26;
        public const ushort FeederLabelValueClassKey = 27;

        /// <summary>
        /// From here most names drop the ClassKey suffix, yet they are still ushort keys in the
        /// same sequence.
        /// </summary>
        public const ushort MiniHarEntry = 28;
        public const ushort MiniHarLog = 29;

        public const ushort GlimpseEndpointBandwidthRecord = 30;
        public const ushort GlimpseEndpointBandwidthRecordDto = 31;
        public const ushort GlimpseEndpointBandwidthRunData = 32;
        public const ushort SyntheticNodeTestNodeToNodeInfo = 33;

        public const ushort WebPageTestRunData = 34;
        public const ushort WebPageTestRunDataDto = 35;

        public const ushort WebPageTestQueue = 36;
        public const ushort WebPageTestMachineDiagnostics = 37;
        public const ushort ScheduleServerResponseData = 38;

        public const ushort PrimaryBaseSyntheticNodeTestResultsData = 39;
        public const ushort SyntheticNodeTriggeredAlertGroupItemData = 40;
        /// <summary>
        /// HostFailureData (41) and HostFailureDataItem (42) are distinct from
        /// HostFailureDataClassKey (11) and HostFailureDataItemClassKey (12); the names differ only
        /// by the suffix, so the exact constant has to be chosen.
        /// </summary>
        public const ushort HostFailureData = 41;
        public const ushort HostFailureDataItem = 42;
        public const ushort UrlCompact = 43;
        public const ushort SyntheticNodeTriggeredAlertBottleneckData = 44;
        public const ushort WifiData = 45;
        public const ushort BaseSyntheticNodeTestResultsData = 46;
        public const ushort PingData = 47;
        public const ushort TraceRouteData = 48;

        public const ushort DnsTraceData = 49;
        public const ushort DnsTraceDataLevel = 50;
        public const ushort DnsTraceDataLevelGroup = 51;
        public const ushort DnsTraceDataLevelGroupStats = 52;
        public const ushort DnsTraceDataLevelGroupItem = 53;
        public const ushort DnsTraceResponseData = 54;
        public const ushort DnsTraceResponseRecordQuery = 55;
        public const ushort DnsTraceResponseRecordAnswer = 56;
        public const ushort SyntheticNodeWaterfallMetric = 57;
        public const ushort BaseWaterfallMetric = 58;
        public const ushort SyntheticNodeCookieMetricFlyweight = 59;
        public const ushort SyntheticNodeCookieDictionaryFlyweight = 60;
        public const ushort SyntheticNodeCookieMetric = 61;
        public const ushort SyntheticNodeCookieDictionary = 62;
        public const ushort SyntheticNodeCustomTestDataElementDimension = 63;
        public const ushort SyntheticNodeCustomTestDataElementMetric = 64;
        public const ushort SyntheticNodeCustomTestDataElementContainer = 65;
        public const ushort BaseZoneData = 66;
        public const ushort SyntheticNodeContentZoneData = 67;
        public const ushort SyntheticNodeContentZoneDictionary = 68;
        public const ushort SyntheticNodeHostCollectionData = 69;
        public const ushort SyntheticNodeHostCollectionDictionary = 70;

        public const ushort SyntheticNodeSingleObjectTestResultsData = 71;

        /// <summary>
        /// Results (72) and IResultsData (73) are plain numbers like the rest; this class ties no
        /// name to any type.
        /// </summary>
        public const ushort Results = 72;
        public const ushort IResultsData = 73;

        public const ushort FeederSpotlight = 74;

        public const ushort PingProbeFailureData = 75;
        public const ushort PingProbeGroupData = 76;
        public const ushort PingProbeData = 77;
        public const ushort PingProbeContainer = 78;

        public const ushort SyntheticNodePingTestResultsData = 79;
        public const ushort SyntheticNodeTraceRouteTestResultsData = 80;
        public const ushort FeederProxyConfigClassKey = 81;

        /// <summary>
        /// 82 is the highest key so far; FeederAssocitedProxyConfigClassKey keeps its spelling as
        /// shown.
        /// </summary>
        public const ushort FeederAssocitedProxyConfigClassKey = 82;
    }
}
