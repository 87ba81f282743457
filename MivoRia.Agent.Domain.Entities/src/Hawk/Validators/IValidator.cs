/*
 * Declares one void Validate overload per entity interface: Dns trace parts, feeder configuration
 * contracts, ping and traceroute data, synthetic node test data, web page test data and wifi data.
 * The compiler picks the overload from the argument's static type, so a caller holding an entity
 * as object, or as an interface not listed here, gets a compile error rather than a runtime check.
 * Validate returns nothing, so its outcome cannot reach the caller through a return value. Adding
 * an overload here forces every implementer to add it as well.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Validators;

public interface IValidator
{
	/// <summary>
	/// If an argument's static type implements two listed interfaces and neither derives from the
	/// other, the call is ambiguous; cast to the interface whose rules you want applied.
	/// </summary>
	void Validate(IBaseSyntheticNodeTestResultsData entity);
	void Validate(IBaseWaterfallMetric entity);
	void Validate(IBaseZoneData entity);
	void Validate(IDivisionGlobalVariableDataContract entity);
	void Validate(IDnsTraceData entity);
	void Validate(IDnsTraceDataLevel entity);
	void Validate(IDnsTraceDataLevelGroup entity);
	void Validate(IDnsTraceDataLevelGroupItem entity);
	void Validate(IDnsTraceDataLevelGroupStats entity);
	void Validate(IDnsTraceResponseData entity);
	void Validate(IDnsTraceResponseRecordAnswer entity);
	void Validate(IDnsTraceResponseRecordQuery entity);
	void Validate(IFeederAlertGroupItem entity);
	void Validate(IFeederAssociatedApplicationVersion entity);
	void Validate(IFeederAssociatedRequestHeaderFlyweight entity);
	void Validate(IFeederAuthentication entity);
	void Validate(IFeederBandwidthThrottleSettings entity);
	void Validate(IFeederContentZoneDataContract entity);
	void Validate(IFeederContentZoneRuleDataContract entity);
	void Validate(IFeederCustomTestDataElementFlyweight entity);
	void Validate(IFeederFileReference entity);
	void Validate(IFeederHostCollectionBlacklistDataContract entity);
	void Validate(IFeederLabel entity);
	void Validate(IFeederLabelValue entity);
	void Validate(IFeederProxyConfig entity);
	void Validate(IFeederRouterHostContainerDataContract entity);
	void Validate(IFeederRouterHostDataContract entity);
	void Validate(IFeederRouterHostPatternDataContract entity);
	void Validate(IFeederSyntheticMonitorSet entity);
	void Validate(IFileReferenceData entity);
	void Validate(IGlobalVariableDataContract entity);
	void Validate(IHostFailureData entity);
	void Validate(IHostFailureDataItem entity);
	void Validate(IIpRangeRouterHostIndexDataContract entity);
	void Validate(IIResultsData entity);
	void Validate(IMiniHarEntry entity);
	void Validate(IMiniHarLog entity);
	void Validate(INodeToNodeInfo entity);
	void Validate(IPingData entity);
	void Validate(IPingProbeContainer entity);
	void Validate(IPingProbeData entity);
	void Validate(IPingProbeFailureData entity);
	void Validate(IPingProbeGroupData entity);
	/// <summary>
	/// A value whose static type is exactly IPrimaryBaseSyntheticNodeTestResultsData binds to this
	/// overload, not to the IBaseSyntheticNodeTestResultsData one above.
	/// </summary>
	void Validate(IPrimaryBaseSyntheticNodeTestResultsData entity);
	void Validate(IResults entity);
	void Validate(IScheduleServerResponseData entity);
	void Validate(ISyntheticAgentLicenseRequestData entity);
	void Validate(ISyntheticAgentLicenseResponseData entity);
	void Validate(ISyntheticNodeConfigurationApplicationTypeVersionsData entity);
	void Validate(ISyntheticNodeConfigurationData entity);
	void Validate(ISyntheticNodeContentZoneData entity);
	void Validate(ISyntheticNodeContentZoneDictionary entity);
	void Validate(ISyntheticNodeCookieDictionary entity);
	void Validate(ISyntheticNodeCookieDictionaryFlyweight entity);
	void Validate(ISyntheticNodeCookieMetric entity);
	void Validate(ISyntheticNodeCookieMetricFlyweight entity);
	void Validate(ISyntheticNodeCustomTestDataElementContainer entity);
	void Validate(ISyntheticNodeCustomTestDataElementDimension entity);
	void Validate(ISyntheticNodeCustomTestDataElementMetric entity);
	void Validate(ISyntheticNodeHostCollectionData entity);
	void Validate(ISyntheticNodeHostCollectionDictionary entity);
	void Validate(ISyntheticNodeSingleObjectTestResultsData entity);
	void Validate(ISyntheticNodeTest entity);
	void Validate(ISyntheticNodeTriggeredAlertBottleneckData entity);
	void Validate(ISyntheticNodeTriggeredAlertGroupItemData entity);
	void Validate(ISyntheticNodeWaterfallMetric entity);
	void Validate(ITraceRouteData entity);
	void Validate(IUrlCompact entity);
	void Validate(IWebPageTestMachineDiagnostics entity);
	void Validate(IWebPageTestQueueOld entity);
	void Validate(IWebPageTestRunData entity);
    /// <summary>
    /// Only the read-only wifi interface has an overload here; a value typed as IWifiDataMutable
    /// matches none of them.
    /// </summary>
    void Validate(IWifiData entity);
}
