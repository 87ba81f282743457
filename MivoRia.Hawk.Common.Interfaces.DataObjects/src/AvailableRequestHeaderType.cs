/*
 * Request header kinds, numbered 0 to 17 in order, then further names from 18 to 23; some later
 * names only alias earlier values.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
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
        CustomHeader = 18,
        HTTP_COOKIE = 19,
        MivoriaMultiRequests = 20,
        Referrer = 21,
        UNKNOWN = 22,
        other = 23,
        user_agent = UserAgent,
        // names used by the Hawk synthetic library (009)
        HttpUserAgent = UserAgent
    }
}
