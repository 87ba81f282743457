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
    }
}
