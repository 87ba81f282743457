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
    }
}
