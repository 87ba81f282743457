namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableRequestHeaderType
    {
        /// <summary>
        /// Values 1 to 10 and 12 name standard headers. Custom (11) carries any other header. From
        /// 13 on, the values are request and DNS overrides, blocks and delays rather than headers.
        /// </summary>
        None = 0,
        UserAgent = 1,
        Accept = 2,
        AcceptEncoding = 3,
        AcceptLanguage = 4,
        AcceptCharSet = 5,
        Cookie = 6,
        CacheControl = 7,
        Connection = 8,
        Pragma = 9,
        Referer = 10,
        Custom = 11,
        Host = 12,
        RequestOverride = 13,
        DnsOverride = 14,
        RequestBlock = 15,
        RequestDelay = 16,
        DnsResolverOverride = 17
    }
}
