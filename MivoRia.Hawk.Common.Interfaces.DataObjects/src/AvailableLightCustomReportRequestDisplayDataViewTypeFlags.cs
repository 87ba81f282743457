namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Not marked [Flags], and values are ordinals. 1 to 8 are implicit, 9 is skipped, and BGP
    /// values start explicitly at 10.
    /// </summary>
    public enum AvailableLightCustomReportRequestDisplayDataViewTypeFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None=0,

        /// <summary>
        /// Sla.
        /// </summary>
        SLA=1,

        /// <summary>
        /// Overview.
        /// </summary>
        Overview,

        /// <summary>
        /// DefaultDashboard.
        /// </summary>
        DefaultDashboard,

        /// <summary>
        /// RumReport.
        /// </summary>
        RumReport,

        /// <summary>
        /// EndpointDetail.
        /// </summary>
        EndpointDetail,

        /// <summary>
        /// EndpointDevices.
        /// </summary>
        EndpointDevices,

        /// <summary>
        /// EndpointDevicesPerLocation.
        /// </summary>
        EndpointDevicesPerLocation,

        /// <summary>
        /// EndpointDevicesPerTest.
        /// </summary>
        EndpointDevicesPerTest,

        /// <summary>
        /// BGPOverviewRPKIData.
        /// </summary>
        BGPOverviewRPKIData = 10,

        /// <summary>
        /// BGPOverviewPerformanceHeatmapData.
        /// </summary>
        BGPOverviewPerformanceHeatmapData,

        /// <summary>
        /// BGPOverviewPerformanceTableData.
        /// </summary>
        BGPOverviewPerformanceTableData,

        /// <summary>
        /// BGPOriginsAsnNeighbor.
        /// </summary>
        BGPOriginsAsnNeighbor,

        /// <summary>
        /// BGPOriginsTestBGPPrefix.
        /// </summary>
        BGPOriginsTestBGPPrefix,

        /// <summary>
        /// BGPOriginsTable.
        /// </summary>
        BGPOriginsTable,

        /// <summary>
        /// BGPRPKICountry.
        /// </summary>
        BGPRPKICountry,

        /// <summary>
        /// BGPHeatmapCountry.
        /// </summary>
        BGPHeatmapCountry,

        /// <summary>
        /// BGPTableCountry.
        /// </summary>
        BGPTableCountry,
    }
}
