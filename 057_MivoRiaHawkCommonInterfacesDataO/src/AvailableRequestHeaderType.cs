namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Implicit values from 0; append new members at the end.
    /// </summary>
    public enum AvailableRequestHeaderType
    {
        None,
        UserAgent,
        Accept,
        AcceptEncoding,
        AcceptLanguage,
        AcceptCharSet,
        Cookie,
        CacheControl,
        Connection,
        Pragma,
        Referer,
        Custom,
        Host,
        RequestOverride,
        DnsOverride,
        RequestBlock,
        RequestDelay,
        DnsResolverOverride,
        // members the BackEndDataObjects code (022/084) uses
        AcceptCharset = AcceptCharSet,
        CustomHeader = 0,
        HTTP_COOKIE = 1,
        MivoriaMultiRequests = 2,
        Referrer = 3,
        UNKNOWN = 4,
        other = 5,
        user_agent = 6
    }
}
