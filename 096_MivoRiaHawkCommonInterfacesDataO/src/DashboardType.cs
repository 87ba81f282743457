/*
 * Lists dashboard kinds; Custom is zero, so an unset DashboardType field reads as Custom.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum DashboardType
    {

        Custom = 0,

        Default = 1,

        SyntheticOverview = 2,

        EndpointMonitoringOverview = 3,

        BGPOverview = 4,

        InternetWeatherOverview = 5,

    }
}
