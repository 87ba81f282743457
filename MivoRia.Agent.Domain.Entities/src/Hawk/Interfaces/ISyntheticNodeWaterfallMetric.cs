/*
 * Describes one request row of a synthetic test waterfall: a base metric, the remote address,
 * per-phase times in milliseconds, byte counts, request headers, cookies, custom data, content
 * zones, services used, and error, method and return-code values. Rows link to each other by
 * ushort index and, for redirects, by reference. The mutable twin has the same members with
 * setters and IList collections.
 */
using System.Net;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ISyntheticNodeWaterfallMetric {
        IBaseWaterfallMetric _Base { get; }
        IPAddress Address { get; }
        /// <summary>
        /// Each phase time is a separate int of milliseconds, so one phase can hold up to
        /// 2,147,483,647 ms, about 24.8 days.
        /// </summary>
        int BlockedTimeMSec { get; }
        string BrowserErrorString { get; }
        short ConnectionIndex { get; }
        int ConnectTimeMSec { get; }
        int ContentBytes { get; }
        int ContentBytesDecompressed { get; }
        string ContentType { get; }
        ISyntheticNodeCookieDictionary CookieDictionary { get; }
        ISyntheticNodeCookieDictionaryFlyweight CookieDictionaryRequest { get; }
        ISyntheticNodeCustomTestDataElementContainer CustomDataElements { get; }
        int DnsTimeMSec { get; }
        WinHttpErrorCode ErrorCode { get; }
        AvailableSyntheticNodeTagWaterfallMetricFlags FlagsForSerialization { get; }
        /// <summary>
        /// HeaderBytes is a short, at most 32,767, while ContentBytes and ContentBytesDecompressed
        /// are ints.
        /// </summary>
        short HeaderBytes { get; }
        string HttpRequestHeaders { get; }
        /// <summary>
        /// InternetServicesUsed holds shorts but StackMapServicesUsedForSerialization holds ints,
        /// so moving an id from the int list to the short list needs a narrowing cast.
        /// </summary>
        IReadOnlyList<short> InternetServicesUsed { get; }
        IReadOnlyList<int> ListAssociatedContentZoneIds { get; }
        WinHttpMethod MethodType { get; }
        /// <summary>
        /// MetricRedirect refers to another row of this same interface, and RedirectLevel is a byte
        /// from 0 to 255.
        /// </summary>
        ISyntheticNodeWaterfallMetric MetricRedirect { get; }
        int ReceiveTimeMSec { get; }
        byte RedirectLevel { get; }
        AvailableSyntheticNodeReturnCode ReturnCodeForSerialization { get; }
        int SendTimeMSec { get; }
        int SslTimeMSec { get; }
        IReadOnlyList<int> StackMapServicesUsedForSerialization { get; }
        byte VersionFull { get; }
        int WaitTimeMSec { get; }
        ushort WaterfallIndex { get; }
        /// <summary>
        /// WaterfallIndexInitiator is nullable but WaterfallIndexParent is not, so a row always has
        /// a parent index value but may lack an initiator; all three indexes are ushorts from 0 to
        /// 65,535.
        /// </summary>
        ushort? WaterfallIndexInitiator { get; }
        ushort WaterfallIndexParent { get; }
    }

    public interface ISyntheticNodeWaterfallMetricMutable {
        IBaseWaterfallMetric _Base { get; set; }
        IPAddress Address { get; set; }
        int BlockedTimeMSec { get; set; }
        string BrowserErrorString { get; set; }
        short ConnectionIndex { get; set; }
        int ConnectTimeMSec { get; set; }
        int ContentBytes { get; set; }
        int ContentBytesDecompressed { get; set; }
        string ContentType { get; set; }
        ISyntheticNodeCookieDictionary CookieDictionary { get; set; }
        ISyntheticNodeCookieDictionaryFlyweight CookieDictionaryRequest { get; set; }
        ISyntheticNodeCustomTestDataElementContainer CustomDataElements { get; set; }
        int DnsTimeMSec { get; set; }
        WinHttpErrorCode ErrorCode { get; set; }
        AvailableSyntheticNodeTagWaterfallMetricFlags FlagsForSerialization { get; set; }
        short HeaderBytes { get; set; }
        string HttpRequestHeaders { get; set; }
        IList<short> InternetServicesUsed { get; set; }
        IList<int> ListAssociatedContentZoneIds { get; set; }
        WinHttpMethod MethodType { get; set; }
        /// <summary>
        /// Even on the mutable interface, MetricRedirect is typed as the read-only
        /// ISyntheticNodeWaterfallMetric, so the redirect target is reached only through getters
        /// from here.
        /// </summary>
        ISyntheticNodeWaterfallMetric MetricRedirect { get; set; }
        int ReceiveTimeMSec { get; set; }
        byte RedirectLevel { get; set; }
        AvailableSyntheticNodeReturnCode ReturnCodeForSerialization { get; set; }
        int SendTimeMSec { get; set; }
        int SslTimeMSec { get; set; }
        IList<int> StackMapServicesUsedForSerialization { get; set; }
        byte VersionFull { get; set; }
        int WaitTimeMSec { get; set; }
        ushort WaterfallIndex { get; set; }
        ushort? WaterfallIndexInitiator { get; set; }
        ushort WaterfallIndexParent { get; set; }
    }
}
