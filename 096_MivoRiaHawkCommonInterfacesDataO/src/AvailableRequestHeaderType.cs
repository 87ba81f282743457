/*
 * Request header kinds numbered 1 to 17, with None at 0; besides standard headers, the list
 * includes Custom and override, block and delay entries.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRequestHeaderType
    {
        None            = 0,

        UserAgent       = 1,

        Accept          = 2,
        AcceptEncoding  = 3,
        AcceptLanguage  = 4,
        AcceptCharSet   = 5,

        Cookie          = 6,

        CacheControl    = 7,
        Connection      = 8,
        Pragma          = 9,

        Referer         = 10,

        Custom          = 11,

        Host            = 12,

        RequestOverride = 13,

        DnsOverride     = 14,

        RequestBlock    = 15,
        RequestDelay    = 16,

        /// <summary>
        /// DnsResolverOverride is 17, kept separate from DnsOverride at 14.
        /// </summary>
        DnsResolverOverride = 17,
    }
}
