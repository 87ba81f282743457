/*
 * Byte-sized identity match kinds numbered 0–10 in declaration order; the five URL matchers take
 * 6–10.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceIdentityType : byte
    {
        None,
        Ip,
        Asn,
        DenormalizedHosts,
        DenormalizedHostsRegex,
        IsDownServiceName,
        UrlStartsWith,
        UrlEndsWith,
        UrlContains,
        UrlEquals,
        UrlRegex
    }
}
