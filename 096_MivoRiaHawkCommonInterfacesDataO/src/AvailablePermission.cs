/*
 * Named permissions numbered 1 to 37, with None at 0. Several come as scoped variants that differ
 * only by their suffix, such as ForClient, ForReseller, ForDivision and ForSystem, so checking one
 * scope does not cover the others.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePermission
    {
        None = 0,

        ManageChartTemplates = 1,
        ManageContactGroups = 2,
        ManageContacts = 3,
        ManageSchedules = 4,
        ManageTests = 5,
        ManageUserRoles = 6,

        /// <summary>
        /// Division management at three scopes, 7 to 9; clients follow at two scopes (10 and 11)
        /// and resellers at system scope only (12).
        /// </summary>
        ManageDivisionsForClient = 7,
        ManageDivisionsForReseller = 8,
        ManageDivisionsForSystem = 9,

        ManageClientsForReseller = 10,
        ManageClientsForSystem = 11,

        ManageResellersForSystem = 12,

        ManageIncidents = 13,
        ManageSettings = 14,
        ManageReports = 15,
        ManageReportTemplates = 16,
        ManageFavoriteCharts = 17,
        ManageDashboards = 18,
        ManageAccountProperties = 19,
        ManageAPI = 20,
        ManageGlimpse = 21,

        ManageNodeGroups = 22,

        ManageNodesAndInstancesForSystem = 23,

        ManageEnterpriseNodesAndInstancesForClient = 24,
        ManageEnterpriseNodesAndInstancesForDivision = 25,

        ManageVisualizationForSystem = 26,
        ManageVisualization = 27,

        ViewEnterpriseNodes = 28,

        ManageSingleSignOnForSystem = 29,
        ManageSingleSignOnForClient = 30,

        ManageInstantTests = 31,

        ManagePointsAllocation = 32,

        ManageSLADataClassification = 33,

        ManageInstanceLicenseKey = 34,

        ManagePricingCalculator = 35,

        /// <summary>
        /// Test template management at system scope (36) and client scope (37), the highest values.
        /// </summary>
        ManageTestTemplatesForSystem = 36,
        ManageTestTemplatesForClient = 37,
    }
}
