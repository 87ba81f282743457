using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using UrlCompact = MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The custom converter class for converting source element to destination element
/// </summary>
/// <seealso cref="ITypeConverter{S,T}" />
public class UrlCompactConverter : ITypeConverter<object, IUrlCompact>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="UrlCompactConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public UrlCompactConverter(IDtoEntityFactory factory)
    {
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
    public IUrlCompact Convert(object src, IUrlCompact dst, ResolutionContext context)
    {
        // The source must be an integer-keyed dictionary; any other object throws an invalid cast
        // before the destination is touched.
        var source = (IDictionary<int, object>)src;

        // An existing destination is updated in place, so absent keys leave its earlier values;
        // the factory is used only when none is passed in.
        dst ??= Factory.Create<IUrlCompact>();

        // Only the mutable interface has setters, so the factory type must implement it or this
        // cast throws.
        var destination = (IUrlCompactMutable)dst;

        if (source.TryGetValue(1, out var isValidUrl))
        {
            var hasConvertException = false;

            destination.IsValidUrl = hasConvertException
                ? default
                : context.Mapper.Map<bool>(isValidUrl);
        }

        if (source.TryGetValue(2, out var scheme))
        {
            var hasConvertException = false;

            // The scheme key feeds the serialization-facing property, not a plain scheme property,
            // and is mapped onto the scheme enumeration.
            destination.SchemeForSerialization = hasConvertException
                ? default
                : context.Mapper.Map<UrlCompact.SchemeType>(scheme);
        }

        // The serialization form of the address and the plain address arrive under separate keys
        // and are set independently, so one can be present without the other.
        if (source.TryGetValue(4, out var serializationUrl))
        {
            var hasConvertException = false;

            destination.SerializationUrl = hasConvertException
                ? null
                : context.Mapper.Map<string>(serializationUrl);
        }

        if (source.TryGetValue(3, out var url))
        {
            var hasConvertException = false;

            destination.Url = hasConvertException
                ? null
                : context.Mapper.Map<string>(url);
        }

        if (source.TryGetValue(0, out var version))
        {
            var hasConvertException = false;

            destination.Version = hasConvertException
                ? default
                : context.Mapper.Map<byte>(version);
        }

        return dst;
    }
}
