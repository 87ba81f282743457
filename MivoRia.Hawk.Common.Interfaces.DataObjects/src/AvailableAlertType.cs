/*
 * Declares the int-backed alert categories, each with an explicit value so that stored or
 * transmitted numbers keep their meaning. The values run from 0 to 69 without gaps.
 * PingNonBrowserResult reuses Ping's value, so the number 12 maps back to a single underlying
 * category.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents the available alert types.
    /// </summary>
    public enum AvailableAlertType : int
    {
        /// <summary>
        /// Zero is also the value any default-initialised field of this type holds, so an unset
        /// alert reads as None.
        /// </summary>
        None = 0,
        Exits = 1,
        ByteLength = 2,
        ContentMatch = 3,
        HostFailure = 4,
        HttpHeaderMatch = 5,
        TagFailure = 6,
        ResponseTime = 7,
        Traffic = 8,
        PageFailure = 9,
        CustomTestData = 10,
        ScriptFailure = 11,
        /// <summary>
        /// PingNonBrowserResult shares this value, so a switch cannot list both names as separate
        /// cases.
        /// </summary>
        Ping = 12,
        Requests = 13,
        ContentZone = 14,
        Availability = 15,
        Address = 16,
        Dns = 17,
        GlimpseCounter = 18,
        GlimpseRate = 19,
        Path = 20,
        Score = 21,
        Wifi = 22,
        Asn = 23,
        WebPageTest = 24,
        Endpoint = 25,
        SyntheticExperienceScore = 26,
        InternetWeather = 27,
        Ecn = 28,
        Tracing = 29,
        DivisionWide = 30,
        Bgp = 31,
        Slo = 32,
        // members the BackEndDataObjects code (022/084) uses
        AVAILABILITY_AVERAGE_RESPONSE_TIME = 33,
        AVAILABILITY_PERCENTAGE = 34,
        ClientSideMonitor = 35,
        ContentAnalytics = 36,
        CustomTestAnalyticsEvent = 37,
        DNSAlert = 38,
        DivisionWideAggregatedV8 = 39,
        DivisionWideV1 = 40,
        DnsError = 41,
        DnsNodeAlert = 42,
        DnsRecordResolvesToNoIp = 43,
        DnsV6 = 44,
        DontRunOnSyntheticNode = 45,
        EmailNotification = 46,
        ErrorPageContent = 47,
        FingerprintCount = 48,
        FingerprintDeviation = 49,
        Focus = 50,
        Html = 51,
        HttpHeader = 52,
        IndividualProfile = 53,
        IntervalTimeSpan = 54,
        JsError = 55,
        Location = 56,
        NextGenMonitor = 57,
        NodeException = 58,
        NodeRemediated = 59,
        PageResponseCodes = 60,
        PageTimeout = 61,
        Request = 62,
        Response = 63,
        ServiceAlert = 64,
        TagPercentFailure = 65,
        TransactionError = 66,
        TransactionTimeout = 67,
        /// <summary>
        /// A new member given a value already in use becomes an alias of that member rather than a
        /// new category.
        /// </summary>
        Zone = 68,
        // names used by the Hawk synthetic library (009)
        PingNonBrowserResult = Ping, Emulated = 69
    }
}
