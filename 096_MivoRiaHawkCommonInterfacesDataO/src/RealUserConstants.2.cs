/*
 * Builds report-set and subset names by compile-time concatenation from the shared "real_user"
 * prefix, so changing that prefix renames every derived name at once.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class RealUserConstants
    {
        public const string ReportSetPrefix = "real_user";
        public const string ReportSetPrefixFlex = ReportSetPrefix + "_flex";
        public const string ReportSetPrefixMobile = ReportSetPrefix + "_mobile";
        public const string ReportSetPrefixWeb = ReportSetPrefix + "_web";

        /// <summary>
        /// These suffixes are separate literals, not derived from the prefixes. They match the
        /// parts appended above ("_flex", "_mobile", "_web"), but a change to one does not carry
        /// over to the other.
        /// </summary>
        public const string ReportSetSuffixWebRaw = "_raw";
        public const string ReportSetSuffixFlex = "_flex";
        public const string ReportSetSuffixMobile = "_mobile";
        public const string ReportSetSuffixWeb = "_web";

        public const string ReportSubsetMobileRequest       = ReportSetPrefixMobile + "_request";
        public const string ReportSubsetMobileScreen        = ReportSetPrefixMobile + "_screen";

        public const string ReportSubsetWeb                 = ReportSetPrefixWeb;
        /// <summary>
        /// For example, "real_user" plus "_web" plus "_ajax" gives "real_user_web_ajax".
        /// </summary>
        public const string ReportSubsetWebAjax             = ReportSubsetWeb + "_ajax";
        public const string ReportSubsetWebErrors           = ReportSubsetWeb + "_errors";
        public const string ReportSubsetWebProduct          = ReportSubsetWeb + "_product";
        public const string ReportSubsetWebTransaction      = ReportSubsetWeb + "_transaction";
        public const string ReportSubsetWebRequest          = ReportSubsetWeb + "_request";
        public const string ReportSubsetWebZone             = ReportSubsetWeb + "_zone";

        public const string ReportSubsetFlex                = ReportSetPrefixFlex;
        /// <summary>
        /// This becomes "real_user_flex" plus "_endpoint_machine", giving
        /// "real_user_flex_endpoint_machine".
        /// </summary>
        public const string ReportSubsetFlexEndpointMachine = ReportSubsetFlex + "_endpoint_machine";
        public const string ReportSubsetFlexEndpointProcess = ReportSubsetFlex + "_endpoint_process";
    }
}
