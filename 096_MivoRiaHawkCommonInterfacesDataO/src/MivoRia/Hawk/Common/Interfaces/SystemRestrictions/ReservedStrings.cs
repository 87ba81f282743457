/*
 * String constants shared by code that builds and reads URLs, resource keys and sort expressions.
 * They cover query string keys, localization key prefixes, sort expression prefixes, a chart macro
 * token and the API names of test types. Most values are short keys that work only if every reader
 * and writer uses the same text, so a value must never be changed on one side alone. Because they
 * are const, the values are compiled into calling assemblies, which pick up a change only when
 * rebuilt.
 */
namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
    public static class ReservedStrings
    {
        // Used by AdminController when moving a product between divisions
        public const string DefaultDivisionName = "_Client";

        /// <summary>
        /// Key for the forgotten-password GUID. It differs from InvitationGuidToken only in its
        /// first letter: tguid against iguid.
        /// </summary>
        public const string ForgetPasswordGuidToken = "tguid";

        public const string InvitationGuidToken = "iguid";

        // Used in Performance and Availability internal URL popups
        // For example, Demo DownloadData.aspx?daid=2847&daptype=1&cn=Demo&ContinueLogin=Y
        public const string PopupPageSuffix = "Data";
        
        /// <summary>
        /// GlimpseDataviewPath and WidgetShowTitleUrlSuffix are path pieces rather than query keys.
        /// Note that showtitle is all lowercase.
        /// </summary>
        public const string GlimpseDataviewPath = "GlimpseDataviewList";
        public const string WidgetShowTitleUrlSuffix = "showtitle";

        #region Query String Parameters

        /// <summary>
        /// Each key in this region must be unique within a URL, because two constants with the same
        /// text read and write one parameter. Short keys such as n, t and z make such clashes easy
        /// to miss.
        /// </summary>
        public const string QueryStringParameterRedirectToApmId = "apmRedirectId";
        public const string QueryStringParameterId = "id";
        public const string QueryStringParameterCopyId = "cid";
        /// <summary>
        /// in (index) and ix (index id) are different keys despite their similar meaning.
        /// </summary>
        public const string QueryStringParameterIndex = "in";
        public const string QueryStringParameterTestId = "ti";
        public const string QueryStringParameterTestList = "tList";
        public const string QueryStringParameterProductList = "pList";
        public const string QueryStringParameterParentId = "pi";
        public const string QueryStringParameterFreeUserId = "fi";
        public const string QueryStringParameterTypeId = "tp";
        /// <summary>
        /// Holds the same text, chartView, as QueryStringParameterChartView below, so both
        /// constants address one parameter.
        /// </summary>
        public const string QueryStringParameterPerformanceChartView = "chartView";
        public const string QueryStringParameterDisplayTestType = "testType";
        public const string QueryStringParameterTestTemplateType = "templateId";
        public const string QueryStringParameterFolderId = "folderId";
        public const string QueryStringParameterProductId = "productId";
        public const string QueryStringParameterDivisionId = "divisionId";
        /// <summary>
        /// Local-time bounds use lts and lte, and UTC bounds use uts and ute. The two pairs are
        /// separate parameters.
        /// </summary>
        public const string QueryStringParameterLocalTimeStart = "lts";
        public const string QueryStringParameterLocalTimeEnd = "lte";
        public const string QueryStringParameterUtcTimeStart = "uts";
        public const string QueryStringParameterUtcTimeEnd = "ute";
        public const string QueryStringParameterNodeId = "n";
        public const string QueryStringParameterHideHeader = "hh";
        public const string QueryStringParameterName = "nm";
        /// <summary>
        /// bb1, bb2 and di name the breakdown and dimension ids. Their sort-expression counterparts
        /// below are B1, B2 and D, which are different text.
        /// </summary>
        public const string QueryStringParameterBreakdown1Id = "bb1";
        public const string QueryStringParameterBreakdown2Id = "bb2";
        public const string QueryStringParameterDimensionId = "di";
        public const string QueryStringParameterDimensionText = "dt";
        public const string QueryStringParameterHideIntervals = "hi";

        public const string QueryStringParameterNoSelection = "ns";
        public const string QueryStringParameterGlobalSearch = "gls";
        public const string QueryStringParameterReturnUrl = "ReturnUrl";
        public const string QueryStringParameterReturnToApi = "ReturnToApi";
        public const string QueryStringParameterPublicWaterfallToken = "t";
        public const string QueryStringParameterZoneId = "z";
        public const string QueryStringParameterFavoriteId = "fav";
        public const string QueryStringParameterTimezoneId = "tz";
        public const string QueryStringParameterDateAggregation = "dg";
        public const string QueryStringParameterWidgetId = "wi";
        /// <summary>
        /// wi and wc pair a widget id with a widget copy id, in the same way id and cid do.
        /// </summary>
        public const string QueryStringParameterWidgetCopyId = "wc";
        public const string QueryStringParameterDashboardId = "da";
        public const string QueryStringParameterIndexId = "ix";
        public const string QueryStringParameterLocationId = "loc";
        /// <summary>
        /// Range bounds use mi and ma, while the trim bounds further down use min and max. These
        /// are distinct keys.
        /// </summary>
        public const string QueryStringParameterMinRange = "mi";
        public const string QueryStringParameterMaxRange = "ma";

        public const string QueryStringParameterDashboardTheme = "theme";
        public const string QueryStringParameterDashboardRefresh = "refresh";
        public const string QueryStringParameterDashboardEdit = "ed";
        public const string QueryStringParameterAdditionalMonitor = "am";
        public const string QueryStringParameterUserName = "uname";
        public const string QueryStringParameterSamlNamespace = "sn";
        /// <summary>
        /// The filter keys from ip to country are whole lowercase words. ip and destinationip are
        /// separate keys.
        /// </summary>
        public const string QueryStringParameterIpFilter = "ip";
        public const string QueryStringParameterDestinationIpFilter = "destinationip";
        public const string QueryStringParameterIspFilter = "isp";
        public const string QueryStringParameterCityFilter = "city";
        public const string QueryStringParameterContinentFilter = "continent";
        public const string QueryStringParameterNodeFilter = "node";
        public const string QueryStringParameterASNFilter = "asn";
        public const string QueryStringParameterCountryFilter = "country";
        public const string QueryStringParameterStepFilter = "step";
        public const string QueryStringParameterErrorFilters = "error";
        public const string QueryStringParameterMetrics = "me";
        public const string QueryStringParameterTrimMax = "max";
        public const string QueryStringParameterTrimMin = "min";
        public const string QueryStringParameterTracepoint = "tracepointv";
        public const string QueryStringParameterChartView = "chartView";
        public const string QueryStringParameterErrorType = "errortype";
        public const string QueryStringParameterCreateNew = "cn";
        public const string QueryStringParameterChromeRecorderRedirect = "redirectFromRec";

        // For Salesforce 2 way integration
        public const string QueryStringParameterSalesforceOpportunityId = "sop";
        public const string QueryStringParameterSalesforceUserId = "sui";
        public const string QueryStringParameterSendPendoName = "pn";

        #endregion

        #region Localization Prefixes

        // For Portal.EnumUtility.GetDisplayName
        public const string LocalizationPrefixPageFailureErrorExplanationType = "PageFailureErrorExplanationType_";
        
        /// <summary>
        /// Each localization prefix ends in an underscore, so any text appended to it stays
        /// separated from the type name.
        /// </summary>
        public const string LocalizationPrefixDnsTraceClass = "DnsTraceClass_";
        
        public const string LocalizationPrefixDnsTraceType = "DnsTraceType_";
        
        public const string LocalizationPrefixDnsQueryType = "DnsQueryType_";

        #endregion

        // Used by the portal and some other subsystems to be prepended to routematched sorting expressions
        public const string DimensionSortExpression = "D";
        /// <summary>
        /// Changing one of these prefixes stops any expression already built with the old prefix
        /// from matching.
        /// </summary>
        public const string BreakdownOneSortExpression = "B1";
        public const string BreakdownTwoSortExpression = "B2";

        // Indicates how the Macro to replace the chart in HTML code.
        public const string CPChartContainerMacro = "${CPChartContainer}";


        //-----------------------------------API parameters---------------------------------


        public const string MivoriaApiId = "<api-id>";
        public const string MivoriaApiSecret = "<api-secret>";

        public const string InternalUserEmailHost = "company.example";
     
        /// <summary>
        /// API names of test types, spelled in camelCase such as htmlCode, traceRoute and
        /// webSocket. The exact text is the name clients see, so editing one renames it for every
        /// client. Udp appears here although TestModuleTypeSearchValue has no Udp member.
        /// </summary>
        public const string Web = "web";
        public const string Transaction = "transaction";
        public const string HtmlCode = "htmlCode";
        public const string Ftp = "ftp";
        public const string Tcp = "tcp";
        public const string Dns = "dns";
        public const string Ping = "ping";
        public const string Smtp = "smtp";
        public const string Udp = "udp";
        public const string Api = "api";
        public const string Streaming = "streaming";
        public const string Ssh = "ssh";
        public const string TraceRoute = "traceRoute";
        public const string WebSocket = "webSocket";
        public const string Ntp = "ntp";
        public const string Imap = "imap";
        public const string Mqtt = "mqtt";


        //EDNS Constants
        public const string ClientId = "clientId";
        /// <summary>
        /// clientId and ednsSubnet are the EDNS parameter names, camelCase like the test-type names
        /// above.
        /// </summary>
        public const string EDNSSubnet = "ednsSubnet";
    }
}
