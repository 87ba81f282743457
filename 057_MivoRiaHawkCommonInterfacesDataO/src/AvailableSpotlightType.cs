namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Starts at 1, so 0 is not a valid spotlight type; append new types at the end.
    /// </summary>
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
        ActiveFirewall = 2,
        ActiveGPOC = 3,
        App = 4,
        BGPIPChange = 5,
        Backbone = 6,
        CDNGPOC = 7,
        DNSSmoke = 8,
        Default = 9,
        HTTPSmoke = 10,
        RUMActiveGPOC = 11,
        RUMBackbone = 12,
        RootCause = 13,
        Undefined = 14,
        WebPerformance = 15
    }
}
