/*
 * Names request header kinds by integer code, with Custom 11 for headers not listed and codes 13
 * to 17 naming override, block and delay entries.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableRequestHeaderType : int
    {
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
