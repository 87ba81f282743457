/*
 * Rebuilds a trace-route entity from a dictionary keyed by small integers while AutoMapper runs a
 * conversion. Convert takes the raw dictionary and an optional destination. When the destination
 * is null, the injected factory creates the entity. Each of keys 0 through 16 then feeds one
 * property, converted by the mapper in the resolution context, so nested ping data goes through
 * whatever maps that mapper holds. Keys missing from the source leave their properties untouched.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The custom converter class for converting source element to destination element
/// </summary>
/// <seealso cref="ITypeConverter{S,T}" />
public class TraceRouteDataConverter : ITypeConverter<object, ITraceRouteData>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="TraceRouteDataConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public TraceRouteDataConverter(IDtoEntityFactory factory)
    {
        // The factory is held for the converter's lifetime and is called only when AutoMapper
        // passes a null destination.
        Factory = factory;
    }

    /// <summary>
    ///     Gets the factory.
    /// </summary>
    /// <value>
    ///     The factory.
    /// </value>
    protected IDtoEntityFactory Factory { get; }

    /// <summary>
    ///     Performs conversion from source to destination type
    /// </summary>
    /// <param name="src">The src.</param>
    /// <param name="dst">The DST.</param>
    /// <param name="context">The context.</param>
    /// <returns>
    ///     Destination object
    /// </returns>
    public ITraceRouteData Convert(object src, ITraceRouteData dst, ResolutionContext context)
    {
        // The source must be an IDictionary<int, object>; any other object throws
        // InvalidCastException here, before any entity is created.
        var source = (IDictionary<int, object>)src;

        // A supplied destination is updated in place, so values already on it survive for any key
        // the source lacks.
        dst ??= Factory.Create<ITraceRouteData>();

        // The setters live on the mutable interface; the object from the factory or the caller
        // must implement it, or this cast throws.
        var destination = (ITraceRouteDataMutable)dst;

        // Key 3 holds the address, and the mapper decides how the stored form becomes an
        // IPAddress.
        if (source.TryGetValue(3, out var transportAddress))
        {
            var hasConvertException = false;

            destination.Address = hasConvertException
                ? null
                : context.Mapper.Map<System.Net.IPAddress>(transportAddress);
        }

        // Key 11 holds one nested ping record, mapped as IPingData through the same context, so
        // any converter registered for that type runs here too.
        if (source.TryGetValue(11, out var destinationPing))
        {
            var hasConvertException = false;

            destination.DestinationPing = hasConvertException
                ? null
                : context.Mapper.Map<IPingData>(destinationPing);
        }

        if (source.TryGetValue(14, out var dscpValue))
        {
            var hasConvertException = false;

            // The null arm is cast to byte? so both branches share the property's nullable type;
            // the mapper returns a plain byte that is lifted.
            destination.DscpValue = hasConvertException
                ? (byte?)null
                : context.Mapper.Map<byte>(dscpValue);
        }

        if (source.TryGetValue(15, out var ecnValue))
        {
            var hasConvertException = false;

            destination.EcnValue = hasConvertException
                ? (byte?)null
                : context.Mapper.Map<byte>(ecnValue);
        }

        if (source.TryGetValue(1, out var errorCode))
        {
            var hasConvertException = false;

            // Keys 1, 12 and 13 are turned into enums by the mapper; key 9 is the fourth enum
            // field and is stored as nullable.
            destination.ErrorCode = hasConvertException
                ? default
                : context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableTraceRouteErrorCode>(errorCode);
        }

        if (source.TryGetValue(13, out var fallbackReason))
        {
            var hasConvertException = false;

            destination.FallbackReason = hasConvertException
                ? default
                : context.Mapper.Map<Domain.Entities.Hawk.Enumerations.TraceRouteFallbackReason>(fallbackReason);
        }

        if (source.TryGetValue(12, out var flags))
        {
            var hasConvertException = false;

            destination.Flags = hasConvertException
                ? default
                : context.Mapper.Map<Domain.Entities.Hawk.Enumerations.TraceRouteFlags>(flags);
        }

        if (source.TryGetValue(5, out var host))
        {
            var hasConvertException = false;

            destination.Host = hasConvertException
                ? null
                : context.Mapper.Map<string>(host);
        }

        // Key 4 holds the list of ping replies; mapping to List<IPingData> converts each element
        // with the same IPingData map used for key 11.
        if (source.TryGetValue(4, out var listPingReplyData))
        {
            var hasConvertException = false;

            destination.ListPingReplyData = hasConvertException
                ? null
                : context.Mapper.Map<List<IPingData>>(listPingReplyData);
        }

        if (source.TryGetValue(6, out var maxSegmentSize))
        {
            var hasConvertException = false;

            destination.MaxSegmentSize = hasConvertException
                ? (ushort?)null
                : context.Mapper.Map<ushort>(maxSegmentSize);
        }

        if (source.TryGetValue(7, out var pathMtu))
        {
            var hasConvertException = false;

            destination.PathMtu = hasConvertException
                ? (int?)null
                : context.Mapper.Map<int>(pathMtu);
        }

        if (source.TryGetValue(8, out var span))
        {
            var hasConvertException = false;

            // For example, a source of {0: 2, 8: 150} sets Version to 2 and SpanMSec to 150 and
            // leaves every other property as the factory or caller left it.
            destination.SpanMSec = hasConvertException
                ? 0
                : context.Mapper.Map<int>(span);
        }

        if (source.TryGetValue(2, out var timestamp))
        {
            var hasConvertException = false;

            destination.TimestampUtc = hasConvertException
                ? default
                : context.Mapper.Map<DateTime>(timestamp);
        }

        if (source.TryGetValue(9, out var traceRouteType))
        {
            var hasConvertException = false;

            destination.TraceRouteType = hasConvertException
                ? (Domain.Entities.Hawk.Enumerations.AvailableMonitorType?)null
                : context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableMonitorType>(traceRouteType);
        }

        if (source.TryGetValue(16, out var transportLayerEcnId))
        {
            var hasConvertException = false;

            destination.TransportLayerEcnId = hasConvertException
                ? (byte?)null
                : context.Mapper.Map<byte>(transportLayerEcnId);
        }

        // Key 0 is checked last only because of where it sits in the code; each key is read on its
        // own, so order changes no result.
        if (source.TryGetValue(0, out var version))
        {
            var hasConvertException = false;

            destination.Version = hasConvertException
                ? default
                : context.Mapper.Map<byte>(version);
        }

        if (source.TryGetValue(10, out var windowScale))
        {
            var hasConvertException = false;

            destination.WindowScale = hasConvertException
                ? (byte?)null
                : context.Mapper.Map<byte>(windowScale);
        }

        // Returns the same object that was filled, whether it came from the caller or from the
        // factory.
        return dst;
    }
}
