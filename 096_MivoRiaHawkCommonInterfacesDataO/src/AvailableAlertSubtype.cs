/*
 * Enumerates alert subtypes, numbered in blocks of ten that the inline comments label by alert
 * family, with explicit values so stored numbers keep their meaning when members move. Each member
 * carries a DataAnnotations Display attribute whose ResourceType is LocalizedStrings.
 * DisplayAttribute.GetName then returns the value of the static LocalizedStrings property named by
 * Name. Because nameof is used, renaming or removing a resource property fails at compile time
 * instead of at lookup. Several members share one display name, so a label alone cannot be mapped
 * back to a single member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Values have gaps between blocks, for example 4 to 9 and 17 to 19. Enum.GetValues returns
    /// only declared members, but casting an arbitrary int such as 5 yields a value that
    /// Enum.IsDefined reports as undefined.
    /// </summary>
    public enum AvailableAlertSubtype
    {
        /// <summary>
        /// None is 0, the default of an uninitialized field; its None label is reused by eleven
        /// later members.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        None = 0,

        // ByteLength
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ByteLength))]
        ByteLengthPage = 1,

        /// <summary>
        /// ByteLengthPage (1) shows the ByteLength resource while ByteLengthTotalPage (2) shows
        /// Page, so labels do not mirror the member-name suffixes.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Page))]
        ByteLengthTotalPage = 2,

        /// <summary>
        /// 3 ends the ByteLength block; the ContentMatch block starts at 10.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.FileSize))]
        ByteLengthPageResponseContent = 3,

        // ContentMatch      
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.RegularExpression))]
        ContentMatchRegularExpression = 10,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.CompareToPrevious))]
        ContentMatchLastCheckedFile = 11,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.CompareToFile))]
        ContentMatchUploadedFile = 12,

        /// <summary>
        /// Value 13 shows the same None label as member 0, so code must tell them apart by value,
        /// not by display name.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        ContentMatchRegularExpressionWithNumericCheck = 13,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ResponseCode))]
        ContentMatchHttpResponseCode = 14,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ResponseHeaders))]
        ContentMatchHttpResponseHeaders = 15,

        /// <summary>
        /// 16 is the last ContentMatch value; 17 to 19 stay unassigned before HostFailure starts at
        /// 20.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.MacAddress))]
        ContentMatchMacAddressChanged = 16,

        // HostFailure       
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Any))]
        HostFailureAny = 20,

        /// <summary>
        /// The Dns label is shared by HostFailureDns (21), ResponseTimeDns (50) and PageFailureDns
        /// (81); the value range, not the label, tells which family is meant.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Dns))]
        HostFailureDns = 21,

        /// <summary>
        /// The Connection label is shared by HostFailureConnection (22), HttpHeaderMatchConnection
        /// (30) and PageFailureConnection (82).
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Connection))]
        HostFailureConnection = 22,

        /// <summary>
        /// The Response label appears on HostFailureResponse (23), ResponseTimeTotalPageLoad (58)
        /// and PageFailureResponse (83).
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Response))]
        HostFailureResponse = 23,

        // HttpHeaderMatch
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Connection))]
        HttpHeaderMatchConnection = 30,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ContentType))]
        HttpHeaderMatchContentType = 31,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Custom))]
        HttpHeaderMatchCustom = 32,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Encoding))]
        HttpHeaderMatchEncoding = 33,

        /// <summary>
        /// HttpHeaderMatchRedirect (34) and ResponseTimeRedirect (67) both resolve to the Redirect
        /// resource.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Redirect))]
        HttpHeaderMatchRedirect = 34,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Version))]
        HttpHeaderMatchVersion = 35,

        // TagFailure        
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Unknown))]
        TagFailureUnknown = 40,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Iframes))]
        TagFailureIFrames = 41,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Images))]
        TagFailureImages = 42,

        /// <summary>
        /// TagFailureLinks (43) is shown with the StyleSheets resource, so searching UI text for
        /// the member name will not find it.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.StyleSheets))]
        TagFailureLinks = 43,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Scripts))]
        TagFailureScripts = 44,

        /// <summary>
        /// 45 ends the TagFailure block; ResponseTime begins at 50.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.XMLHttpRequest))]
        TagFailureXhr = 45,

        // ResponseTime      
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Dns))]
        ResponseTimeDns = 50,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Connect))]
        ResponseTimeConnect = 51,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Send))]
        ResponseTimeSend = 52,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Wait))]
        ResponseTimeWait = 53,

        /// <summary>
        /// ResponseTimeReceive (54) is labeled with the Load resource.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Load))]
        ResponseTimeReceive = 54,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.TimeToFirstByte))]
        ResponseTimeTimeToFirstByte = 55,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PageLoad))]
        ResponseTimePageLoad = 56,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ContentLoad))]
        ResponseTimePageElementsLoad = 57,

        /// <summary>
        /// ResponseTimeTotalPageLoad (58) displays Response, and ResponseTimeTotalPageElementsLoad
        /// (59) below displays TestTime.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Response))]
        ResponseTimeTotalPageLoad = 58,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.TestTime))]
        ResponseTimeTotalPageElementsLoad = 59,

        /// <summary>
        /// The ResponseTime block runs past 59 into 60 to 68. Value / 10 gives 6 here, yet 60 to 68
        /// belong to ResponseTime like 50 to 59, so a family cannot be derived by dividing by ten.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DoNotUse))]
        ResponseTimeTotalPageBlocked = 60,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DomLoad))]
        ResponseTimeDomLoad = 61,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PerceivedPageLoad))]
        ResponseTimePerceivedPageLoad = 62,

        /// <summary>
        /// ResponseTimeTotalPageLoadWithObjectCulprit (63) uses the TestTimeWithSuspect resource,
        /// pairing with 59's TestTime label.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.TestTimeWithSuspect))]
        ResponseTimeTotalPageLoadWithObjectCulprit = 63,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ServerResponse))]
        ResponseTimeServerResponse = 64,

        /// <summary>
        /// ResponseTimeFtpDelete (65) shows the None label like member 0.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        ResponseTimeFtpDelete = 65,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DocumentComplete))]
        ResponseTimeDocumentComplete = 66,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Redirect))]
        ResponseTimeRedirect = 67,

        /// <summary>
        /// 68 is the last ResponseTime value; its Ssl label is shared with PageFailureSsl (84).
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Ssl))]
        ResponseTimeSsl = 68,

        // Traffic           
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PageViews))]
        TrafficPageViews = 70,

        /// <summary>
        /// TrafficUniqueSessions (71) displays the UniqueVisits resource.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.UniqueVisits))]
        TrafficUniqueSessions = 71,

        /// <summary>
        /// 72 closes the Traffic block; 73 to 79 are unassigned before PageFailure at 80.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.UniqueUser))]
        TrafficUniqueUsers = 72,

        // PageFailure       
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Any))]
        PageFailureAny = 80,

        /// <summary>
        /// PageFailureAny to PageFailureResponse (80 to 83) reuse the Any, Dns, Connection and
        /// Response labels of HostFailure 20 to 23, each exactly 60 higher.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Dns))]
        PageFailureDns = 81,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Connection))]
        PageFailureConnection = 82,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Response))]
        PageFailureResponse = 83,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Ssl))]
        PageFailureSsl = 84,

        /// <summary>
        /// 85 ends PageFailure; 86 to 89 are unassigned.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Other))]
        PageFailureOther = 85,

        // 90   CustomTestData
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Tracepoints))]
        CustomTestDataDimension = 90,

        /// <summary>
        /// CustomTestDataDimension (90) shows Tracepoints and CustomTestDataMetric (91) shows
        /// Indicators.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Indicators))]
        CustomTestDataMetric = 91,

        // 100  Ping
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PingRtt))]
        PingRoundTripTimeAvg = 100,

        /// <summary>
        /// 101 ends the Ping block; Requests starts at 110.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PingPacketLoss))]
        PingPacketLoss = 101,

        // 110  Requests
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.RequestsNumber))]
        RequestsObjects = 110,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.HostsNumber))]
        RequestsHosts = 111,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ConnectionsNumber))]
        RequestsConnections = 112,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.RedirectsNumber))]
        RequestsRedirects = 113,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.OtherNumber))]
        RequestsContentTypeOther = 114,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ImagesNumber))]
        RequestsContentTypeImage = 115,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ScriptsNumber))]
        RequestsContentTypeScript = 116,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.HtmlNumber))]
        RequestsContentTypeHtml = 117,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.CssNumber))]
        RequestsContentTypeCss = 118,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.XmlNumber))]
        RequestsContentTypeXml = 119,

        /// <summary>
        /// The Requests block extends to 121. Value / 10 gives 12 for RequestsContentTypeFlash and
        /// RequestsContentTypeMedia, though they belong with 110 to 119.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.FlashNumber))]
        RequestsContentTypeFlash = 120,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.MediaNumber))]
        RequestsContentTypeMedia = 121,

        // 130  ContentZone
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PageResponse))]
        ContentZoneStartToEndTime = 130,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.BottleneckTime))]
        ContentZoneBottleneckTime = 131,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.BottleneckPercentage))]
        ContentZoneBottleneckTimePct = 132,

        /// <summary>
        /// ContentZoneRequests (133) shares the RequestsNumber label with RequestsObjects (110).
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.RequestsNumber))]
        ContentZoneRequests = 133,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.FailuresNumber))]
        ContentZoneRequestFailures = 134,

        /// <summary>
        /// ContentZoneResponseBytes (135) shows the None label, while ContentZoneResponseBytesSelf
        /// (136) has its own.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        ContentZoneResponseBytes = 135,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.SelfDownloadedBytes))]
        ContentZoneResponseBytesSelf = 136,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.SelfBottleneckPercent))]
        ContentZoneBottleneckTimePctSelf = 137,

        /// <summary>
        /// 138 ends ContentZone; Availability starts at 140.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ThirdPartyBottleneckPercent))]
        ContentZoneBottleneckTimePctThirdParty = 138,

        // 140 Availability
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Test))]
        AvailabilityPage = 140,

        /// <summary>
        /// AvailabilityPage (140) is labeled Test, and AvailabilityContent (141) Content.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Content))]
        AvailabilityContent = 141,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DownTimePercentage))]
        AvailabilityDownTime = 142,

        // 150 Address
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.TestUrl))]
        AddressTestUrl = 150,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ChildUrls))]
        AddressChild = 151,

        /// <summary>
        /// AddressPage (152) displays the AnyUrls resource.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.AnyUrls))]
        AddressPage = 152,

        // 160 Dns
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DnsGeneral))]
        DnsGeneral = 160,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DnsAnswer))]
        DnsAnswer = 161,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DnsAuthority))]
        DnsAuthority = 162,

        /// <summary>
        /// 163 ends the Dns block; GlimpseCounter starts at 170.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.DnsAdditional))]
        DnsAdditional = 163,

        // 170 GlimpseCounter
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.PageViews))]
        GlimpseCounterPageViews = 170,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Bounces))]
        GlimpseCounterBounces = 171,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Conversions))]
        GlimpseCounterConversions = 172,

        /// <summary>
        /// GlimpseCounterVisits (173) shows Visits; GlimpseCounterPageViews (170) shares the
        /// PageViews label with TrafficPageViews (70).
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.Visits))]
        GlimpseCounterVisits = 173,

        // 180 GlimpseRate
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.BounceRate))]
        GlimpseRateBounce = 180,

        /// <summary>
        /// 181 ends GlimpseRate; the block the inline comment calls Path starts at 190.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.ConversionRate))]
        GlimpseRateConversion = 181,

        // 190 Path
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        PathCities = 190,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        PathASNs = 191,

        /// <summary>
        /// SpeedIndex (192) sits inside that 190 block, between PathASNs (191) and PathCountries
        /// (193). It and PathCountries keep their values if neighbours are edited, because every
        /// value is explicit.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.SpeedIndex))]
        SpeedIndex = 192,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        PathCountries = 193,

        /// <summary>
        /// PathHops (194) and the members down to SignalStrength (201) all show the None label.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        PathHops = 194,

        /// <summary>
        /// HandshakeTime (195) and CertificateExpirationTime (196) also sit in the 190 block
        /// despite lacking the Path prefix.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        HandshakeTime = 195,

        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        CertificateExpirationTime = 196,

        // 200 Wifi 
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        SignalQuality = 200,

        /// <summary>
        /// SignalStrength (201) is the highest value; the trailing comma lets a new member follow
        /// without edits here.
        /// </summary>
        [Display(
            ResourceType = typeof(LocalizedStrings),
            Name = nameof(LocalizedStrings.None))]
        SignalStrength = 201,
    }
}
