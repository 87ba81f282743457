/*
 * Spotlight kinds with explicit values 1–15; no member is 0, so a default-initialized value
 * matches none of them.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSpotlightType
    {
        SyntheticDowntime = 1,
        SyntheticTrendShift = 2,
        EndpointAddressChange = 3,
        EndpointWifiChange = 4,
        EndpointDeviceMetricChange = 5,
        EndpointOfflineChange = 6,
        EndpointHighUtilization = 7,
        EndpointAppSlowness = 8,
        EndpointErrors = 9,
        WebPageTestMetricTrendShift = 10,
        InternetWeatherSyntheticDowntime = 11,
        RumTrendShift = 12,
        NetworkOutage = 13,
        SmartboardRca = 14,
        RumMobileTrendshift = 15
    }
}
