/*
 * Builds or updates a mutable test-run entity from an int-keyed dictionary inside an AutoMapper
 * conversion. Convert casts the raw source and uses the factory only when AutoMapper passes no
 * destination. It then copies keys 0 through 13, one per property, each through the mapper in the
 * resolution context. Absent keys leave their properties unchanged, so a partial dictionary
 * updates only the fields it carries.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The custom converter class for converting source element to destination element
/// </summary>
/// <seealso cref="ITypeConverter{S,T}" />
public class WebPageTestRunDataConverter : ITypeConverter<object, IWebPageTestRunData>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="WebPageTestRunDataConverter" /> class.
    /// </summary>
    /// <param name="factory">The factory.</param>
    public WebPageTestRunDataConverter(IDtoEntityFactory factory)
    {
        // The factory is used only to create the entity when Convert gets a null destination.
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
    public IWebPageTestRunData Convert(object src, IWebPageTestRunData dst, ResolutionContext context)
    {
        // Throws InvalidCastException if the source is not an IDictionary<int, object>.
        var source = (IDictionary<int, object>)src;

        dst ??= Factory.Create<IWebPageTestRunData>();

        // The object from the factory or the caller must implement the mutable interface, or this
        // cast throws.
        var destination = (IWebPageTestRunDataMutable)dst;

        if (source.TryGetValue(12, out var instantDivisionId))
        {
            var hasConvertException = false;

            destination.InstantDivisionId = hasConvertException
                ? default
                : context.Mapper.Map<int>(instantDivisionId);
        }

        if (source.TryGetValue(13, out var instantTestId))
        {
            var hasConvertException = false;

            // Key 13 is read as long while key 12 is read as int, so the two instant ids differ in
            // width.
            destination.InstantTestId = hasConvertException
                ? default
                : context.Mapper.Map<long>(instantTestId);
        }

        if (source.TryGetValue(9, out var lastRunTime))
        {
            var hasConvertException = false;

            // Keys 6 and 9, queue time and last run time, both go through the mapper's DateTime
            // conversion; this code makes no zone adjustment.
            destination.LastRunTime = hasConvertException
                ? default
                : context.Mapper.Map<DateTime>(lastRunTime);
        }

        // For example, {1: "k", 2: 42} sets TestKey to k and NodeId to 42, and all other
        // properties keep their earlier values.
        if (source.TryGetValue(2, out var nodeId))
        {
            var hasConvertException = false;

            destination.NodeId = hasConvertException
                ? default
                : context.Mapper.Map<int>(nodeId);
        }

        if (source.TryGetValue(3, out var priority))
        {
            var hasConvertException = false;

            destination.Priority = hasConvertException
                ? default
                : context.Mapper.Map<int>(priority);
        }

        if (source.TryGetValue(6, out var queueTime))
        {
            var hasConvertException = false;

            destination.QueueTime = hasConvertException
                ? default
                : context.Mapper.Map<DateTime>(queueTime);
        }

        if (source.TryGetValue(4, out var retryCount))
        {
            var hasConvertException = false;

            // RetryCount is nullable; the mapper yields a plain int that is lifted, and the (int?)
            // cast gives the conditional the property's type.
            destination.RetryCount = hasConvertException
                ? (int?)null
                : context.Mapper.Map<int>(retryCount);
        }

        if (source.TryGetValue(8, out var runningMachine))
        {
            var hasConvertException = false;

            destination.RunningMachine = hasConvertException
                ? null
                : context.Mapper.Map<string>(runningMachine);
        }

        if (source.TryGetValue(10, out var saasTestId))
        {
            var hasConvertException = false;

            // SaasTestId follows the same pattern with a long mapped and lifted to long?.
            destination.SaasTestId = hasConvertException
                ? (long?)null
                : context.Mapper.Map<long>(saasTestId);
        }

        if (source.TryGetValue(11, out var slippage))
        {
            var hasConvertException = false;

            destination.Slippage = hasConvertException
                ? default
                : context.Mapper.Map<Domain.Entities.Hawk.Enumerations.ScheduleSlippage>(slippage);
        }

        if (source.TryGetValue(7, out var status))
        {
            var hasConvertException = false;

            // Status is stored as a raw byte, not an enum, so its value is not checked against any
            // named set here.
            destination.Status = hasConvertException
                ? default
                : context.Mapper.Map<byte>(status);
        }

        if (source.TryGetValue(5, out var testData))
        {
            var hasConvertException = false;

            // Key 5 is mapped to a byte array, and its content is not interpreted here.
            destination.TestData = hasConvertException
                ? null
                : context.Mapper.Map<byte[]>(testData);
        }

        if (source.TryGetValue(1, out var testKey))
        {
            var hasConvertException = false;

            destination.TestKey = hasConvertException
                ? null
                : context.Mapper.Map<string>(testKey);
        }

        if (source.TryGetValue(0, out var version))
        {
            var hasConvertException = false;

            destination.Version = hasConvertException
                ? default
                : context.Mapper.Map<byte>(version);
        }

        // Returns the same object that was filled.
        return dst;
    }
}
