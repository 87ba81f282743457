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
    }
}
