using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The custom converter class for converting source element to destination element
/// </summary>
/// <seealso cref="ITypeConverter{S,T}" />
public class WebPageTestQueueOldConverter : ITypeConverter<object, IWebPageTestQueueOld>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="WebPageTestQueueOldConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public WebPageTestQueueOldConverter(IDtoEntityFactory factory)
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
    public IWebPageTestQueueOld Convert(object src, IWebPageTestQueueOld dst, ResolutionContext context)
    {
        // The source must be an integer-keyed dictionary; any other object throws an invalid cast
        // before the destination is changed.
        var source = (IDictionary<int, object>)src;

        // A supplied destination is updated in place, so missing keys keep their earlier values;
        // the factory is used only when none is given.
        dst ??= Factory.Create<IWebPageTestQueueOld>();

        // The factory type must implement the mutable interface, since only it has setters.
        var destination = (IWebPageTestQueueOldMutable)dst;

        // Running tests arrive as a string-keyed map whose values are nested run records, each
        // mapped through the registered run data converter.
        if (source.TryGetValue(2, out var runningTests))
        {
            var hasConvertException = false;

            destination.RunningTests = hasConvertException
                ? null
                : context.Mapper.Map<Dictionary<string, IWebPageTestRunData>>(runningTests);
        }

        if (source.TryGetValue(3, out var syntheticLocationId))
        {
            var hasConvertException = false;

            destination.SyntheticLocationId = hasConvertException
                ? default
                : context.Mapper.Map<int>(syntheticLocationId);
        }

        if (source.TryGetValue(1, out var testData))
        {
            var hasConvertException = false;

            // Queued test data is a plain list of the same run record type used for running tests.
            destination.TestData = hasConvertException
                ? null
                : context.Mapper.Map<List<IWebPageTestRunData>>(testData);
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
