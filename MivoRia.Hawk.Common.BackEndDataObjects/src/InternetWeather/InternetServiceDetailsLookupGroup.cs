/*
 * Groups lookups that map IP prefixes, ASNs, host names, host regexes and URL regexes to internet
 * service details, with an optional per-IP cache and an optional down-status lookup. The
 * constructor flags decide whether those two optional members exist; otherwise they stay null. The
 * monitor method renders counts and entries from the lookups as HTML table rows.
 */
using System.Collections.Concurrent;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
    public class InternetServiceDetailsLookupGroup
    {
        /// <summary>
        /// Null unless the constructor received useIpAddressCache = true, so callers must
        /// null-check before use.
        /// </summary>
        public ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> DictionaryIpAddressCache { get; private set; }
        public InternetServiceDetailsLookup<int> AsnLookup { get; private set; } = new InternetServiceDetailsLookup<int>();
        public InternetServiceDetailsLookup<string> HostLookup { get; private set; } = new InternetServiceDetailsLookup<string>();
        /// <summary>
        /// Null unless useIsDown = true; readers must handle the null case.
        /// </summary>
        public InternetServiceDetailsLookup<string> IsDownLookup { get; private set; }
        public InternetServiceDetailsIpPrefixLookup IpPrefixLookup { get; private set; } = new InternetServiceDetailsIpPrefixLookup();
        public InternetServiceDetailsHostRegexLookup HostRegexLookup { get; private set; } = new InternetServiceDetailsHostRegexLookup();
        public InternetServiceDetailsUrlRegexLookup UrlRegexLookup { get; private set; } = new InternetServiceDetailsUrlRegexLookup();

        public InternetServiceDetailsLookupGroup(bool useIpAddressCache = false, bool useIsDown = false)
        {
            if (useIpAddressCache)
                DictionaryIpAddressCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();
            if (useIsDown)
                IsDownLookup = new InternetServiceDetailsLookup<string>();
        }

        /// <summary>
        /// Returns table-row markup only, with no enclosing table element, so the caller is
        /// expected to embed it in one.
        /// </summary>
        public string GetMonitorContentKeyValueRecords(MonitorFormat format, int maxItemsToShow)
        {
            var bld = new HtmlWriter(2048);
            bld.TableKeyValueRecord("Count-IP-Prefix-To-Internet-Services", IpPrefixLookup.CountSystem)
                .TableKeyValueRecord("Count-Asn-To-Internet-Services", AsnLookup.CountSystem)
                .TableKeyValueRecord("Count-IsDown-Service-Name-To-Internet-Services", IsDownLookup?.CountSystem ?? 0);
            // The value cell is opened but left unclosed so the lookup can append its entries
            // inside it; TdEnd and TrEnd must follow in this order to keep the markup balanced.
            bld.Tr().Td($"Host-To-Internet-Services (count={HostLookup.CountSystem})").Td();
            HostLookup.AppendMonitorContent(bld, "Host", maxItemsToShow);
            bld.TdEnd().TrEnd();
            bld.Tr().Td($"Host-Regex-To-Internet-Services (count={HostRegexLookup.CountSystem})").Td();
            HostRegexLookup.AppendMonitorContent(bld, maxItemsToShow);
            bld.TdEnd().TrEnd();
            bld.Tr().Td($"Url-Regex-To-Internet-Services (count={UrlRegexLookup.CountSystem})").Td();
            UrlRegexLookup.AppendMonitorContent(bld, maxItemsToShow);
            bld.TdEnd().TrEnd();
            return bld.ToString();
        }
    }
}
