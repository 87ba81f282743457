/*
 * Spotlight kinds numbered from SyntheticDowntime = 1, implicitly up to RumMobileTrendshift = 15
 * and then explicitly from 16 to 29, so 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSpotlightType
    {
        SyntheticDowntime = 1,
        SyntheticTrendShift,
        EndpointAddressChange,
        EndpointWifiChange,
        EndpointDeviceMetricChange,
        EndpointOfflineChange,
        EndpointHighUtilization,
        EndpointAppSlowness,
        EndpointErrors,
        WebPageTestMetricTrendShift,
        InternetWeatherSyntheticDowntime,
        RumTrendShift,
        NetworkOutage,
        SmartboardRca,
        RumMobileTrendshift,
        // members the BackEndDataObjects code (022/084) uses
        ActiveFirewall = 16,
        ActiveGPOC = 17,
        App = 18,
        BGPIPChange = 19,
        Backbone = 20,
        CDNGPOC = 21,
        DNSSmoke = 22,
        Default = 23,
        HTTPSmoke = 24,
        RUMActiveGPOC = 25,
        RUMBackbone = 26,
        RootCause = 27,
        Undefined = 28,
        WebPerformance = 29
    }
}
