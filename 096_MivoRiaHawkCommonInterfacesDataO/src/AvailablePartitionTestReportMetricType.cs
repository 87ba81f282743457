/*
 * Catalogue of report metrics, numbered without gaps from 1 to 229 with None at 0. Blank lines
 * group related metrics, and each new metric is appended at the end, so members of one family can
 * sit far apart, as ContentTypesFont at 107 does from ContentTypesImage through ContentTypesOther
 * at 71 to 78.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailablePartitionTestReportMetricType
	{
		None = 0,

		/// <summary>
		/// Load timing components; where a Page form exists it comes just before the per-item form,
		/// as TimeToFirstByteTimePage 8 before TimeToFirstByteTime 9, and TotalLoadTimePage 10
		/// before TotalLoadTime 11.
		/// </summary>
		TotalPageLoadTime = 1,
		PageLoadTime = 2,
		DnsTime = 3,
		ConnectTime = 4,
		SendTime = 5,
		WaitTime = 6,
		ReceiveTime = 7,
		TimeToFirstByteTimePage = 8,
		TimeToFirstByteTime = 9,
		TotalLoadTimePage = 10,
		TotalLoadTime = 11,
		DomTime = 12,
		PerceivedLoadTime = 13,

		/// <summary>
		/// Size and throughput, with the page totals listed before the per-item values.
		/// </summary>
		TotalPageFileSize = 14,
		FileSize = 15,
		TotalPageThroughput = 16,
		Throughput = 17,

		/// <summary>
		/// Page-view and item counters; the page-view error counts are split by kind at 20 to 22
		/// and again at 29 to 34.
		/// </summary>
		PageViews = 18,
		PageViewsIncomplete = 19,
		PageViewsWithPageLoadErrors = 20,
		PageViewsWithObjectLoadErrors = 21,
		PageViewsWithScriptErrors = 22,
		ItemErrors = 23,
		ScriptErrors = 24,
		ExternalHosts = 25,
		Exits = 26,
		Items = 27,
		ItemsCached = 28,
		PageViewsWithPageDnsErrors = 29,
		PageViewsWithPageConnectionErrors = 30,
		PageViewsWithPageSslErrors = 31,
		PageViewsWithPageResponseErrors = 32,
		PageViewsWithPageContentErrors = 33,
		PageViewsWithObjectContentSystemErrors = 34,

		/// <summary>
		/// SslTime sits here, apart from the timing group at 1 to 13.
		/// </summary>
		SslTime = 35,

		PingPacketLossPct = 36,
		PingRoundTripTime = 37,

		/// <summary>
		/// AdjustedAvailabilityPagePct follows much later, at 159.
		/// </summary>
		AvailabilityPagePct = 38,
		AvailabilityContentPct = 39,
		ItemsCachedPct = 40,
		PageViewsWithVerifyOnError = 41,
		PageViewsWithCookieCollections = 42,
		PageViewsWithScreenCapture = 43,

		CustomMetrics = 44,
		CustomDimensions = 45,

		FilmStripFrames = 46,

		ServerResponseTime = 47,

		FtpDeleteTime = 48,

		ResponseContentSize = 49,

		ExitPct = 50,
		AvailabilityTransactionStepPct = 51,

		StartRenderingTime = 52,
		WaitReceiveTime = 53,
		DocumentCompleteTime = 54,
		PageSpeedScore = 55,

		TitleTime = 56,
		Connections = 57,
		PageViewsWithPageTimeoutErrors = 58,

		TransactionSteps = 59,
		StartToEndTime = 60,

		ImpactTime = 61,
		PageViewsWithHostCollections = 62,
		PageViewsWithContentZones = 63,
		HostCollections = 64,
		ContentZones = 65,
		ImpactTimePct = 66,

		PageViewsWithFilmStrip = 67,

		AuthenticationTime = 68,

		MailHeloTime = 69,

		Redirections = 70,

		/// <summary>
		/// Per-content-type family in the order Image, Script, Html, Css, Xml, Flash, Media, Other.
		/// The ContentTypeBytes family at 108 and the ContentTypeTime family at 161 reuse this
		/// order and add Font as a ninth member.
		/// </summary>
		ContentTypesImage = 71,
		ContentTypesScript = 72,
		ContentTypesHtml = 73,
		ContentTypesCss = 74,
		ContentTypesXml = 75,
		ContentTypesFlash = 76,
		ContentTypesMedia = 77,
		ContentTypesOther = 78,

		ItemsNonCached = 79,

		StreamingBufferingCounter = 80,
		StreamingBufferingInitialTime = 81,
		StreamingBufferingTotalTime = 82,
		StreamingWaitTime = 83,
		StreamingPlayTime = 84,
		StreamingBandwidth = 85,
		StreamingDroppedFrames = 86,

		ContentLoadTime = 87,

		DomInteractiveTime = 88,

		ExitToEntryTime = 89,
		ExitToLoadTime = 90,

		RedirectTime = 91,

		UniqueUsers = 92,

		Visits = 93,
		EntryToLoadTime = 94,
		PagesPerVisit = 95,

		FullConnectTime = 96,
		WireTime = 97,
		ClientTime = 98,

		Conversions = 99,
		SalesItems = 100,
		SalesRevenue = 101,

		/// <summary>
		/// Rate-per-average family at 102 to 105, ordered Bounce, Conversion, Revenue, PageView.
		/// The families at 187 to 198 put PageView before Revenue, so the same offset does not pick
		/// the same rate in every family.
		/// </summary>
		BounceRatePerAvgDocumentCompleteTime = 102,
		ConversionRatePerAvgDocumentCompleteTime = 103,
		RevenueRatePerAvgDocumentCompleteTime = 104,
		PageViewRatePerAvgDocumentCompleteTime = 105,

		ConversionRate = 106,

		ContentTypesFont = 107,

		/// <summary>
		/// Offsets follow the content-type order with Font last; for example ContentTypeBytesCss is
		/// 108 + 3 = 111 and ContentTypeBytesFont is 108 + 8 = 116.
		/// </summary>
		ContentTypeBytesImage = 108,
		ContentTypeBytesScript = 109,
		ContentTypeBytesHtml = 110,
		ContentTypeBytesCss = 111,
		ContentTypeBytesXml = 112,
		ContentTypeBytesFlash = 113,
		ContentTypeBytesMedia = 114,
		ContentTypeBytesOther = 115,
		ContentTypeBytesFont = 116,

		BlockedTime = 117,

		Crashes = 118,
		CrashPct = 119,
		MemoryWarnings = 120,
		MemoryWarningPct = 121,

		AboveTheFoldTime = 122,

		DomContentLoadedEventTime = 123,
		LoadEventTime = 124,
		SpeedIndex = 125,

		ItemsSend = 126,
		ItemsReceive = 127,

		BytesSend = 128,
		BytesReceive = 129,

		TestTime = 130,
		UniqueTestRuns = 131,

		LocalClockOffsetPositiveTime = 132,
		LocalClockOffsetNegativeTime = 133,
		RoundTripDelayTime = 134,
		RootDelayTime = 135,
		RootDispersion = 136,

		DownTimePct = 137,

		/// <summary>
		/// Impact time split into self and third party, each a time followed by its Pct value: 138
		/// and 139 for self, 140 and 141 for third party.
		/// </summary>
		ImpactTimeSelf = 138,
		ImpactTimePctSelf = 139,
		ImpactTimeThirdParty = 140,
		ImpactTimePctThirdParty = 141,

		DownloadedBytesSelf = 142,

		LogOutTime = 143,
		SearchTime = 144,
		ListTime = 145,
		ProductRequestCount = 146,

		PublishTime = 147,
		PublishSize = 148,

		SubscribeTime = 149,
		SubscribeSize = 150,

		UniqueNodes = 151,
		UniqueASNs = 152,
		UniqueCities = 153,
		UniqueCountries = 154,
		Hops = 155,

		TotalPageFileSizeActual = 156,

		TotalAjaxTime = 157,

		VisuallyCompleteTime = 158,

        AdjustedAvailabilityPagePct = 159,

        PageViewsPurged = 160,

        /// <summary>
        /// Same nine-member order as the Bytes family, starting at 161; for example
        /// ContentTypeTimeCss is 161 + 3 = 164.
        /// </summary>
        ContentTypeTimeImage = 161,
        ContentTypeTimeScript = 162,
        ContentTypeTimeHtml = 163,
        ContentTypeTimeCss = 164,
        ContentTypeTimeXml = 165,
        ContentTypeTimeFlash = 166,
        ContentTypeTimeMedia = 167,
        ContentTypeTimeOther = 168,
        ContentTypeTimeFont = 169,

        /// <summary>
        /// Avg counterparts at 170 to 178, listed alphabetically rather than in the order of their
        /// base metrics.
        /// </summary>
        BytesReceiveAvg = 170,
        BytesSendAvg = 171,
        ConnectTimeAvg = 172,
        DnsTimeAvg = 173,
        FullConnectTimeAvg = 174,
        ReceiveTimeAvg = 175,
        SslTimeAvg = 176,
        TotalLoadTimePageAvg = 177,
        WaitTimeAvg = 178,

        EngagementTime = 179,
        FirstEngagementTime = 180,
        TimeOnPage = 181,
        PageAborts = 182,

        Waterfalls = 183,

        AlertsCritical = 184,
        AlertsWarning = 185,
        AlertsImproved = 186,

        /// <summary>
        /// Three more rate-per-average families of four members each, all ordered Bounce,
        /// Conversion, PageView, Revenue. The ContentLoadTime family starts at 187, DomLoadTime at
        /// 191 and VisuallyCompleteTime at 195.
        /// </summary>
        BounceRatePerAvgContentLoadTime = 187,
        ConversionRatePerAvgContentLoadTime = 188,
        PageViewRatePerAvgContentLoadTime = 189,
        RevenueRatePerAvgContentLoadTime = 190,

        BounceRatePerAvgDomLoadTime = 191,
        ConversionRatePerAvgDomLoadTime = 192,
        PageViewRatePerAvgDomLoadTime = 193,
        RevenueRatePerAvgDomLoadTime = 194,

        BounceRatePerAvgVisuallyCompleteTime = 195,
        ConversionRatePerAvgVisuallyCompleteTime = 196,
        PageViewRatePerAvgVisuallyCompleteTime = 197,
        RevenueRatePerAvgVisuallyCompleteTime = 198,

        HandshakeTime = 199,
        ConnectionDuration = 200,
        MaxReceiveRate = 201,
        MaxTransmitRate = 202,
        SignalQuality = 203,
        SignalStrength = 204,
        FirstContentfulPaintTime = 205,
        FirstPaintTime = 206,
        FullyLoadedTime = 207,
        FullyVisibleTime = 208,
        TimeToUserAction = 209,

        Formula = 210,
        ExpirationTime = 211,

        FirstInputDelayTime = 212,

        LinkQuality = 213,
        Rssi = 214,
        RssiMax = 215,

        SessionTerminations = 216,
        SessionTerminationsPct = 217,

        TimeToInteractive = 218,

        AverageFramesPerSecond = 219,

        /// <summary>
        /// DNS record-type split into A, Ns, Cname and Aaaa, followed by DnsOther.
        /// </summary>
        DnsA = 220,
        DnsNs = 221,
        DnsCname = 222,
        DnsAaaa = 223,
        DnsOther = 224,

        AlertTriggerTotal = 225,
        AlertTriggerPct = 226,
        AlertTriggerUniqueUsers = 227,

        AlertAcrossValue = 228,
        /// <summary>
        /// At 229 this is the highest value; numbering is contiguous from 0 up to here.
        /// </summary>
        AlertAcrossTrailingValue = 229,
    }
}
