namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Text pieces shared by the CSV and HTML monitor output and the randomize keys.
    /// </summary>
    public static class StringConstants
    {
        public const string CRLF = "\r\n";
        public const string HtmlNoBreakSpace = "&nbsp;";
        public const string Version = "Version";
    }
}
