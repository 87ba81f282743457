/*
 * Maps each entity name to an integer, one member per entity interface name used in this project.
 * Several members share -1 and several share 1 or 2; equal enum values compare equal, so turning a
 * number back into a name can't tell which member was meant.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
	public enum HawkEntityVersions
	{
		DivisionGlobalVariableDataContract = -1,

		FeederAlertGroupItem = 23,

		FeederAssociatedApplicationVersion = 2,

		FeederAssociatedRequestHeaderFlyweight = 4,

		FeederAuthentication = 2,

		FeederBandwidthThrottleSettings = 2,

		FeederContentZoneDataContract = -1,

		FeederContentZoneRuleDataContract = -1,

		FeederCustomTestDataElementFlyweight = 3,

		FeederFileReference = 3,

		FeederHostCollectionBlacklistDataContract = -1,

		FeederLabel = 1,

		FeederRouterHostContainerDataContract = -1,

		FeederRouterHostDataContract = -1,

		FeederRouterHostPatternDataContract = -1,

		FeederSyntheticMonitorSet = 2,

		FileReferenceData = 1,

		GlobalVariableDataContract = -1,

		IpRangeRouterHostIndexDataContract = -1,

		MiniHarEntry = 2,

		MiniHarLog = 2,

		SyntheticAgentLicenseRequestData = 1,

		SyntheticAgentLicenseResponseData = 1,

		SyntheticNodeConfigurationApplicationTypeVersionsData = 1,

		SyntheticNodeConfigurationData = 13,

		SyntheticNodeTest = 45
	}
}
