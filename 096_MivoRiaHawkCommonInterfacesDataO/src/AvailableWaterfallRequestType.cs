namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available request types for RequestTypeId field of waterfall templates.
    /// </summary>
    public enum AvailableWaterfallRequestType
    {
        None = 0,

        Failed = 1,

        Cancelled = 2,

        Uncompressed = 3,

        Http1Dot0 = 4,

        Http1Dot1 = 5,

        /// <summary>
        /// Http2Dot0 is 9, after Closed's 8. Declaration order does not follow the numbers, so keep
        /// each number as it is.
        /// </summary>
        Http2Dot0 = 9,

        Secure = 6,

        Unsecure = 7,

        Closed = 8
    }
}
