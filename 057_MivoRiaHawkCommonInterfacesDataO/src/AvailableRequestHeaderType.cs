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
    }
}
