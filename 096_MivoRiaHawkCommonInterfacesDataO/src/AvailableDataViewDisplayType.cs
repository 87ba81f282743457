/*
 * Data view display kinds with implicit values: None is 0, the general and endpoint views run up
 * to EndpointDeviceBilling at 9, and the BGP views take 10–18.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableDataViewDisplayType
    {
        None,
        Sla,
        Overview,
        DefaultDashboard,
        RumReport,
        EndpointDetail,
        Endpoint50WorstPerformingDevices,
        Endpoint50WorstPerformingDevicesPerLocation,
        Endpoint50WorstPerformingDevicesPerTest,
        EndpointDeviceBilling,

        /// <summary>
        /// Values continue from 9, so a member inserted above this line renumbers every BGP view,
        /// ending at BgpTableCountry, which is 18.
        /// </summary>
        BgpRpki,
        BgpHeatMap,
        BgpTable,
        BgpOriginsAsnNeighbor,
        BgpOriginsTestBgxPrefix,
        BgpOriginsTable,
        BgpRpkiCountry,
        BgpHeatMapCountry,
        BgpTableCountry,
    }
}
