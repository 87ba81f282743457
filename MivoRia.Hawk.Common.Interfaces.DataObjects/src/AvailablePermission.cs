/*
 * Lists the permissions grouped by region. All values are implicit except one explicit jump, so
 * each member's number depends on its position.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePermission
    {
        /// <summary>
        /// None is 0 and the rest count up from 1 in the order written. One member inserted above
        /// ManageInstanceLicenseKey shifts every number down to it; a second would give it 36, the
        /// value of ManageTestTemplatesForSystem.
        /// </summary>
        None,
        #region Contact Group Related
        ManageChartTemplates,
        ManageContactGroups,
        ManageContacts,
        #endregion
        #region Test Related
        ManageSchedules,
        ManageTests,
        #endregion
        #region User Role Related
        ManageUserRoles,
        #endregion
        #region Entity Related
        ManageDivisionsForClient,
        ManageDivisionsForReseller,
        ManageDivisionsForSystem,
        ManageClientsForReseller,
        ManageClientsForSystem,
        ManageResellersForSystem,
        #endregion
        #region Incident Related
        ManageIncidents,
        #endregion
        #region Miscellaneous
        ManageSettings,
        #endregion 
        #region Reports
        ManageReports,
        ManageReportTemplates,
        ManageFavoriteCharts,
        #endregion
        #region Dashboards
        ManageDashboards,
        #endregion
        #region Account
        ManageAccountProperties,
        ManageAPI,
        #endregion
        #region Glimpse
        ManageGlimpse,
        #endregion
        #region Nodes
        ManageNodeGroups,
        ManageNodesAndInstancesForSystem,
        ManageEnterpriseNodesAndInstancesForClient,
        ManageEnterpriseNodesAndInstancesForDivision,
        #endregion
        #region Visualization
        ManageVisualizationForSystem,
        ManageVisualization,
        ViewEnterpriseNodes,
        #endregion
        #region SSO
        ManageSingleSignOnForSystem,
        ManageSingleSignOnForClient,
        #endregion       
        #region Instant Test
        ManageInstantTests,
        #endregion
        #region Operation Spend Limit Related
        ManagePointsAllocation,
        #endregion
        #region SLA Data Classification Related
        ManageSLADataClassification,
        #endregion
        /// <summary>
        /// Sits outside any region and takes value 34.
        /// </summary>
        ManageInstanceLicenseKey,
        #region Test Template Related
        /// <summary>
        /// Set to 36 explicitly, so 35 is never assigned; the members after it continue from 37 to
        /// ManageTracing at 43.
        /// </summary>
        ManageTestTemplatesForSystem = 36,
        ManageTestTemplatesForClient,
        #endregion
        #region Endpoint Related
        ManageEndpoint,
        ManageEndpointInstantTests,
        #endregion
        #region Test Template Related
        /// <summary>
        /// A second Test Template region; because its member comes after the endpoint ones, it
        /// takes 40 rather than a number next to the other template permissions.
        /// </summary>
        ManageTestTemplatesForDivision,
        #endregion
        #region SLO Related
        ManageSLOs,
        #endregion
        ManageServices,
        ManageTracing,
    }
}
