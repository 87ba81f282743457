namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Backbone is zero and so is the default; Any is an ordinary value, not a flag combination.
    /// </summary>
    public enum AvailableSyntheticNetworkType : int
    {
        Backbone = 0,
        LastMile = 1,
        Wireless = 2,
        Private = 3,
        Enterprise = 4,
        PublicCloud = 5,
        Any = 6,
        Bgp = 7,
        WebPageTest = 8,
        EnterpriseLight = 9,
        // members the BackEndDataObjects code (022/084) uses
        Agent = 10,
        All = 11,
        AllPrivate = 12,
        BroadbandOnly = 13,
        CLOUD = 14,
        Cellular = 15,
        DC_NODE = 16,
        EnterpriseCloud = 17,
        External = 18,
        ExternalBrowser = 19,
        Hyperfiber = 20,
        IPv6 = 21,
        None = 22,
        Original = 23,
        ROUTING = 24,
        RepresentativeWirelessOnly = 25,
        TRACE_ROUTE = 26,
        Unknown = 27,
        WiFi = 28,
        Wireless1G = 29,
        Wireless2G = 30,
        Wireless3G = 31,
        Wireless4G = 32,
        Wireless5G = 33,
        // names used by the Hawk synthetic library (009)
        Aircard = 34, Modem = 35, Satellite = 36
    }
}
