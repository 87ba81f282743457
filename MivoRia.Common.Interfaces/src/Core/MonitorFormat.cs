namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// The stored integer values are used, so existing numbers must not change.
    /// </summary>
    public enum MonitorFormat
    {
        Html = 0,
        Csv = 1,
        Json = 2,
        Binary = 3,
        BinaryGzip = 4,
        ClickhouseSql = 5,
        HtmlPre = 6, // HTML inside a <pre> block
        Text = 7,
        PrettySimple = 8, // a switch lists it beside Json and Simple, so it needs its own value
        None = -1, // no format chosen
        // spellings used by callers
        Undefined = None,
        Default = Html,
        HTML = Html,
        CSV = Csv,
        JSON = Json,
        Normal = Html,
        Nut = Text, // plain text, no markup
        BinaryCompressed = BinaryGzip,
        CompressedBinaryStream = BinaryGzip,
        // names used by the back-end data objects for the values above
        All = Html, Click = Html, Flat = Html, Full = Html, MonHTML = Html, Portal = Html, Simple = Html, Standard = Html,
        Web = Html, html = Html, HtmlWithTextValue = Html, TableDataBinded = Html,
        CsvHtmlHeader = Csv,
        JsonKeyValue = Json, KeyValueRecords = Json,
        Raw = Text, String = Text, TextRecord = Text, ObjectTypeOnly = Text,
        Compressed = BinaryGzip,
        Null = None, UNKNOWN = None, unknown = None,
        Native = Html, WalkerBrowser = Html, // the Hawk synthetic library's (009) monitor pages
        Unknown = None
    }
}
