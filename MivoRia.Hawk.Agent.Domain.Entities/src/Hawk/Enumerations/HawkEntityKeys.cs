/*
 * Numeric keys for entity types. The declaration order does not follow the value order, and the
 * values 11 and 12 are unused.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum HawkEntityKeys
    {
        MiniHarEntry = 0,
        /// <summary>
        /// This shares the value 0 with MiniHarEntry, so the two are equal, and converting 0 to a
        /// name may give either.
        /// </summary>
        MiniHarLog = 0,
        FeederAssociatedApplicationVersion = 1,
        FeederAuthentication = 2,
        FeederAlertGroupItem = 3,
        FeederAssociatedRequestHeaderFlyweight = 4,
        FeederCustomTestDataElementFlyweight = 5,
        FeederFileReference = 6,
        FeederBandwidthThrottleSettings = 7,
        FeederSyntheticMonitorSet = 8,
        SyntheticNodeTest = 9,
        SyntheticNodeConfigurationData = 10,
        /// <summary>
        /// This is declared before 14 and 13, so the value order differs from the reading order
        /// here.
        /// </summary>
        SyntheticNodeConfigurationApplicationTypeVersionsData = 15,
        
        SyntheticAgentLicenseResponseData = 14,
        SyntheticAgentLicenseRequestData = 13,
        FeederContentZoneDataContract = 17,
        FeederContentZoneRuleDataContract = 18,

        DivisionGlobalVariableDataContract = 19,
        GlobalVariableDataContract = 20,
        FeederHostCollectionBlacklistDataContract = 21,
        FeederRouterHostContainerDataContract = 22,
        FeederRouterHostDataContract = 23,
        IpRangeRouterHostIndexDataContract = 24,
        FeederRouterHostPatternDataContract = 25,
        FeederLabel = 26,

        /// <summary>
        /// The value 16 is declared last, after 26.
        /// </summary>
        FileReferenceData = 16,
    }
}
