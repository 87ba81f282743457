/*
 * Bundles one lookup per kind of match (ASN, IP prefix, host, host regex, URL regex and optional
 * is-down names) and an optional concurrent cache from IP address to CachedInternetServiceSet. The
 * cache and IsDownLookup stay null unless the constructor asks for them, so users must check them
 * for null. GetMonitorContentKeyValueRecords writes the lookup counts and per-lookup tables into
 * one HTML string.
 */
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System.Collections.Concurrent;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

public class InternetServiceDetailsLookupGroup {
    private const int c_bufferSize = 2048;

    public InternetServiceDetailsLookup<int> AsnLookup { get; private set; } = new InternetServiceDetailsLookup<int>();
    /// <summary>
    /// Null unless useIpAddressCache is true. The concurrent dictionary lets several threads read
    /// and add entries.
    /// </summary>
    public ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> DictionaryIpAddressCache { get; private set; }
    public InternetServiceDetailsIpPrefixLookup IpPrefixLookup { get; private set; } = new InternetServiceDetailsIpPrefixLookup();
    public InternetServiceDetailsLookup<string> HostLookup { get; private set; } = new InternetServiceDetailsLookup<string>();
    /// <summary>
    /// Null unless useIsDown is true; the monitor output then shows a count of 0.
    /// </summary>
    public InternetServiceDetailsLookup<string> IsDownLookup { get; private set; }
    public InternetServiceDetailsHostRegexLookup HostRegexLookup { get; private set; } = new InternetServiceDetailsHostRegexLookup();
    public InternetServiceDetailsUrlRegexLookup UrlRegexLookup { get; private set; } = new InternetServiceDetailsUrlRegexLookup();

    public InternetServiceDetailsLookupGroup(bool useIpAddressCache = false, bool useIsDown = false) {
        if (useIpAddressCache)
            DictionaryIpAddressCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();

        if (useIsDown)
            IsDownLookup = new InternetServiceDetailsLookup<string>();
    }

    public string GetMonitorContentKeyValueRecords(MonitorFormat format, int maxItemsToShow) {
        HtmlWriter writer = new(c_bufferSize);
        // The first three records show only system counts. The host, host-regex and URL-regex
        // records below also carry a table of entries.
        writer.TableKeyValueRecord("Count-IP-Prefix-To-Internet-Services", IpPrefixLookup.CountSystem)
        .TableKeyValueRecord("Count-Asn-To-Internet-Services", AsnLookup.CountSystem)
        .TableKeyValueRecord("Count-IsDown-Service-Name-To-Internet-Services", IsDownLookup?.CountSystem ?? 0);
        // The empty Td() is paired with TdEnd() after the lookup appends its table, so the table
        // is written inside that cell. An empty lookup writes nothing and leaves the cell empty.
        writer.Tr().Td($"Host-To-Internet-Services (count={HostLookup.CountSystem})").Td();
        HostLookup.AppendMonitorContent(writer, "Host", maxItemsToShow);
        writer.TdEnd().TrEnd();
        writer.Tr().Td($"Host-Regex-To-Internet-Services (count={HostRegexLookup.CountSystem})").Td();
        HostRegexLookup.AppendMonitorContent(writer, maxItemsToShow);
        writer.TdEnd().TrEnd();
        writer.Tr().Td($"Url-Regex-To-Internet-Services (count={UrlRegexLookup.CountSystem})").Td();
        UrlRegexLookup.AppendMonitorContent(writer, maxItemsToShow);
        writer.TdEnd().TrEnd();
        
        return writer.ToString();
    }
}
