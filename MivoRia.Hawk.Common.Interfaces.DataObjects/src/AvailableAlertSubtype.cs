using System;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Notify when a specific test might not be working properly
    /// </summary>
    public enum AvailableAlertSubtype : ushort
    {
        /// <summary>
        /// Specify when no subtype is available or required
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        None = 0,

        #region Byte Length Alerts (1-9)
        /// <summary>
        /// Notify when page request retries exceeds a specified limit
        /// </summary>
        [Display(Name = "ByteLength", ResourceType = typeof(LocalizedStrings))]
        ByteLengthPage = 1,

        /// <summary>
        /// Notify when total page request retries exceeds a specified limit
        /// </summary>
        [Display(Name = "Page", ResourceType = typeof(LocalizedStrings))]
        ByteLengthTotalPage = 2,

        /// <summary>
        /// Notify when the size of the page response exceeds a specified limit
        /// </summary>
        [Display(Name = "FileSize", ResourceType = typeof(LocalizedStrings))]
        ByteLengthPageResponseContent = 3,

        #endregion

        #region Content Match Alerts 10-19
        /// <summary>
        /// Notify when the content match test does not succeed
        /// </summary>
        [Display(Name = "RegularExpression", ResourceType = typeof(LocalizedStrings))]
        ContentMatchRegularExpression = 10,

        /// <summary>
        /// Notify when the content file has changed significantly from the last retrieval
        /// </summary>
        [Display(Name = "CompareToPrevious", ResourceType = typeof(LocalizedStrings))]
        ContentMatchLastCheckedFile = 11,

        /// <summary>
        /// Notify when the content file has changed significantly from the uploaded file
        /// </summary>
        [Display(Name = "CompareToFile", ResourceType = typeof(LocalizedStrings))]
        ContentMatchUploadedFile = 12,

        /// <summary>
        /// Notify when the content match test does not succeed
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        ContentMatchRegularExpressionWithNumericCheck = 13,

        /// <summary>
        /// Notify when the content match test does not succeed
        /// </summary>
        [Display(Name = "ResponseCode", ResourceType = typeof(LocalizedStrings))]
        ContentMatchHttpResponseCode = 14,

        /// <summary>
        /// Notify when the content match test does not succeed
        /// </summary>
        [Display(Name = "ResponseHeaders", ResourceType = typeof(LocalizedStrings))]
        ContentMatchHttpResponseHeaders = 15,

        /// <summary>
        /// Notify when the mac address has changed unexpected
        /// </summary>
        [Display(Name = "MacAddress", ResourceType = typeof(LocalizedStrings))]
        ContentMatchMacAddressChanged = 16,
        #endregion

        #region Host Failure Alerts
        /// <summary>
        /// Notify when a client failure occurs
        /// </summary>
        [Display(Name = "Any", ResourceType = typeof(LocalizedStrings))]
        HostFailureAny = 20,

        /// <summary>
        /// Notify when a client DNS failure occurs
        /// </summary>
        [Display(Name = "Dns", ResourceType = typeof(LocalizedStrings))]
        HostFailureDns = 21,

        /// <summary>
        /// Notify when a client connection failure occurs
        /// </summary>
        [Display(Name = "Connection", ResourceType = typeof(LocalizedStrings))]
        HostFailureConnection = 22,

        /// <summary>
        /// Notify when a client response failure occurs
        /// </summary>
        [Display(Name = "Response", ResourceType = typeof(LocalizedStrings))]
        HostFailureResponse = 23,

        #endregion

        #region Http Header Match Alerts
        /// <summary>
        /// Header-match subtypes use the 30-35 block, between the host failure block (20-23) and
        /// the tag failure block (40-45). Each alert family owns its own block of tens, so a new
        /// member belongs inside its family's block, not at the end of the enum. The Display name
        /// "Connection" is also used by HostFailureConnection and PageFailureConnection. Display
        /// names are therefore not unique, and a member must be found by its numeric value or
        /// member name, never by its label.
        /// </summary>
        [Display(Name = "Connection", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchConnection = 30,

        /// <summary>
        /// The numeric value is what identifies the subtype. A member can be renamed without
        /// changing its value, but giving it a new number changes the meaning of any integer
        /// already held for the old one.
        /// </summary>
        [Display(Name = "ContentType", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchContentType = 31,

        /// <summary>
        /// The backing type is ushort, so the Display attribute only supplies the label key looked
        /// up through LocalizedStrings. Adding a member means adding a matching resource key, or
        /// the label cannot be resolved from that type.
        /// </summary>
        [Display(Name = "Custom", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchCustom = 32,

        /// <summary>
        /// Members in this block carry no summary of their own, so the Display key is the only
        /// description attached to them in this file.
        /// </summary>
        [Display(Name = "Encoding", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchEncoding = 33,

        /// <summary>
        /// The Display name "Redirect" is also used by ResponseTimeRedirect (67). Code that groups
        /// or filters by label will treat the header redirect check and the redirect timing check
        /// as one, so compare the enum values themselves.
        /// </summary>
        [Display(Name = "Redirect", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchRedirect = 34,

        /// <summary>
        /// This block ends at 35, leaving 36-39 free within the header-match range before the tag
        /// failure block starts at 40.
        /// </summary>
        [Display(Name = "Version", ResourceType = typeof(LocalizedStrings))]
        HttpHeaderMatchVersion = 35,
        #endregion

        #region Tag Failure Alerts (40-49)
        /// <summary>
        /// Notify when the source code for the page has never been downloaded / finished downloading resulting in an unknown tag error
        /// </summary>
        [Display(Name = "Unknown", ResourceType = typeof(LocalizedStrings))]
        TagFailureUnknown = 40,

        /// <summary>
        /// Notify when a test page web page IFrames fail to download
        /// </summary>
        [Display(Name = "Iframes", ResourceType = typeof(LocalizedStrings))]
        TagFailureIFrames = 41,

        /// <summary>
        /// Notify when a test web page images fail to download
        /// </summary>
        [Display(Name = "Images", ResourceType = typeof(LocalizedStrings))]
        TagFailureImages = 42,

        /// <summary>
        /// Notify when a test web page links or stylesheets fail to download
        /// </summary>
        [Display(Name = "StyleSheets", ResourceType = typeof(LocalizedStrings))]
        TagFailureLinks = 43,

        /// <summary>
        /// Notify when a test web page scripts fail to download
        /// </summary>
        [Display(Name = "Scripts", ResourceType = typeof(LocalizedStrings))]
        TagFailureScripts = 44,

        /// <summary>
        /// Notify when a test web page AJAX calls fail to execute
        /// </summary>
        [Display(Name = "XMLHttpRequest", ResourceType = typeof(LocalizedStrings))]
        TagFailureXhr = 45,
        #endregion

        #region Response Time Alerts (50-69)
        /// <summary>
        /// Notify when DNS lookup time exceeds a specified limit
        /// </summary>
        [Display(Name = "Dns", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeDns = 50,

        /// <summary>
        /// Notify when TCP connection time exceeds a specified limit
        /// </summary>
        [Display(Name = "Connect", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeConnect = 51,

        /// <summary>
        /// Notify when SEND request time exceeds a specified limit
        /// </summary>
        [Display(Name = "Send", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeSend = 52,

        /// <summary>
        /// Notify when response wait time exceeds a specified limit
        /// </summary>
        [Display(Name = "Wait", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeWait = 53,

        /// <summary>
        /// Notify when contents load time exceeds a specified limit
        /// </summary>
        [Display(Name = "Load", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeReceive = 54,

        /// <summary>
        /// Notify when time to first byte exceeds a specified limit
        /// </summary>
        [Display(Name = "TimeToFirstByte", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeTimeToFirstByte = 55,

        /// <summary>
        /// Notify when waterfall chart time exceeds a specified limit
        /// </summary>
        [Display(Name = "PageLoad", ResourceType = typeof(LocalizedStrings))]
        ResponseTimePageLoad = 56,

        /// <summary>
        /// Notify when contents load time exceeds a specified limit
        /// </summary>
        [Display(Name = "ContentLoad", ResourceType = typeof(LocalizedStrings))]
        ResponseTimePageElementsLoad = 57,

        /// <summary>
        /// Notify when Total Page Load time exceeds a specified limit
        /// </summary>
        [Display(Name = "Response", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeTotalPageLoad = 58,

        /// <summary>
        /// Notify when Total Page Elements Load time exceeds a specified limit
        /// </summary>
        [Display(Name = "TestTime", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeTotalPageElementsLoad = 59,

        /// <summary>
        /// Notify when Time Waiting exceeds a specified limit
        /// </summary>
        [Display(Name = "DoNotUse", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeTotalPageBlocked = 60,

        /// <summary>
        /// Notify when waterfall chart time exceeds a specified limit
        /// </summary>
        [Display(Name = "DomLoad", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeDomLoad = 61,

        /// <summary>
        /// Notify when waterfall chart time exceeds a specified limit
        /// </summary>
        [Display(Name = "PerceivedPageLoad", ResourceType = typeof(LocalizedStrings))]
        ResponseTimePerceivedPageLoad = 62,

        /// <summary>
        /// Notify when Total Page Load time exceeds limit for non-cached object
        /// </summary>
        [Display(Name = "TestTimeWithSuspect", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeTotalPageLoadWithObjectCulprit = 63,

        /// <summary>
        /// Notify when Server Response time exceeds a specified limit
        /// </summary>
        [Display(Name = "ServerResponse", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeServerResponse = 64,

        /// <summary>
        /// FTP Delete response time exceeds a specified limit - DEPRECATED
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeFtpDelete = 65,

        /// <summary>
        /// Notify when Document Complete Load time exceeds a specified limit
        /// </summary>
        [Display(Name = "DocumentComplete", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeDocumentComplete = 66,

        /// <summary>
        /// Notify when Redirect time exceeds a specified limit
        /// </summary>
        [Display(Name = "Redirect", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeRedirect = 67,

        /// <summary>
        /// Notify when SSL time exceeds a specified limit
        /// </summary>
        [Display(Name = "Ssl", ResourceType = typeof(LocalizedStrings))]
        ResponseTimeSsl = 68,
        #endregion

        #region Traffic Alerts (70-79)
        /// <summary>
        /// Notify when the rate of page views exceeds a specified limit
        /// </summary>
        [Display(Name = "PageViews", ResourceType = typeof(LocalizedStrings))]
        TrafficPageViews = 70,

        /// <summary>
        /// Notify when the rate of unique visits exceeds a specified limit
        /// </summary>
        [Display(Name = "UniqueVisits", ResourceType = typeof(LocalizedStrings))]
        TrafficUniqueSessions = 71,

        /// <summary>
        /// Notify when the rate of unique users exceeds a specified limit
        /// </summary>
        [Display(Name = "UniqueUser", ResourceType = typeof(LocalizedStrings))]
        TrafficUniqueUsers = 72,
        #endregion

        #region Page Failure Alerts  (80-89)
        /// <summary>
        /// Notify when any test type failure occurs
        /// </summary>
        [Display(Name = "Any", ResourceType = typeof(LocalizedStrings))]
        PageFailureAny = 80,

        /// <summary>
        /// Notify when a DNS failure occurs
        /// </summary>
        [Display(Name = "Dns", ResourceType = typeof(LocalizedStrings))]
        PageFailureDns = 81,

        /// <summary>
        /// Notify when a connection failure occurs
        /// </summary>
        [Display(Name = "Connection", ResourceType = typeof(LocalizedStrings))]
        PageFailureConnection = 82,

        /// <summary>
        /// Notify when a response failure occurs
        /// </summary>
        [Display(Name = "Response", ResourceType = typeof(LocalizedStrings))]
        PageFailureResponse = 83,

        /// <summary>
        /// Notify when a ssl failure occurs
        /// </summary>
        [Display(Name = "Ssl", ResourceType = typeof(LocalizedStrings))]
        PageFailureSsl = 84,

        /// <summary>
        /// Notify when OTHER failures for example: script or xhr failures etc.occur
        /// </summary>
        [Display(Name = "Other", ResourceType = typeof(LocalizedStrings))]
        PageFailureOther = 85,
        #endregion

        #region Custom Data (90-99)
        /// <summary>
        /// Notify when tracepoint match fails
        /// </summary>
        [Display(Name = "Tracepoints", ResourceType = typeof(LocalizedStrings))]
        CustomTestDataDimension = 90,

        /// <summary>
        /// Notify when a indicator fails
        /// </summary>
        [Display(Name = "Indicators", ResourceType = typeof(LocalizedStrings))]
        CustomTestDataMetric = 91,
        #endregion

        #region Ping alerts
        /// <summary>
        /// Notify when the avg round trip time exceeded some range.
        /// </summary>
        [Display(Name = "PingRtt", ResourceType = typeof(LocalizedStrings))]
        PingRoundTripTimeAvg = 100,

        /// <summary>
        /// Notify when the packet loss precentage exceeded some range.
        /// </summary>
        [Display(Name = "PingPacketLoss", ResourceType = typeof(LocalizedStrings))]
        PingPacketLoss = 101,

        /// <summary>
        /// Notify when the ping jitter exceeded some range.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        PingJitter = 102,
        #endregion

        #region Requests alerts
        /// <summary>
        /// Notify when number of request objects exceeded some range.
        /// </summary>
        [Display(Name = "RequestsNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsObjects = 110,

        /// <summary>
        /// Notify when total number of hosts exceeded some range.
        /// </summary>
        [Display(Name = "HostsNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsHosts = 111,

        /// <summary>
        /// Notify when total number of connections exceeded some range.
        /// </summary>
        [Display(Name = "ConnectionsNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsConnections = 112,

        /// <summary>
        /// Notify when total number of redirects exceeded some range.
        /// </summary>
        [Display(Name = "RedirectsNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsRedirects = 113,

        /// <summary>
        /// Notify when total number of other requests not belonging to a specific content type exceeded some range.
        /// </summary>
        [Display(Name = "OtherNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeOther = 114,

        /// <summary>
        /// Notify when total number of image requests exceeded some range.
        /// </summary>
        [Display(Name = "ImagesNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeImage = 115,

        /// <summary>
        /// Notify when total number of script requests exceeded some range.
        /// </summary>
        [Display(Name = "ScriptsNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeScript = 116,

        /// <summary>
        /// Notify when total number of HTML requests exceeded some range.
        /// </summary>
        [Display(Name = "HtmlNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeHtml = 117,

        /// <summary>
        /// Notify when total number of CSS requests exceeded some range.
        /// </summary>
        [Display(Name = "CssNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeCss = 118,

        /// <summary>
        /// Notify when total number of XML requests exceeded some range.
        /// </summary>
        [Display(Name = "XmlNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeXml = 119,

        /// <summary>
        /// Notify when total number of flash requests exceeded some range.
        /// </summary>
        [Display(Name = "FlashNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeFlash = 120,

        /// <summary>
        /// Notify when total number of media requests exceeded some range.
        /// </summary>
        [Display(Name = "MediaNumber", ResourceType = typeof(LocalizedStrings))]
        RequestsContentTypeMedia = 121,
        #endregion        

        #region Content Zone Alerts
        /// <summary>
        /// Notify when the page response exceeds the response time range.
        /// </summary>
        [Display(Name = "PageResponse", ResourceType = typeof(LocalizedStrings))]
        ContentZoneStartToEndTime = 130,

        /// <summary>
        /// Notify when the bottleneck time exceeds the bottleneck time range.
        /// </summary>
        [Display(Name = "BottleneckTime", ResourceType = typeof(LocalizedStrings))]
        ContentZoneBottleneckTime = 131,

        /// <summary>
        /// Notify when the percentage of bottleneck time exceeds the bottleneck percentage range.
        /// </summary>
        [Display(Name = "BottleneckPercentage", ResourceType = typeof(LocalizedStrings))]
        ContentZoneBottleneckTimePct = 132,

        /// <summary>
        /// Notify when the number of requests exceeds the request range.
        /// </summary>
        [Display(Name = "RequestsNumber", ResourceType = typeof(LocalizedStrings))]
        ContentZoneRequests = 133,

        /// <summary>
        /// Notify when the number of failures exceeds the failure range.
        /// </summary>
        [Display(Name = "FailuresNumber", ResourceType = typeof(LocalizedStrings))]
        ContentZoneRequestFailures = 134,

        /// <summary>
        /// Notify when the total bytes downloaded exceeds the bytes downloaded range.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        ContentZoneResponseBytes = 135,

        /// <summary>
        /// Notify when the bytes downloaded by the test page exceeds the bytes downloaded range.
        /// </summary>
        [Display(Name = "SelfDownloadedBytes", ResourceType = typeof(LocalizedStrings))]
        ContentZoneResponseBytesSelf = 136,

        /// <summary>
        /// Notify when the percentage of bottleneck time caused by the test page exceeds the percentage range.
        /// </summary>
        [Display(Name = "SelfBottleneckPercent", ResourceType = typeof(LocalizedStrings))]
        ContentZoneBottleneckTimePctSelf = 137,

        /// <summary>
        /// Notify when the percentage of bottleneck time caused by third party objects exceeds the percentage range.
        /// </summary>
        [Display(Name = "ThirdPartyBottleneckPercent", ResourceType = typeof(LocalizedStrings))]
        ContentZoneBottleneckTimePctThirdParty = 138,
        #endregion

        #region Availability alert (140-143)
        /// <summary>
        /// Notify when the test fail.
        /// </summary>
        [Display(Name = "Test", ResourceType = typeof(LocalizedStrings))]
        AvailabilityPage = 140,

        /// <summary>
        /// Notify when the content match test fail.
        /// </summary>
        [Display(Name = "Content", ResourceType = typeof(LocalizedStrings))]
        AvailabilityContent = 141,

        /// <summary>
        /// Notify when the test fail.
        /// </summary>
        [Display(Name = "DownTimePercentage", ResourceType = typeof(LocalizedStrings))]
        AvailabilityDownTime = 142,

        /// <summary>
        /// Notify when a BGP VPN is down.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        ReachabilityBgp = 143,
        #endregion

        #region Address alert (150-152)
        /// <summary>
        /// Notify when the density less than configured range.
        /// </summary>
        [Display(Name = "TestUrl", ResourceType = typeof(LocalizedStrings))]
        AddressTestUrl = 150,

        /// <summary>
        /// Notify when the density less than configured range.
        /// </summary>
        [Display(Name = "ChildUrls", ResourceType = typeof(LocalizedStrings))]
        AddressChild = 151,

        /// <summary>
        /// Notify when the density less than configured range.
        /// </summary>
        [Display(Name = "AnyUrls", ResourceType = typeof(LocalizedStrings))]
        AddressPage = 152,
        #endregion

        #region Dns Alerts
        /// <summary>
        /// Represents General algorithm used for all high level DNS alerts
        /// </summary>
        [Display(Name = "DnsGeneral", ResourceType = typeof(LocalizedStrings))]
        DnsGeneral = 160,

        /// <summary>
        /// Represents general algorithm used for all high level DNS alerts
        /// </summary>
        [Display(Name = "DnsAnswer", ResourceType = typeof(LocalizedStrings))]
        DnsAnswer = 161,

        /// <summary>
        /// Represents a example Base algorithm used for all high level DNS alerts
        /// </summary>
        [Display(Name = "DnsAuthority", ResourceType = typeof(LocalizedStrings))]
        DnsAuthority = 162,

        /// <summary>
        /// Represents a Success Base algorithm used for all high level DNS alerts
        /// </summary>
        [Display(Name = "DnsAdditional", ResourceType = typeof(LocalizedStrings))]
        DnsAdditional = 163,
        #endregion

        #region Glimpse Alerts
        /// <summary>
        /// Notify when page views exceeds a specified limit
        /// </summary>
        [Display(Name = "PageViews", ResourceType = typeof(LocalizedStrings))]
        GlimpseCounterPageViews = 170,

        /// <summary>
        /// Notify when total bounces exceeds a specified limit
        /// </summary>
        [Display(Name = "Bounces", ResourceType = typeof(LocalizedStrings))]
        GlimpseCounterBounces = 171,

        /// <summary>
        /// Notify when conversions exceeds a specified limit
        /// </summary>
        [Display(Name = "Conversions", ResourceType = typeof(LocalizedStrings))]
        GlimpseCounterConversions = 172,

        /// <summary>
        /// Notify when visits exceeds a specified limit
        /// </summary>
        [Display(Name = "Visits", ResourceType = typeof(LocalizedStrings))]
        GlimpseCounterVisits = 173,

        /// <summary>
        /// Notify when bounce rate exceeds a specified limit or percentage
        /// </summary>
        [Display(Name = "BounceRate", ResourceType = typeof(LocalizedStrings))]
        GlimpseRateBounce = 180,

        /// <summary>
        /// Notify when conversion rate exceeds a specified limit or percentage
        /// </summary>
        [Display(Name = "ConversionRate", ResourceType = typeof(LocalizedStrings))]
        GlimpseRateConversion = 181,

        #endregion

        #region Path Alerts

        /// <summary>
        /// Notify when the amount of cities the test traverse exceeds a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        PathCities = 190,

        /// <summary>
        /// Notify when the amount of ASNs (Autonomous System Number) the test traverse exceeds a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        PathASNs = 191,

        /// <summary>
        /// Notify when the Speed Index exceeds a specified limit
        /// </summary>
        [Display(Name = "SpeedIndex", ResourceType = typeof(LocalizedStrings))]
        SpeedIndex = 192,

        /// <summary>
        /// Notify when the amount of counties the test traverse exceeds a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        PathCountries = 193,

        /// <summary>
        /// Notify when the amount of internet path hops the test traverse exceeds a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        PathHops = 194,

        /// <summary>
        /// Notify when the handshake time exceeds a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        HandshakeTime = 195,


        /// <summary>
        /// Notify when the certificate expiration time is within a specified limit
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        CertificateExpirationTime = 196,
        #endregion

        #region Wifi Alerts
        /// <summary>
        /// Notify when the wifi signal quality changes between a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        SignalQuality = 200,

        /// <summary>
        /// Notify when the wifi signal strength changes between a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        SignalStrength = 201,
        #endregion

        #region ASN Alerts
        /// <summary>
        /// Notify when a change in ASN path occurs to ping targets.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        AsnOrigin = 210,

        /// <summary>
        /// Notify when an unauthorized ASN matches state is a part of the ASN path that network requesters must use to reach a prefix.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        AsnMatch = 211,

        /// <summary>
        /// Notify when the penultimate ASN of the ASN path of the route to ping target(s) changes.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        AsnOriginNeighbor = 212,

        /// <summary>
        /// Notify when there are MOAS, sub-MOAS, or more specific prefix events in the network requesters to ping target(s) route.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        AsnPrefixMismatch = 213,
        #endregion

        #region Score Alerts
        /// <summary>
        /// Notify when Endpoint Experience Score is above or below a specified value.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        EndpointExperienceScore = 220,
        #endregion

        #region Internetweather Alerts
        /// <summary>
        /// Notify when internet outage occurs
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        InternetWeatherBenchmarkOutages = 230,

        /// <summary>
        /// This member sits in the internet weather block (230-233) although its name refers to
        /// transport ECN, and AvailableAlertType has a separate Ecn value (28). Its Display key
        /// "None" is the same one used by the None member (0) and several others, so these subtypes
        /// show the same label and can only be told apart by value.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        TransportEcnStatus = 231,

        /// <summary>
        /// Notify when internet outage score is greater than or equal to a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        InternetWeatherOutageScore = 232,

        /// <summary>
        /// Notify when outage on an isp is greater than or equal to a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        InternetWeatherIspOutageScore = 233,
        #endregion

        #region Tracing Alerts
        /// <summary>
        /// Notify when total response time between the nodes are outside of a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        TracingResponseTime = 240,

        /// <summary>
        /// Notify when total requests between the nodes are outside of a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        TracingRequests = 241,

        /// <summary>
        /// Notify when total request errors between the nodes are outside of a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        TracingErrors = 242,

        /// <summary>
        /// Notify when the tracing score between the nodes is outside of a specified range
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        TracingScore = 243,
        #endregion

        #region Division-Wide Alerts
        /// <summary>
        /// Notify when run rate exceeds allocated run rate by specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeRunRate = 250,

        /// <summary>
        /// Notify when node utilization exceeds allocated capacity by specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeUtilizationCapacity = 251,

        /// <summary>
        /// Notify when a complex fails by specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideComplex = 252,

        /// <summary>
        /// Notify when the ratio of BGP peers down reaches specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideBgpPeerStatus = 253,

        /// <summary>
        /// Notify when ratio of synthetic nodes offline reaches specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeOfflineStatus = 254,

        /// <summary>
        /// Notify when ratio of cpu utilization of synthetic nodes exceeds specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeUtilizationCpu = 255,

        /// <summary>
        /// Notify when ratio of disk utilization of synthetic nodes exceeds specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeUtilizationDisk = 256,

        /// <summary>
        /// Notify when ratio of memory utilization of synthetic nodes exceeds specified percentage
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        DivisionWideNodeUtilizationMemory = 257,
        #endregion

        #region SLO Alerts
        /// <summary>
        /// Notify when SLO Error Budget percent falls below a specified amount.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        SloBudget = 258,

        /// <summary>
        /// Notify when SLO Burn rate changes by a specified amount.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(LocalizedStrings))]
        SloBurnRate = 259,
        #endregion,
        // members the BackEndDataObjects code (022/084) uses
        AddressMatch = 260,
        AddressNotConnected = 261,
        AddressTraceLb = 262,
        Authentication = 263,
        AvailabilityAndConnectionAddress = 264,
        AvailabilityAndResponseTime = 265,
        BrowserOverheadTime = 266,
        BrowserRenderingTime = 267,
        ByteLength = 268,
        CommonTestPingPacketLoss = 269,
        CommonTestPingRoundTripTime = 270,
        Complete_CONN_KEEP_ALIVE = 271,
        Complete_Connect_Time = 272,
        Complete_Cont_Encoding = 273,
        Complete_Content_Regex = 274,
        Complete_Content_Text = 275,
        Complete_Content_Type = 276,
        Complete_DNS_Lookup_Time = 277,
        Complete_During_Transaction = 278,
        Complete_Elements_Load_Time = 279,
        Complete_First_Byte = 280,
        Complete_HTTP_Version = 281,
        Complete_Invalid_IP_Address = 282,
        Complete_Load_Time = 283,
        Complete_Location = 284,
        Complete_PageByteLengthMax = 285,
        Complete_PageByteLengthMin = 286,
        Complete_PageResponseContentByteLengthMin = 287,
        Complete_Page_Load_Time = 288,
        Complete_Receive_Time = 289,
        Complete_Redirect_Time = 290,
        Complete_ResponseHeaders = 291,
        Complete_ReturnCode = 292,
        Complete_SSL_Negotiation_Time = 293,
        Complete_Send_Time = 294,
        Complete_Server_Response_Time = 295,
        Complete_TTFB = 296,
        Complete_Wait_Time = 297,
        ConnectResponseTime = 298,
        ConnectTimeMSec = 299,
        Connection = 300,
        ConnectionTimeMSec = 301,
        Content = 302,
        ContentHashKey = 303,
        ContentHashSystem = 304,
        ContentMatch = 305,
        ContentMatchRegex = 306,
        ContentMatchType = 307,
        ContentMissing = 308,
        ContentNotExpected = 309,
        ContentNotMatchType = 310,
        ContentNumericHashKey = 311,
        ContentReceive = 312,
        CountConnections = 313,
        CountHosts = 314,
        CountItems = 315,
        CountRedirects = 316,
        CountRequestsCss = 317,
        CountRequestsFlash = 318,
        CountRequestsHtml = 319,
        CountRequestsImages = 320,
        CountRequestsMedia = 321,
        CountRequestsOther = 322,
        CountRequestsScript = 323,
        CountRequestsXHR = 324,
        DNSIPVersion = 325,
        DataContentAvailability = 326,
        DataPageAvailability = 327,
        Dns = 328,
        DnsResolveOverall = 329,
        DnsResponseTime = 330,
        DnsTimeMSec = 331,
        DnsTraceA4 = 332,
        DnsTraceA6 = 333,
        DnsTraceAaaa = 334,
        DnsTraceResponseAdditional = 335,
        DnsTraceResponseAnswer = 336,
        DnsTraceResponseAuthority = 337,
        DnsTraceRoundTrip = 338,
        DnsTraceServerA4 = 339,
        DnsTraceServerIp = 340,
        DocumentCompleteTimeMsec = 341,
        DomExecutionTime = 342,
        DomTimeMSec = 343,
        ErrorIMapCommand = 344,
        ErrorWarnings = 345,
        ExpectedConnectionToIpAddress = 346,
        FirstByte = 347,
        FtpConnectResponseTime = 348,
        FtpDelResponseTime = 349,
        FtpDirectoryListContentMatch = 350,
        FtpDirectoryNameListContentMatch = 351,
        FtpDnsResponseTime = 352,
        FtpFileNameListContentMatch = 353,
        FtpGetResponseTime = 354,
        FtpPutResponseTime = 355,
        FtpSizeResponseMinimum = 356,
        FtpSizeResponseTime = 357,
        Gzipped = 358,
        HttpRequestsBeyondThreshold = 122, // free values of the Requests and Page Failure groups: the alert keeps a byte subtype id
        HttpRequestsQuota = 123,
        ManualContent = 361,
        MatchOccurrences = 362,
        MqttConnect = 363,
        MqttContentMatchIn = 364,
        MqttContentMatchOut = 365,
        MqttDns = 366,
        MqttPublish = 367,
        MqttResponse = 368,
        MqttServerUnavailable = 369,
        MqttSubscribe = 370,
        NewRelicTracingErrors = 371,
        NewRelicTracingRequests = 372,
        NewRelicTracingResponseTime = 373,
        NewRelicTracingScore = 374,
        NoMatchOccurrences = 375,
        NodeExceptionDnsTime = 376,
        NodeSetupDnsTime = 377,
        NodeSetupTcpTime = 378,
        NtpDns = 379,
        NtpResponseContent = 380,
        NtpResponseTime = 381,
        NtpRoundTripDelay = 382,
        NtpRoundTripLoad = 383,
        NtpRoundTripNew = 384,
        OnLoad = 385,
        OnLoadExecutionTime = 386,
        OnLoadStatusCode = 387,
        PageContentContainsString = 388,
        PageContentDoesNotContainString = 389,
        PageContentTooSmallBytes = 390,
        PageContentXPathExists = 391,
        PageFailure = 392,
        PageTimedOut = 86,
        PageTotalTimeMsec = 394,
        PortTcpConnectTime = 395,
        PortTcpDnsTime = 396,
        PortTcpGlobalTime = 397,
        PortTcpReceiveTime = 398,
        PortTcpSendTime = 399,
        PortTcpServerResponseTime = 400,
        PortTcpSslTime = 401,
        PortTcpTimeToFirstByte = 402,
        PortTcpTotalTimeToReceive = 403,
        PortTcpWaitTime = 404,
        Redirect = 405,
        RedirectionAddress = 406,
        RegionalPerformanceMonitoring = 407,
        Request = 408,
        Response = 409,
        ResponseTime = 410,
        ResponseTimeClient = 411,
        ResponseTimeContentLoad = 412,
        ResponseTimeFirstByte = 413,
        ResponseTimeLoad = 414,
        ResponseTimeMSec = 415,
        ResponseTimeResponse = 416,
        ResponseTimeTransaction = 417,
        Send = 418,
        SendTimeMSEc = 419,
        Ssl = 420,
        SslCertificateExpiration = 421,
        SslCipherHasWeakEncryption = 422,
        SslServerCertificateTimeout = 423,
        StartPage = 424,
        StartPageStatusCode = 425,
        TagCommand = 426,
        TagCount = 427,
        TagLatency = 428,
        TagPage = 429,
        TagTimeSeries = 430,
        TierBottleneck = 431,
        TraceRouteAsn = 432,
        TraceRouteAsnPath = 433,
        TraceRouteAsnPreviousHopPath = 434,
        TraceRouteDistinct = 435,
        TraceRouteDistinctAsn = 436,
        TraceRouteDistinctCity = 437,
        TraceRouteDistinctCountry = 438,
        TransactionBlacklistedTagTypeCss = 439,
        TransactionBlacklistedTagTypeIFrame = 440,
        TransactionBlacklistedTagTypeImage = 441,
        TransactionBlacklistedTagTypeMainPage = 442,
        TransactionBlacklistedTagTypeMedia = 443,
        TransactionBlacklistedTagTypeScript = 444,
        TransactionBlacklistedTagTypeUndefined = 445,
        TransactionBlacklistedTagTypeWebPage = 446,
        Transaction_Total_Time = 447,
        Uncached = 448,
        Unknown = 449,
        UserVisibleHtmlContentComposeTime = 450,
        Wait = 451,
        WaitTimeMSec = 452,
        WifiSignalQuality = 453,
        WifiSignalStrength = 454,
        ZoneBlockTime = 455,
        ZoneBlockTimePct = 456,
        ZoneBlockingTimePct = 457,
        ZoneBlockingTimePctThirdParty = 458,
        ZoneCountRequestFailures = 459,
        ZoneCountRequests = 460,
        ZoneCountResponseBytes = 461,
        ZoneCountResponseBytesSelf = 462,
        ZoneTimeFirst = 463,
        // names used by the Hawk synthetic library (009)
        NonBrowserSuccessRate = 464, EmulatedResult = 465
    }

}
