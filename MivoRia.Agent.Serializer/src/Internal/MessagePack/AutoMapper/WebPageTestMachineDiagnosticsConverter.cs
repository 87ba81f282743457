/*
 * Fills a mutable machine-diagnostics entity from an int-keyed dictionary during an AutoMapper
 * conversion. Convert takes the raw dictionary and an optional destination, and creates the entity
 * through the injected factory only when the destination is null. It then copies each of keys 0
 * through 12 into one property via the mapper in the resolution context. Keys missing from the
 * source leave their properties as they were.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The custom converter class for converting source element to destination element
/// </summary>
/// <seealso cref="ITypeConverter{S,T}" />
public class WebPageTestMachineDiagnosticsConverter : ITypeConverter<object, IWebPageTestMachineDiagnostics>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="WebPageTestMachineDiagnosticsConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public WebPageTestMachineDiagnosticsConverter(IDtoEntityFactory factory)
    {
        // The factory is used only when Convert receives a null destination.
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
    public IWebPageTestMachineDiagnostics Convert(object src, IWebPageTestMachineDiagnostics dst,
                                                  ResolutionContext context)
    {
        // A source that is not an IDictionary<int, object> throws InvalidCastException before
        // anything is created.
        var source = (IDictionary<int, object>)src;

        // A supplied destination is updated in place rather than replaced.
        dst ??= Factory.Create<IWebPageTestMachineDiagnostics>();

        // The object must implement the mutable interface, or this cast throws.
        var destination = (IWebPageTestMachineDiagnosticsMutable)dst;

        // The keys are checked in property-name order, not key order; each key is independent, so
        // the order changes no result.
        if (source.TryGetValue(12,
                               out var avgTestProcessTimeMsec))
        {
            var hasConvertException = false;

            destination.AvgTestProcessTimeMsec = hasConvertException
                ? 0
                : context.Mapper.Map<long>(avgTestProcessTimeMsec);
        }

        if (source.TryGetValue(6, out var cpuUsage))
        {
            var hasConvertException = false;

            // Key 6 is the only floating-point field; the mapper converts the stored number to
            // float, so a value stored as double can lose precision.
            destination.CpuUsage = hasConvertException
                ? 0.0f
                : context.Mapper.Map<float>(cpuUsage);
        }

        if (source.TryGetValue(9, out var diskCapacity))
        {
            var hasConvertException = false;

            // Keys 7 through 10 hold the memory and disk capacity and usage figures, all read as
            // long.
            destination.DiskCapacity = hasConvertException
                ? 0
                : context.Mapper.Map<long>(diskCapacity);
        }

        if (source.TryGetValue(10, out var diskUsage))
        {
            var hasConvertException = false;

            destination.DiskUsage = hasConvertException
                ? 0
                : context.Mapper.Map<long>(diskUsage);
        }

        if (source.TryGetValue(5, out var instanceId))
        {
            var hasConvertException = false;

            destination.InstanceId = hasConvertException
                ? null
                : context.Mapper.Map<string>(instanceId);
        }

        if (source.TryGetValue(1, out var lastCheckin))
        {
            var hasConvertException = false;

            // Key 1 becomes LastCheckIn through the mapper's DateTime conversion; this code makes
            // no time-zone adjustment.
            destination.LastCheckIn = hasConvertException
                ? default
                : context.Mapper.Map<DateTime>(lastCheckin);
        }

        if (source.TryGetValue(3, out var machineName))
        {
            var hasConvertException = false;

            destination.MachineName = hasConvertException
                ? null
                : context.Mapper.Map<string>(machineName);
        }

        if (source.TryGetValue(7, out var memoryCapacity))
        {
            var hasConvertException = false;

            destination.MemoryCapacity = hasConvertException
                ? 0
                : context.Mapper.Map<long>(memoryCapacity);
        }

        if (source.TryGetValue(8, out var memoryUsage))
        {
            var hasConvertException = false;

            destination.MemoryUsage = hasConvertException
                ? 0
                : context.Mapper.Map<long>(memoryUsage);
        }

        if (source.TryGetValue(11, out var osVersion))
        {
            var hasConvertException = false;

            destination.OsVersion = hasConvertException
                ? null
                : context.Mapper.Map<string>(osVersion);
        }

        if (source.TryGetValue(2, out var syntheticLocationId))
        {
            var hasConvertException = false;

            // For example, {2: 7, 3: "m1"} sets SyntheticLocationId to 7 and MachineName to m1 and
            // leaves every other property unchanged.
            destination.SyntheticLocationId = hasConvertException
                ? default
                : context.Mapper.Map<int>(syntheticLocationId);
        }

        if (source.TryGetValue(0, out var version))
        {
            var hasConvertException = false;

            destination.Version = hasConvertException
                ? default
                : context.Mapper.Map<byte>(version);
        }

        if (source.TryGetValue(4, out var wptVersion))
        {
            var hasConvertException = false;

            // WptVersion is a string read from key 4, separate from the byte Version read from key
            // 0.
            destination.WptVersion = hasConvertException
                ? null
                : context.Mapper.Map<string>(wptVersion);
        }

        // Returns the filled object, the same reference that was cast to the mutable interface
        // above.
        return dst;
    }
}
