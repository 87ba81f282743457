/*
 * Rebuilds one waterfall metric from an integer-keyed map of boxed values, filling either the
 * given destination or a new one made by the factory. Every key present is converted by the
 * AutoMapper context and assigned through the mutable interface. Keys that are absent leave the
 * property unchanged. Keys run from 0 to 31 plus 254 for the base part. The checks follow property
 * names, not key order. Nested values are mapped by the context: cookie dictionaries, custom data,
 * and a redirect metric of this same type. A metric can therefore hold a chain of redirects, and
 * each level passes through this converter again.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeWaterfallMetricConverter :
    ITypeConverter<object, ISyntheticNodeWaterfallMetric> {
    #region Properties

    /// <summary>
    /// Consulted only when Convert receives null; otherwise the caller's metric is filled in place.
    /// </summary>
    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeWaterfallMetricConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeWaterfallMetric Convert(object src, ISyntheticNodeWaterfallMetric dst,
        ResolutionContext context) {
        // src must be an IDictionary<int, object>; any other object throws InvalidCastException
        // here, before anything is written.
        var source = (IDictionary<int, object>)src;

        if (dst == null) dst = Factory.Create<ISyntheticNodeWaterfallMetric>();

        // Every assignment below goes through this mutable view, which refers to the same object
        // as dst.
        var dest = (ISyntheticNodeWaterfallMetricMutable)dst;

        #region structMembers

        if (source.TryGetValue(254, out var xBase)) {
            var tBase = false;
            // When key 254 exists, the base part is mapped as its own object and replaces _Base.
            if (tBase == false) dest._Base = context.Mapper.Map<IBaseWaterfallMetric>(xBase);
        }

        if (source.TryGetValue(16, out var xAddress)) {
            var tAddress = false;
            // Key 16 becomes an IPAddress only through a mapping the mapper must already know.
            if (tAddress == false) dest.Address = context.Mapper.Map<IPAddress>(xAddress);
        }

        if (source.TryGetValue(1, out var xBlockedTimeMSec)) {
            var tBlockedTimeMSec = false;
            if (tBlockedTimeMSec == false) dest.BlockedTimeMSec = context.Mapper.Map<int>(xBlockedTimeMSec);
        }

        if (source.TryGetValue(28, out var xBrowserErrorString)) {
            var tBrowserErrorString = false;
            if (tBrowserErrorString == false) dest.BrowserErrorString = context.Mapper.Map<string>(xBrowserErrorString);
        }

        if (source.TryGetValue(2, out var xConnectionIndex)) {
            var tConnectionIndex = false;
            // Mapped to short, so the boxed value need not be exactly a short as an unbox would
            // require.
            if (tConnectionIndex == false) dest.ConnectionIndex = context.Mapper.Map<short>(xConnectionIndex);
        }

        if (source.TryGetValue(3, out var xConnectTimeMSec)) {
            var tConnectTimeMSec = false;
            if (tConnectTimeMSec == false) dest.ConnectTimeMSec = context.Mapper.Map<int>(xConnectTimeMSec);
        }

        if (source.TryGetValue(4, out var xContentBytes)) {
            var tContentBytes = false;
            if (tContentBytes == false) dest.ContentBytes = context.Mapper.Map<int>(xContentBytes);
        }

        if (source.TryGetValue(5, out var xContentBytesDecompressed)) {
            var tContentBytesDecompressed = false;
            if (tContentBytesDecompressed == false) dest.ContentBytesDecompressed = context.Mapper.Map<int>(xContentBytesDecompressed);
        }

        if (source.TryGetValue(6, out var xContentType)) {
            var tContentType = false;
            if (tContentType == false) dest.ContentType = context.Mapper.Map<string>(xContentType);
        }

        if (source.TryGetValue(7, out var xCookieDictionary)) {
            var tCookieDictionary = false;
            // Response and request cookies come from keys 7 and 8 and map to different target
            // types. Each is converted independently.
            if (tCookieDictionary == false) dest.CookieDictionary = context.Mapper.Map<ISyntheticNodeCookieDictionary>(xCookieDictionary);
        }

        if (source.TryGetValue(8, out var xCookieDictionaryRequest)) {
            var tCookieDictionaryRequest = false;
            if (tCookieDictionaryRequest == false) dest.CookieDictionaryRequest = context.Mapper.Map<ISyntheticNodeCookieDictionaryFlyweight>(xCookieDictionaryRequest);
        }

        if (source.TryGetValue(9, out var xCustomDataElements)) {
            var tCustomDataElements = false;
            if (tCustomDataElements == false) dest.CustomDataElements = context.Mapper.Map<ISyntheticNodeCustomTestDataElementContainer>(xCustomDataElements);
        }

        if (source.TryGetValue(10, out var xDnsTimeMSec)) {
            var tDnsTimeMSec = false;
            if (tDnsTimeMSec == false) dest.DnsTimeMSec = context.Mapper.Map<int>(xDnsTimeMSec);
        }

        if (source.TryGetValue(11, out var xErrorCode)) {
            var tErrorCode = false;
            // The stored value is turned into the WinHttpErrorCode enum by the mapper; no range
            // check is done in this method.
            if (tErrorCode == false) dest.ErrorCode = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.WinHttpErrorCode>(xErrorCode);
        }

        if (source.TryGetValue(12, out var xFlagsForSerialization)) {
            var tFlagsForSerialization = false;
            // Flags arrive as one value at key 12 and are mapped to the flags enum as a whole, not
            // bit by bit.
            if (tFlagsForSerialization == false) dest.FlagsForSerialization = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticNodeTagWaterfallMetricFlags>(xFlagsForSerialization);
        }

        if (source.TryGetValue(13, out var xHeaderBytes)) {
            var tHeaderBytes = false;
            if (tHeaderBytes == false) dest.HeaderBytes = context.Mapper.Map<short>(xHeaderBytes);
        }

        if (source.TryGetValue(15, out var xHttpRequestHeaders)) {
            var tHttpRequestHeaders = false;
            if (tHttpRequestHeaders == false) dest.HttpRequestHeaders = context.Mapper.Map<string>(xHttpRequestHeaders);
        }

        if (source.TryGetValue(30, out var xInternetServicesUsed)) {
            var tInternetServicesUsed = false;
            // Keys 30 and 31 both become lists but differ in element type. Key 30 gives shorts and
            // key 31 gives ints.
            if (tInternetServicesUsed == false) dest.InternetServicesUsed = context.Mapper.Map<List<short>>(xInternetServicesUsed);
        }

        if (source.TryGetValue(17, out var xListAssociatedContentZoneIds)) {
            var tListAssociatedContentZoneIds = false;
            if (tListAssociatedContentZoneIds == false) dest.ListAssociatedContentZoneIds = context.Mapper.Map<List<int>>(xListAssociatedContentZoneIds);
        }

        if (source.TryGetValue(14, out var xMethodType)) {
            var tMethodType = false;
            if (tMethodType == false) dest.MethodType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.WinHttpMethod>(xMethodType);
        }

        if (source.TryGetValue(18, out var xMetricRedirect)) {
            var tMetricRedirect = false;
            // Mapping to this same interface sends the nested map through the configured converter
            // for ISyntheticNodeWaterfallMetric. The depth of the redirect chain follows the depth
            // of the data.
            if (tMetricRedirect == false) dest.MetricRedirect = context.Mapper.Map<ISyntheticNodeWaterfallMetric>(xMetricRedirect);
        }

        if (source.TryGetValue(19, out var xReceiveTimeMSec)) {
            var tReceiveTimeMSec = false;
            if (tReceiveTimeMSec == false) dest.ReceiveTimeMSec = context.Mapper.Map<int>(xReceiveTimeMSec);
        }

        if (source.TryGetValue(20, out var xRedirectLevel)) {
            var tRedirectLevel = false;
            // Stored apart from MetricRedirect, so this byte is whatever key 20 holds and is not
            // counted from the chain.
            if (tRedirectLevel == false) dest.RedirectLevel = context.Mapper.Map<byte>(xRedirectLevel);
        }

        if (source.TryGetValue(21, out var xReturnCodeForSerialization)) {
            var tReturnCodeForSerialization = false;
            if (tReturnCodeForSerialization == false) dest.ReturnCodeForSerialization = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticNodeReturnCode>(xReturnCodeForSerialization);
        }

        if (source.TryGetValue(22, out var xSendTimeMSec)) {
            var tSendTimeMSec = false;
            if (tSendTimeMSec == false) dest.SendTimeMSec = context.Mapper.Map<int>(xSendTimeMSec);
        }

        if (source.TryGetValue(23, out var xSslTimeMSec)) {
            var tSslTimeMSec = false;
            if (tSslTimeMSec == false) dest.SslTimeMSec = context.Mapper.Map<int>(xSslTimeMSec);
        }

        if (source.TryGetValue(31, out var xStackMapServicesUsedForSerialization)) {
            var tStackMapServicesUsedForSerialization = false;
            if (tStackMapServicesUsedForSerialization == false) dest.StackMapServicesUsedForSerialization = context.Mapper.Map<List<int>>(xStackMapServicesUsedForSerialization);
        }

        if (source.TryGetValue(0, out var xVersionFull)) {
            var tVersionFull = false;
            // Key 0 holds the version, as it does in the other converters here.
            if (tVersionFull == false) dest.VersionFull = context.Mapper.Map<byte>(xVersionFull);
        }

        if (source.TryGetValue(24, out var xWaitTimeMSec)) {
            var tWaitTimeMSec = false;
            if (tWaitTimeMSec == false) dest.WaitTimeMSec = context.Mapper.Map<int>(xWaitTimeMSec);
        }

        if (source.TryGetValue(25, out var xWaterfallIndex)) {
            var tWaterfallIndex = false;
            // The three waterfall indexes at keys 25, 26 and 27 are each mapped separately to
            // ushort. No link between them is checked here.
            if (tWaterfallIndex == false) dest.WaterfallIndex = context.Mapper.Map<ushort>(xWaterfallIndex);
        }

        if (source.TryGetValue(26, out var xWaterfallIndexInitiator)) {
            var tWaterfallIndexInitiator = false;
            if (tWaterfallIndexInitiator == false) dest.WaterfallIndexInitiator = context.Mapper.Map<ushort>(xWaterfallIndexInitiator);
        }

        if (source.TryGetValue(27, out var xWaterfallIndexParent)) {
            var tWaterfallIndexParent = false;
            if (tWaterfallIndexParent == false) dest.WaterfallIndexParent = context.Mapper.Map<ushort>(xWaterfallIndexParent);
        }

        #endregion

        // Returns the same object that was filled, whether the caller supplied it or the factory
        // made it.
        return dst;
    }
}
