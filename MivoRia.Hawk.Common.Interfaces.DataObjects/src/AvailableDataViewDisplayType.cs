/*
 * Data view display codes are explicit from 0 to 18 with no gaps. The country views,
 * BgpRpkiCountry to BgpTableCountry at 16 to 18, follow the base BGP views at 10 to 15.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableDataViewDisplayType
{
None = 0,
Sla = 1,
Overview = 2,
DefaultDashboard = 3,
RumReport = 4,
EndpointDetail = 5,
Endpoint50WorstPerformingDevices = 6,
Endpoint50WorstPerformingDevicesPerLocation = 7,
Endpoint50WorstPerformingDevicesPerTest = 8 ,
EndpointDeviceBilling = 9,
BgpRpki = 10, 
BgpHeatMap = 11, 
BgpTable = 12, 
BgpOriginsAsnNeighbor = 13, 
BgpOriginsTestBgxPrefix = 14,
BgpOriginsTable = 15,
BgpRpkiCountry = 16,
BgpHeatMapCountry = 17,
BgpTableCountry = 18
}
}
